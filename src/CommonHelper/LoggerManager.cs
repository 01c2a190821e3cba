/*
 * Hands out loggers that append timestamped lines to Debug.log, Upload.log or UploadLittle.log in
 * a Log folder beside the library's cache path. Create returns a private Logger that only
 * remembers its layer and name, and each of its ILogger methods picks a file and forwards to the
 * shared Write. Write formats the line and appends it while holding one static lock. The folder is
 * created again on every write, so logging continues if the folder is removed while the program
 * runs.
 */
using System;
using System.IO;
using CommonHelper.Def;
using CommonHelper.Enum;

namespace CommonHelper
{
    /// <summary>
    /// 日志管理：日志文件放在缓存目录旁的 Log 目录
    /// </summary>
    public class LoggerManager
    {
        /// <summary>
        /// The single instance is created when the type initialises and is returned by Instance.
        /// </summary>
        private static readonly LoggerManager instance = new LoggerManager();
        /// <summary>
        /// The lock is static and shared by every Logger, so lines appended from several threads in
        /// this process never interleave.
        /// </summary>
        private static readonly object lockobj = new object();

        public static LoggerManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 日志目录：与 LDServerApi.CachePath 同在应用数据目录下
        /// </summary>
        private string LogFolder
        {
            // The path is recomputed on every access from CachePath's parent directory, so the
            // logs move if CachePath changes.
            get { return Path.Combine(Path.GetDirectoryName(ServerHelper.LDServerApi.CachePath), "Log"); }
        }

        public ILogger Create(LayerEnum layer, string name)
        {
            return new Logger(this, layer, name);
        }

        /// <summary>
        /// 追加一行带时间的日志，多线程安全
        /// </summary>
        private void Write(string fileName, LayerEnum layer, string name, string text)
        {
            // A line holds a millisecond timestamp, then the layer in brackets, then the name, " :
            // " and the text, ending in the platform newline.
            string line = string.Format("{0} [{1}] {2} : {3}{4}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), layer, name, text, Environment.NewLine);
            lock (lockobj)
            {
                // CreateDirectory does nothing when the folder already exists, so repeating it on
                // each write only costs a check.
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(Path.Combine(LogFolder, fileName), line);
            }
        }

        /// <summary>
        /// A Logger keeps no file state of its own; every write goes back through the manager's
        /// lock.
        /// </summary>
        private class Logger : ILogger
        {
            private readonly LoggerManager manager;
            private readonly LayerEnum layer;
            private readonly string name;

            public Logger(LoggerManager manager, LayerEnum layer, string name)
            {
                this.manager = manager;
                this.layer = layer;
                this.name = name;
            }

            public void Debugs(string message)
            {
                manager.Write("Debug.log", layer, name, message);
            }

            public void Debugs(Exception exception)
            {
                manager.Write("Debug.log", layer, name, exception.ToString());
            }

            public void DebugsUpload(string message)
            {
                manager.Write("Upload.log", layer, name, message);
            }

            public void DebugsUploadLittle(string message)
            {
                manager.Write("UploadLittle.log", layer, name, message);
            }
        }
    }
}
