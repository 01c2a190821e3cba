using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CloudDriveStandIn;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.Structs;
using Xunit;

// The library keeps its session cookie and hosts in static fields: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServerHelper.Tests
{
    /// <summary>
    /// Starts the stand-in from stubs/ on a free 127.0.0.1 port and points the library at it.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public const string Email = "user@example.com";
        public const string Mobile = "13800000000";
        /// <summary>With characters that a form body must encode.</summary>
        public const string Password = "se&c+r%t=1";
        /// <summary>An account of its own for the used-bytes check.</summary>
        public const string Counted = "counted@example.com";
        public const long Quota = 64L * 1024 * 1024;

        public StandInFixture()
        {
            Server = StartServer();
            LDServerApi.HOST = Server.BaseUrl;
            LDServerApi.HOSTCERTIFICATION = Server.BaseUrl;
            LDServerApi.CachePath = Path.Combine(Path.GetTempPath(), "ServerHelper.Tests-" + Guid.NewGuid().ToString("N"), "cache");
        }

        public CloudDriveServer Server { get; private set; }

        /// <summary>A stand-in with the test accounts on a free port, started.</summary>
        public static CloudDriveServer StartServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new CloudDriveServer(port, new Dictionary<string, string> { { Email, Password }, { Mobile, Password }, { Counted, Password } }, Quota);
            server.Start();
            return server;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// What the tests share: waiting for a job's event, logging in and uploading as the add-in does.
    /// </summary>
    [Collection("stand-in")]
    public abstract class StandInTestBase
    {
        protected const int WaitMilliseconds = 30000;

        protected StandInTestBase(StandInFixture fixture)
        {
            Fixture = fixture;
            Server = fixture.Server;
            Api = new LDServerApi();
        }

        protected StandInFixture Fixture { get; private set; }
        protected CloudDriveServer Server { get; private set; }
        protected LDServerApi Api { get; private set; }

        /// <summary>Attaches to an event, starts the job and waits for the event.</summary>
        protected static AsyncEventWithDataArgs<ErrorCode> Raise(Action<EventHandler<AsyncEventWithDataArgs<ErrorCode>>> attach, Action send)
        {
            var raised = new BlockingCollection<AsyncEventWithDataArgs<ErrorCode>>();
            attach((sender, args) => raised.Add(args));
            send();
            AsyncEventWithDataArgs<ErrorCode> result;
            Assert.True(raised.TryTake(out result, WaitMilliseconds), "the job raised no event");
            return result;
        }

        protected void Login(string account)
        {
            var result = Raise(h => Api.BeginGetLoginCompleteEvent += h, () => Api.SendLogin(account, StandInFixture.Password, PageCode.ThisAddIn));
            Assert.Equal(ErrorCode.Success, result.Data);
        }

        /// <summary>The user info of the session the library now holds, as text.</summary>
        protected string UserInfo()
        {
            return (string)Raise(h => Api.BeginGetUserInfoCompleteEvent += h, () => Api.SendGetUserInfo(PageCode.ThisAddIn)).AppData;
        }

        protected static string NewFolder()
        {
            return "/t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>A save callback that writes the bytes where the library asks.</summary>
        protected static Func<ParamBase, bool> Writes(byte[] bytes)
        {
            return p =>
            {
                File.WriteAllBytes(((SaveParam)p).AttachmentCachePath, bytes);
                return true;
            };
        }

        /// <summary>Uploads through SendOneUpLoad and waits for its callbacks and event.</summary>
        protected UploadResult UploadOne(string folder, string name, byte[] bytes, bool isCreateLink = true, Func<ParamBase, bool> save = null)
        {
            var result = new UploadResult();
            result.Event = Raise(h => Api.BeginGetOneUploadCompleteEvent += h, () => Api.SendOneUpLoad(
                Guid.NewGuid().ToString("N"), name, "attachment", bytes.Length, save ?? Writes(bytes),
                p => result.Fails.Add((FailParam)p), p => result.Sucesses.Add((SucessParam)p), p => result.Progress.Add((ProgressParam)p),
                "mail", folder, PageCode.EvritraMailRibbon, DateTime.MaxValue, isCreateLink));
            return result;
        }

        protected class UploadResult
        {
            public AsyncEventWithDataArgs<ErrorCode> Event;
            public readonly List<FailParam> Fails = new List<FailParam>();
            public readonly List<SucessParam> Sucesses = new List<SucessParam>();
            public readonly List<ProgressParam> Progress = new List<ProgressParam>();
        }

        protected static byte[] Bytes(int length, int seed)
        {
            var bytes = new byte[length];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        protected static byte[] Download(string url)
        {
            using (var client = new WebClient())
                return client.DownloadData(url);
        }
    }
}
