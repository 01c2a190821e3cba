// Stand-in for the cloud-drive service: starts CloudDriveServer from the command line.
using System;
using System.Collections.Generic;

namespace CloudDriveStandIn
{
    public static class Program
    {
        /// <summary>
        /// mono CloudDriveStandIn.exe PORT ACCOUNT:PASSWORD [ACCOUNT:PASSWORD ...] [--quota BYTES]
        /// An account is an e-mail address or a mobile number.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CloudDriveStandIn.exe PORT ACCOUNT:PASSWORD [ACCOUNT:PASSWORD ...] [--quota BYTES]");
                return 2;
            }
            long quota = CloudDriveServer.DefaultQuota;
            var accounts = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--quota")
                {
                    quota = long.Parse(args[++i]);
                    continue;
                }
                int colon = args[i].LastIndexOf(':');
                accounts[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
            }
            using (var server = new CloudDriveServer(int.Parse(args[0]), accounts, quota))
            {
                server.Log = Console.Out;
                server.Start();
                Console.WriteLine("Cloud-drive stand-in listening on " + server.BaseUrl + " (Ctrl+C stops it)");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
