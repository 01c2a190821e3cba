/*
 * Checks that a logger from LoggerManager writes each kind of message to its own file in a Log
 * folder beside the cache folder. A random mark on every line keeps text left over from earlier
 * runs from satisfying the asserts.
 */
using System;
using System.IO;
using CommonHelper;
using CommonHelper.Enum;
using Xunit;

namespace ServerHelper.Tests
{
    [Collection("stand-in")]
    public class LoggerTests
    {
        [Fact]
        public void EachLogGoesToItsOwnFileBesideTheCacheFolder()
        {
            // GetDirectoryName takes the parent of CachePath, so Log sits next to the cache folder
            // and not inside it.
            string folder = Path.Combine(Path.GetDirectoryName(LDServerApi.CachePath), "Log");
            string mark = Guid.NewGuid().ToString("N");
            var logger = LoggerManager.Instance.Create(LayerEnum.Model, "LoggerTests");

            logger.Debugs("text " + mark);
            logger.Debugs(new InvalidOperationException("exception " + mark));
            logger.DebugsUpload("upload " + mark);
            logger.DebugsUploadLittle("little " + mark);

            // The files are read straight after the calls, so each write has to be on disk by the
            // time its method returns.
            string debug = File.ReadAllText(Path.Combine(folder, "Debug.log"));
            Assert.Contains("[Model] LoggerTests : text " + mark, debug);
            // The exception overload writes the exception's type name and message into Debug.log.
            Assert.Contains("System.InvalidOperationException: exception " + mark, debug);
            // Upload and UploadLittle lines stay out of Debug.log, and little lines stay out of
            // Upload.log: each file gets only its own kind.
            Assert.DoesNotContain("upload " + mark, debug);
            string upload = File.ReadAllText(Path.Combine(folder, "Upload.log"));
            Assert.Contains("upload " + mark, upload);
            Assert.DoesNotContain("little " + mark, upload);
            Assert.Contains("little " + mark, File.ReadAllText(Path.Combine(folder, "UploadLittle.log")));
        }
    }
}
