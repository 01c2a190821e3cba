/*
 * Drives the library from the command line through one full upload: it sets the server base
 * address, logs in, creates a folder, uploads a local file into it and lists that folder. Every
 * Send call finishes by raising its own completion event. One AutoResetEvent and a shared ok flag
 * turn those events into a strict sequence, and each step waits up to a timeout before the next
 * one starts. The exit code is 0 when every step reported ErrorCode.Success, 1 on any failure or
 * timeout, and 2 for wrong arguments.
 */
using System;
using System.IO;
using System.Threading;
using ServerHelper;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.Structs;

namespace UploadExample
{
    /// <summary>
    /// Logs in, creates a folder, uploads a file into it, prints the download link and lists the
    /// folder, each step reported by the library's events and callbacks.
    /// mono UploadExample.exe SERVER_URL ACCOUNT PASSWORD LOCAL_FILE
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: UploadExample.exe SERVER_URL ACCOUNT PASSWORD LOCAL_FILE");
                return 2;
            }
            LDServerApi.HOST = args[0].TrimEnd('/') + "/";
            // The path is made absolute so the later copy in the save callback still finds the
            // file if the working directory changes.
            string localFile = Path.GetFullPath(args[3]);
            // The name is built from local time to the second, so runs in different seconds create
            // different folders.
            string folder = "/example-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var api = new LDServerApi();
            // An AutoResetEvent releases one wait and then resets itself, so the same instance can
            // gate every step in turn.
            var done = new AutoResetEvent(false);
            bool ok = true;

            // The handler sets ok before Set, so the waiting thread reads this step's result when
            // it wakes.
            api.BeginGetLoginCompleteEvent += (s, e) => { Console.WriteLine("login: " + e.Data); ok = e.Data == ErrorCode.Success; done.Set(); };
            api.SendLogin(args[1], args[2], PageCode.ThisAddIn);
            // WaitOne returns false when the 30-second timeout passes; a timeout and a failure
            // both end the run with exit code 1.
            if (!done.WaitOne(30000) || !ok) return 1;

            api.BeginGetCreateFolderCompleteEvent += (s, e) => { Console.WriteLine("create folder " + folder + ": " + e.Data); ok = e.Data == ErrorCode.Success; done.Set(); };
            api.SendCreateFolder(folder, PageCode.NewFolderForm);
            if (!done.WaitOne(30000) || !ok) return 1;

            // The library uploads from its cache folder: the save callback copies the file there.
            string cacheName = Guid.NewGuid().ToString("N") + Path.GetExtension(localFile);
            // The library passes the destination in SaveParam.AttachmentCachePath; the copy
            // overwrites any existing file there, and returning true reports the save as done.
            Func<ParamBase, bool> save = p => { File.Copy(localFile, ((SaveParam)p).AttachmentCachePath, true); return true; };
            Action<ParamBase> fail = p => Console.WriteLine("upload failed: " + ((FailParam)p).AttachmentDisplayName);
            Action<ParamBase> sucess = p => Console.WriteLine("download link: " + ((SucessParam)p).DownLoadLink);
            Action<ParamBase> progress = p => Console.WriteLine("progress: " + ((ProgressParam)p).Value + "%");
            api.BeginGetOneUploadCompleteEvent += (s, e) => { Console.WriteLine("upload: " + e.Data); ok = e.Data == ErrorCode.Success; done.Set(); };
            api.SendOneUpLoad(cacheName, Path.GetFileName(localFile), localFile, new FileInfo(localFile).Length, save, fail, sucess, progress,
                "example", folder, PageCode.EvritraMailRibbon, DateTime.MaxValue);
            // The upload gets 120 seconds, compared with 30 for the other steps.
            if (!done.WaitOne(120000) || !ok) return 1;

            // AppData is cast to object[] and its first element printed.
            api.BeginGetTreeInfoCompleteEvent += (s, e) => { Console.WriteLine("folder " + folder + ": " + ((object[])e.AppData)[0]); ok = e.Data == ErrorCode.Success; done.Set(); };
            api.SendGetTreeInfo(null, folder, "", PageCode.EvritraExplorerForm);
            if (!done.WaitOne(30000) || !ok) return 1;
            return 0;
        }
    }
}
