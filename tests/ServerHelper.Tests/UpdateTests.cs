/*
 * Covers stats reporting through a proxy, fetching and keeping the version file, and downloading
 * update packages. Shared uploads a file and returns its download link, so each download the API
 * makes is served by the fixture's server. Static settings changed here are put back in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ServerHelper.Enum;
using ServerHelper.Structs;
using Xunit;

namespace ServerHelper.Tests
{
    public class UpdateTests : StandInTestBase
    {
        public UpdateTests(StandInFixture fixture) : base(fixture)
        {
            Login(StandInFixture.Email);
        }

        /// <summary>Uploads a file with a link and gives its download URL.</summary>
        private string Shared(string folder, string name, byte[] bytes)
        {
            var upload = UploadOne(folder, name, bytes);
            Assert.Equal(ErrorCode.Success, upload.Event.Data);
            // Assert.Single requires exactly one success entry; the property name Sucesses is
            // spelled as declared.
            return Assert.Single(upload.Sucesses).DownLoadLink;
        }

        [Fact]
        public void SendNoteUserActionReachesTheStatsHostThroughTheProxy()
        {
            WebProxy before = LDServerApi.WEBPROXY;
            // With the proxy pointed at the fixture's server, the request meant for the stats host
            // lands there and is recorded in Hits; the old proxy comes back in finally.
            LDServerApi.WEBPROXY = new WebProxy(Server.BaseUrl);
            try
            {
                string uid = Guid.NewGuid().ToString("N");
                Api.SendNoteUserAction(new NoteUserBase { Category = Categorys.CategoryName1, ActionName = ActionNames.LocalUpload, Content = "file", Uid = uid, Aid = "a7" });
                // The random uid picks out this test's hit among any others in Hits, and
                // Assert.Single fails if it was sent twice.
                var hit = Assert.Single(Server.Hits, x => x.Uid == uid);
                // The enum values arrive as display strings: Categorys.CategoryName1 and
                // ActionNames.LocalUpload become the two literals compared here.
                Assert.Equal("Outlook插件", hit.Category);
                Assert.Equal("本地选择上传", hit.Action);
                Assert.Equal("file", hit.Content);
                Assert.Equal("a7", hit.Aid);
            }
            finally
            {
                LDServerApi.WEBPROXY = before;
            }
        }

        [Fact]
        public void SendGetVersionReadsAndKeepsTheVersionFile()
        {
            string text = "{\"version\":\"" + Guid.NewGuid().ToString("N") + "\"}";
            string url = Shared(NewFolder(), "version.json", Encoding.UTF8.GetBytes(text));

            var version = Raise(h => Api.BeginGetVersionCompleteEvent += h, () => Api.SendGetVersion(url, PageCode.UpdataExe));
            Assert.Equal(ErrorCode.Success, version.Data);
            // AppData is the downloaded text unchanged, and the same text must also be written to
            // Version.json in the folder under ApplicationData.
            Assert.Equal(text, version.AppData);
            Assert.Equal(PageCode.UpdataExe, version.UserState);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra\\EvritraData");
            Assert.Equal(text, File.ReadAllText(folder + "\\Version.json"));
        }

        [Fact]
        public void SendGetUpdataDllDownloadsEachUrlWithProgressAndFailsOnAMissingOne()
        {
            string folder = NewFolder();
            byte[] last = Bytes(50000, 31);
            var urls = new List<string> { Shared(folder, "one.zip", Bytes(3000, 30)), Shared(folder, "two.zip", last) };
            var progress = new ConcurrentQueue<int>();

            // The progress callback gets a SucessUpdateParam; a ConcurrentQueue lets it enqueue
            // from whichever thread calls it.
            var done = Raise(h => Api.BeginGetUpdataDllCompleteEvent += h, () => Api.SendGetUpdataDll(urls, p => progress.Enqueue(((SucessUpdateParam)p).SucessCount), PageCode.UpdataExe));
            Assert.Equal(ErrorCode.Success, done.Data);
            // The last progress value reported is 100.
            Assert.Equal(100, progress.Last());
            // The fixed file in the application base holds the second URL's bytes, so each
            // download goes to the same file and the last one wins.
            Assert.Equal(last, File.ReadAllBytes(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Evritra.zip"));

            // A null progress callback is accepted; a URL the server does not know ends in
            // ProtocolError with "not_found" in AppData.
            var missing = Raise(h => Api.BeginGetUpdataDllCompleteEvent += h, () => Api.SendGetUpdataDll(new List<string> { Server.BaseUrl + "dl/nothing/here.zip" }, null, PageCode.UpdataExe));
            Assert.Equal(ErrorCode.ProtocolError, missing.Data);
            Assert.Contains("not_found", (string)missing.AppData);
        }
    }
}
