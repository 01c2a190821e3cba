using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.Structs;
using Xunit;

namespace ServerHelper.Tests
{
    public class UploadTests : StandInTestBase
    {
        public UploadTests(StandInFixture fixture) : base(fixture)
        {
            // xUnit builds a new instance for every test, so each test runs after its own login.
            Login(StandInFixture.Email);
        }

        [Fact]
        public void SendUpLoadReportsEachAttachmentAndRaisesOneEvent()
        {
            string folder = NewFolder();
            byte[] bytes = Bytes(2000, 10);
            var fails = new List<FailParam>();
            var sucesses = new List<SucessParam>();
            int events = 0;
            // Counted with Interlocked because the event can be raised off the test thread; the
            // sleep before the final assert gives a second event time to show up.
            Api.BeginGetUpLoadCompleteEvent += (s, e) => Interlocked.Increment(ref events);
            // The first attachment's save fails, the second one's is written.
            Func<ParamBase, bool> save = p => ((SaveParam)p).AttachmentObj as string == "second" && Writes(bytes)(p);

            var done = Raise(h => Api.BeginGetUpLoadCompleteEvent += h, () => Api.SendUpLoad(
                new List<string> { "first.txt", "second.txt" }, new List<object> { "first", "second" }, save,
                p => fails.Add((FailParam)p), p => sucesses.Add((SucessParam)p), null, "mail", folder, PageCode.EvritraMailRibbon));

            // One failed save makes the whole upload report FAIL, while UserState carries back the
            // page code that was passed in.
            Assert.Equal(ErrorCode.FAIL, done.Data);
            Assert.Equal(PageCode.EvritraMailRibbon, done.UserState);
            Assert.Equal("first", Assert.Single(fails).AttachmentObj);
            var sucess = Assert.Single(sucesses);
            // Index is the attachment's position in the lists passed in, so the second attachment
            // reports 1.
            Assert.Equal(1, sucess.Index);
            Assert.Equal("second.txt", sucess.AttachmentDisplayName);
            Assert.Contains("\"code\"", sucess.OutLink);
            Assert.Equal(bytes, Download(sucess.DownLoadLink));
            Assert.Equal(bytes, Server.ReadFile(StandInFixture.Email, folder + "/second.txt"));
            Thread.Sleep(200);
            Assert.Equal(1, events);
        }

        [Fact]
        public void SendOneUpLoadStoresBlocksOnceAndLinksTheFile()
        {
            string folder = NewFolder();
            // One full block plus 1000 bytes spans two blocks, which is why the block count rises
            // by exactly 2.
            byte[] bytes = Bytes(LDServerApi.BlockLength + 1000, 11);
            // Reading the counter first and comparing differences keeps the check independent of
            // uploads made earlier on the same server.
            int blocksBefore = Server.BlockUploadCount;

            var first = UploadOne(folder, "report.pdf", bytes);
            Assert.Equal(ErrorCode.Success, first.Event.Data);
            Assert.Equal(2, Server.BlockUploadCount - blocksBefore);
            var sucess = Assert.Single(first.Sucesses);
            Assert.Contains("\"code\"", sucess.OutLink);
            Assert.Equal(bytes, Download(sucess.DownLoadLink));
            // The preview link depends on the file kind: this pdf gets the wopi delivery path,
            // while the png below gets the thumbs page.
            Assert.Contains("v2/wopi/delivery/", sucess.PreviewLink);
            Assert.Equal(bytes.Length, sucess.AttachmentSize);
            Assert.Equal(100, first.Progress.Last().Value);
            Assert.Equal("report.pdf", ((ParamBase)first.Progress.Last()).AttachmentDisplayName);

            // The same bytes again: the server has both blocks, so none is sent.
            var again = UploadOne(folder, "copy.png", bytes);
            // The count still differs by 2 from the value before the first upload, so no new block
            // was sent.
            Assert.Equal(ErrorCode.Success, again.Event.Data);
            Assert.Equal(2, Server.BlockUploadCount - blocksBefore);
            Assert.Contains("thumbs.html?delivery_code=", Assert.Single(again.Sucesses).PreviewLink);
            Assert.Equal(bytes, Server.ReadFile(StandInFixture.Email, folder + "/copy.png"));
        }

        [Fact]
        public void SendOneUpLoadWithoutALinkOrWithAFailedSave()
        {
            string folder = NewFolder();
            // The false argument asks for no link; the file is still stored, but both link strings
            // come back empty.
            var noLink = UploadOne(folder, "plain.txt", Bytes(100, 12), false);
            Assert.Equal(ErrorCode.Success, noLink.Event.Data);
            var sucess = Assert.Single(noLink.Sucesses);
            Assert.Equal("", sucess.OutLink);
            Assert.Equal("", sucess.DownLoadLink);
            Assert.NotNull(Server.ReadFile(StandInFixture.Email, folder + "/plain.txt"));

            // A save that returns false fails the upload, reports the attachment to the fail
            // callback and leaves nothing on the server.
            var notSaved = UploadOne(folder, "lost.txt", Bytes(100, 13), true, p => false);
            Assert.Equal(ErrorCode.FAIL, notSaved.Event.Data);
            Assert.Equal("lost.txt", ((ParamBase)Assert.Single(notSaved.Fails)).AttachmentDisplayName);
            Assert.Empty(notSaved.Sucesses);
            Assert.Null(Server.ReadFile(StandInFixture.Email, folder + "/lost.txt"));
        }

        /// <summary>Block i of a threaded upload: its cache path and its bytes.</summary>
        private static Dictionary<int, string> BlockPaths(string file, int count)
        {
            // Keys run from 0 to count - 1, so a count of 7 maps 0 to file + ".block0" and 6 to
            // file + ".block6".
            return Enumerable.Range(0, count).ToDictionary(i => i, i => file + ".block" + i);
        }

        [Fact]
        public void SendOneUploadThreadUploadsTheBlocksOnThreadsAndJoinsThemInOrder()
        {
            string folder = NewFolder();
            string file = Guid.NewGuid().ToString("N");
            const int count = 7;
            // Block i holds 1000 + i bytes, so the blocks differ and a join out of order changes
            // the result; the seven blocks total 7021 bytes, which is passed as the size.
            byte[][] blocks = Enumerable.Range(0, count).Select(i => Bytes(1000 + i, 20 + i)).ToArray();
            var sucesses = new ConcurrentBag<SucessParam>();
            var fails = new ConcurrentBag<FailParam>();
            var mainParam = new object[] { "main" };
            // Each block's save waits a little longer than the one before, so the blocks end one
            // by one and each queued block is handed on by one finished block.
            Func<ParamBase, bool> save = p =>
            {
                var block = (SaveThreadParam)p;
                // Block 0 sleeps 200 ms and block 6 sleeps 1400 ms.
                Thread.Sleep(200 * (block.BlockIndex + 1));
                File.WriteAllBytes(block.BlockAttachmentCachePath, blocks[block.BlockIndex]);
                return true;
            };

            var done = Raise(h => Api.BeginGetOneUploadThreadCompleteEvent += h, () => Api.SendOneUploadThread(
                mainParam, file, BlockPaths(file, count), "joined.bin", "attachment", blocks.Sum(x => x.Length), save,
                p => fails.Add((FailParam)p), p => sucesses.Add((SucessParam)p), null, "mail", folder, PageCode.EvritraMailRibbon, DateTime.MaxValue));

            Assert.Equal(ErrorCode.Success, done.Data);
            // The event hands back the same object array given as the first argument.
            Assert.Same(mainParam, done.Param);
            Assert.Empty(fails);
            var sucess = Assert.Single(sucesses);
            byte[] joined = blocks.SelectMany(x => x).ToArray();
            Assert.Equal(joined, Download(sucess.DownLoadLink));
            Assert.Equal(joined, Server.ReadFile(StandInFixture.Email, folder + "/joined.bin"));
        }

        [Fact]
        public void SendCancleThreadByAttachmentCacheSafePathStopsTheBlockThreads()
        {
            string folder = NewFolder();
            string file = Guid.NewGuid().ToString("N");
            // The test waits until five block saves have started, and later until those five have
            // left their callbacks.
            var started = new CountdownEvent(5);
            var stopped = new CountdownEvent(5);
            var gate = new ManualResetEvent(false);
            int callbacks = 0;
            int events = 0;
            Func<ParamBase, bool> save = p =>
            {
                try
                {
                    started.Signal();
                    // The wait is bounded, so a save that is not aborted still returns.
                    gate.WaitOne(2 * WaitMilliseconds);
                    File.WriteAllBytes(((SaveThreadParam)p).BlockAttachmentCachePath, new byte[10]);
                    return true;
                }
                finally
                {
                    // Signalled in finally, so a save counts as stopped whether it returns or is
                    // aborted.
                    stopped.Signal();
                }
            };
            Api.BeginGetOneUploadThreadCompleteEvent += (s, e) => Interlocked.Increment(ref events);

            // 70 bytes is the size of seven blocks of 10 bytes, as each save would write them.
            Api.SendOneUploadThread(new object[0], file, BlockPaths(file, 7), "cancelled.bin", "attachment", 70L, save,
                p => Interlocked.Increment(ref callbacks), p => Interlocked.Increment(ref callbacks), null, "mail", folder, PageCode.EvritraMailRibbon, DateTime.MaxValue);
            Assert.True(started.Wait(WaitMilliseconds));
            // Cancellation is keyed by the same file string that prefixes every block path.
            Api.SendCancleThreadByAttachmentCacheSafePath(file);

            // The block threads are aborted inside their save callbacks, before the gate opens.
            Assert.True(stopped.Wait(WaitMilliseconds));
            gate.Set();
            // After the gate opens, the sleep gives any late callback or event time to arrive
            // before the counts are checked.
            Thread.Sleep(1000);
            Assert.Equal(0, callbacks);
            Assert.Equal(0, events);
            Assert.Null(Server.ReadFile(StandInFixture.Email, folder + "/cancelled.bin"));
        }
    }
}
