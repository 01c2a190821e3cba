/*
 * Runs the API's folder calls against the fixture's server with a logged-in session: tree listing,
 * share links, the quota check, and create, rename and delete. Each call goes through Raise
 * together with the subscription to the completion event it should fire. The test reads Data as
 * the ErrorCode, AppData as the payload, and on failure Param as the server's response body. Each
 * test works under the folder NewFolder returns, so the paths it checks are its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using ServerHelper.Def;
using ServerHelper.Enum;
using Xunit;

namespace ServerHelper.Tests
{
    public class FolderTests : StandInTestBase
    {
        public FolderTests(StandInFixture fixture) : base(fixture)
        {
            // xUnit builds a new instance for every test, so this login runs before each one and
            // every test starts with a session for StandInFixture.Email.
            Login(StandInFixture.Email);
        }

        private AsyncEventWithDataArgs<ErrorCode> CreateFolder(string path)
        {
            // Only the create event is subscribed here; rename and delete raise their own events,
            // which the tests subscribe separately.
            return Raise(h => Api.BeginGetCreateFolderCompleteEvent += h, () => Api.SendCreateFolder(path, PageCode.NewFolderForm));
        }

        private static string Body(AsyncEventWithDataArgs<ErrorCode> args)
        {
            // Assert.Single requires Param to hold exactly one element; cast to a string, it is
            // the body the tests search for reasons such as "exists" or "not_found".
            return (string)Assert.Single(args.Param);
        }

        [Fact]
        public void SendGetTreeInfoListsAFoldersFilesAndFoldersWithTheCallersObject()
        {
            string folder = NewFolder();
            Assert.Equal(ErrorCode.Success, CreateFolder(folder + "/sub").Data);
            Assert.Equal(ErrorCode.Success, UploadOne(folder, "note.txt", Bytes(10, 6)).Event.Data);

            // A fresh object is used as the tag so that Assert.Same can prove the exact instance
            // comes back in AppData[1], beside the JSON listing in AppData[0].
            var tag = new object();
            var tree = Raise(h => Api.BeginGetTreeInfoCompleteEvent += h, () => Api.SendGetTreeInfo(tag, folder, "", PageCode.EvritraExplorerForm));
            Assert.Equal(ErrorCode.Success, tree.Data);
            var appData = (object[])tree.AppData;
            Assert.Same(tag, appData[1]);
            var listing = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>((string)appData[0]);
            var contents = ((System.Collections.ArrayList)listing["contents"]).Cast<Dictionary<string, object>>().ToList();
            // Exactly two entries are expected, the subfolder and the uploaded file, so the
            // listing holds the folder's direct children and nothing else.
            Assert.Equal(2, contents.Count);
            Assert.Contains(contents, x => (string)x["path"] == folder + "/sub" && (bool)x["is_dir"]);
            Assert.Contains(contents, x => (string)x["path"] == folder + "/note.txt" && !(bool)x["is_dir"]);
        }

        [Fact]
        public void SendGetShareInfoSharesAFileWithItsDownloadAndAFolderWithItsLink()
        {
            string folder = NewFolder();
            byte[] bytes = Bytes(5000, 7);
            Assert.Equal(ErrorCode.Success, UploadOne(folder, "shared.docx", bytes, false).Event.Data);

            var tag = new object();
            var file = Raise(h => Api.BeginGetShareLinkCompleteEvent += h, () => Api.SendGetShareInfo(folder, folder + "/shared.docx", false, PageCode.EvritraExplorerForm, DateTime.MaxValue, tag));
            Assert.Equal(ErrorCode.Success, file.Data);
            // The file result's AppData holds the JSON with type "f" at 0, a download URL whose
            // bytes must equal the upload at 1, the caller's tag at 2, and a link containing "/s/"
            // at 3.
            var fileData = (object[])file.AppData;
            Assert.Contains("\"type\":\"f\"", (string)fileData[0]);
            Assert.Equal(bytes, Download((string)fileData[1]));
            Assert.Same(tag, fileData[2]);
            Assert.Contains("/s/", (string)fileData[3]);
            // The share call must leave TLS 1.2 enabled in the process-wide ServicePointManager
            // setting.
            Assert.True(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12));

            var missing = Raise(h => Api.BeginGetShareLinkCompleteEvent += h, () => Api.SendGetShareInfo(folder, folder + "/missing.docx", false, PageCode.EvritraExplorerForm, DateTime.MaxValue, tag));
            // A path that was never uploaded gives ProtocolError instead of a link.
            Assert.Equal(ErrorCode.ProtocolError, missing.Data);

            // The folder share passes no tag; AppData[1] must equal the "url" field of the JSON in
            // AppData[0], whose type is "d".
            var dir = Raise(h => Api.BeginGetShareLinkCompleteEvent += h, () => Api.SendGetShareInfo(folder, folder, true, PageCode.EvritraExplorerForm, DateTime.MaxValue));
            Assert.Equal(ErrorCode.Success, dir.Data);
            var dirData = (object[])dir.AppData;
            var link = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>((string)dirData[0]);
            Assert.Equal("d", link["type"]);
            Assert.Equal(link["url"], dirData[1]);
        }

        [Fact]
        public void SendValidateFileSizeAcceptsWhatFitsTheQuotaOnly()
        {
            var tag = new object();
            // The size travels as a decimal string; here AppData is the tag itself and not an
            // array.
            var fits = Raise(h => Api.BeginGetValidateFileSizeCompleteEvent += h, () => Api.SendValidateFileSize("/", "1024", PageCode.EvritraMailRibbon, tag));
            Assert.Equal(ErrorCode.Success, fits.Data);
            Assert.Same(tag, fits.AppData);

            // Quota + 1 is one byte over the limit, and that single byte is enough for the server
            // to refuse with "over_quota".
            var tooBig = Raise(h => Api.BeginGetValidateFileSizeCompleteEvent += h, () => Api.SendValidateFileSize("/", (StandInFixture.Quota + 1).ToString(), PageCode.EvritraMailRibbon, tag));
            Assert.Equal(ErrorCode.ProtocolError, tooBig.Data);
            Assert.Contains("over_quota", Body(tooBig));
        }

        [Fact]
        public void CreateRenameAndDeleteFolderChangeTheTreeAndRaiseTheirOwnEvents()
        {
            string folder = NewFolder();
            var created = CreateFolder(folder);
            Assert.Equal(ErrorCode.Success, created.Data);
            Assert.True(Server.FolderExists(StandInFixture.Email, folder));
            // A second create on the same path fails and the body reports "exists", so create does
            // not silently succeed on duplicates.
            var existing = CreateFolder(folder);
            Assert.Equal(ErrorCode.ProtocolError, existing.Data);
            Assert.Contains("exists", Body(existing));

            // The rename event keeps its spelling, BeginGetRenameFloderCompleteEvent.
            var renamed = Raise(h => Api.BeginGetRenameFloderCompleteEvent += h, () => Api.SendRenameFolder(folder, folder + "-new", PageCode.NewFolderForm));
            Assert.Equal(ErrorCode.Success, renamed.Data);
            Assert.False(Server.FolderExists(StandInFixture.Email, folder));
            Assert.True(Server.FolderExists(StandInFixture.Email, folder + "-new"));
            // After the rename the old path is gone, so renaming it again reports "not_found".
            var missing = Raise(h => Api.BeginGetRenameFloderCompleteEvent += h, () => Api.SendRenameFolder(folder, folder + "-other", PageCode.NewFolderForm));
            Assert.Equal(ErrorCode.ProtocolError, missing.Data);
            Assert.Contains("not_found", Body(missing));

            // Counting create events during the deletes proves that delete raises only its own
            // event; the count must still be 0 at the end.
            int createEvents = 0;
            Api.BeginGetCreateFolderCompleteEvent += (s, e) => createEvents++;
            var deleted = Raise(h => Api.BeginGetDeleteFolderCompleteEvent += h, () => Api.SendDeleteFolder(folder + "-new", PageCode.EvritraExplorerForm));
            Assert.Equal(ErrorCode.Success, deleted.Data);
            // UserState hands back the PageCode given to the call.
            Assert.Equal(PageCode.EvritraExplorerForm, deleted.UserState);
            Assert.False(Server.FolderExists(StandInFixture.Email, folder + "-new"));
            Assert.True(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12));
            // Deleting the same folder a second time fails with "not_found".
            var gone = Raise(h => Api.BeginGetDeleteFolderCompleteEvent += h, () => Api.SendDeleteFolder(folder + "-new", PageCode.EvritraExplorerForm));
            Assert.Equal(ErrorCode.ProtocolError, gone.Data);
            Assert.Contains("not_found", Body(gone));
            Assert.Equal(0, createEvents);
        }
    }
}
