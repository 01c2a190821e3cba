// Stand-in for the cloud-drive service that ServerHelper talks to: the login, certification,
// drive, content (block upload) and stats hosts on one port, with its state in memory.
// Accounts are given at start; folders, files stored from blocks, share links, quota and used
// bytes are kept per account.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace CloudDriveStandIn
{
    /// <summary>
    /// Serves a cloud-drive HTTP API from memory on a loopback port. Start runs a background thread
    /// that accepts connections and hands each one to the thread pool, where Serve reads a single
    /// request and Answer routes it under one shared lock. Login and certification give a session
    /// cookie, and every v2 call needs that cookie. Account trees are keyed by normalized paths. A
    /// file upload takes three calls: the client first asks whether a SHA-256 block is needed and
    /// gets an upload id, then sends the block under that id, then commits an ordered hash list
    /// that is joined into the file. Share links follow moves, are dropped on delete, and serve
    /// their bytes under dl/ without a session.
    /// </summary>
    public class CloudDriveServer : IDisposable
    {
        public const long DefaultQuota = 100L * 1024 * 1024;

        /// <summary>The session cookie's name, as the library cuts it out of Set-Cookie.</summary>
        public const string SessionCookie = "X-EVRITRA-SESS-ID";

        private class Account
        {
            public string Slug;
            public string Password;
            public long Quota;
            public readonly SortedDictionary<string, Entry> Tree = new SortedDictionary<string, Entry>(StringComparer.Ordinal);
        }

        private class Entry
        {
            public bool IsDir;
            public byte[] Data;
            public DateTime MTime = DateTime.Now;
        }

        private class Link
        {
            public string Code;
            public Account Owner;
            public string Path;
            public string Mode;
            public string Expiration;
            public string Description;
            public DateTime CTime = DateTime.Now;
        }

        /// <summary>A recorded hit on the stats host's st.gif.</summary>
        public class StatsHit
        {
            public string Category, Action, Content, Uid, Aid;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        private readonly Dictionary<string, byte[]> blocks = new Dictionary<string, byte[]>();
        private readonly HashSet<string> uploadIds = new HashSet<string>();
        private readonly Dictionary<string, Link> links = new Dictionary<string, Link>();
        private readonly List<StatsHit> hits = new List<StatsHit>();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private readonly TcpListener listener;
        private int counter;
        private int blockUploads;

        public CloudDriveServer(int port, IDictionary<string, string> accountPasswords, long quota = DefaultQuota)
        {
            Port = port;
            foreach (var pair in accountPasswords)
            {
                var account = new Account { Slug = pair.Key, Password = pair.Value, Quota = quota };
                account.Tree["/"] = new Entry { IsDir = true };
                accounts[pair.Key] = account;
            }
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get; private set; }

        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Where each request is printed; null prints nothing.</summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        #region what a test or the console reads back
        public List<StatsHit> Hits
        {
            get { lock (sync) return hits.ToList(); }
        }

        /// <summary>The bytes of a file of the account, or null when there is none.</summary>
        public byte[] ReadFile(string account, string path)
        {
            lock (sync)
            {
                Entry entry;
                return accounts[account].Tree.TryGetValue(NormPath(path), out entry) && !entry.IsDir ? entry.Data : null;
            }
        }

        /// <summary>Whether a folder of the account exists.</summary>
        public bool FolderExists(string account, string path)
        {
            lock (sync)
            {
                Entry entry;
                return accounts[account].Tree.TryGetValue(NormPath(path), out entry) && entry.IsDir;
            }
        }

        /// <summary>Which account the session of a cookie value belongs to, or null.</summary>
        public string SessionAccount(string cookie)
        {
            lock (sync)
            {
                Account account;
                return cookie != null && sessions.TryGetValue(cookie.Split('=').Last(), out account) ? account.Slug : null;
            }
        }

        /// <summary>How many blocks were sent to chunked_upload and stored.</summary>
        public int BlockUploadCount
        {
            get { lock (sync) return blockUploads; }
        }
        #endregion

        private class Reply
        {
            public int Status = 200;
            public byte[] Body;
            public string ContentType = "application/json";
            public string Cookie;
        }

        /// <summary>One request, as far as the stand-in reads it.</summary>
        private class Request
        {
            public string HttpMethod;
            public string RawUrl;
            public string Authority;
            public readonly NameValueCollection Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// One HTTP/1.1 exchange on a connection, then it is closed. A plain TcpListener rather
        /// than HttpListener: Mono's HttpListener answers 411 to a POST with no Content-Length,
        /// which Mono's HttpWebRequest sends for a POST without a body.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var request = new Request();
                    string[] first = ReadLine(stream).Split(' ');
                    request.HttpMethod = first[0];
                    request.RawUrl = first[1];
                    for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                    }
                    request.Authority = request.Headers["Host"] ?? ("127.0.0.1:" + Port);
                    if ((request.Headers["Expect"] ?? "").ToLowerInvariant() == "100-continue")
                    {
                        byte[] goOn = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(goOn, 0, goOn.Length);
                    }
                    byte[] body = new byte[long.Parse(request.Headers["Content-Length"] ?? "0")];
                    for (int read = 0, got; read < body.Length; read += got)
                    {
                        got = stream.Read(body, read, body.Length - read);
                        if (got == 0) throw new EndOfStreamException();
                    }
                    Reply reply = Answer(request, body);
                    string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n", reply.Status, ((HttpStatusCode)reply.Status).ToString(), reply.ContentType, reply.Body.Length);
                    if (reply.Cookie != null) head += "Set-Cookie: " + SessionCookie + "=" + reply.Cookie + "; path=/; HttpOnly\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head + "\r\n");
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(reply.Body, 0, reply.Body.Length);
                }
                catch (Exception)
                {
                    // The client went away or sent no request.
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int c = stream.ReadByte(); c != '\n'; c = stream.ReadByte())
            {
                if (c < 0) throw new EndOfStreamException();
                if (c != '\r') line.Append((char)c);
            }
            return line.ToString();
        }

        private Reply Answer(Request request, byte[] body)
        {
            Reply reply;
            try
            {
                // Proxy requests carry the full URL.
                string raw = request.RawUrl;
                if (raw.StartsWith("http://") || raw.StartsWith("https://")) raw = raw.Substring(raw.IndexOf('/', raw.IndexOf("//") + 2));
                int question = raw.IndexOf('?');
                string path = question < 0 ? raw : raw.Substring(0, question);
                NameValueCollection query = HttpUtility.ParseQueryString(question < 0 ? "" : raw.Substring(question + 1));
                lock (sync)
                {
                    reply = Route(request, path.TrimStart('/'), query, body);
                }
            }
            catch (Exception ex)
            {
                reply = Error(500, "server_error", ex.Message);
            }
            if (Log != null)
            {
                lock (Log) Log.WriteLine("{0} {1} {2} -> {3}", DateTime.Now.ToString("HH:mm:ss.fff"), request.HttpMethod, request.RawUrl, reply.Status);
            }
            return reply;
        }

        private Reply Route(Request request, string path, NameValueCollection query, byte[] body)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            bool post = request.HttpMethod == "POST";

            if (path == "st.gif") return Stats(query);
            if (path.StartsWith("dl/")) return Download(path.Substring(3));
            if (post && path == "v2/user/login") return Login(form);
            if (post && path == "oauth/callback") return LoginCertification(form);
            if (!path.StartsWith("v2/")) return Error(404, "not_found", "no such page");

            Account account = SessionOf(request);
            if (account == null) return Error(401, "unauthorized", "no session");
            string rest = path.Substring(3);

            if (!post && rest == "account/info/get")
                return Json(new Dictionary<string, object> { { "quota", account.Quota }, { "used", Used(account) } });
            if (!post && rest == "user/info/get")
                return Json(UserInfo(account));
            if (!post && rest == "config/get")
                return Json(new Dictionary<string, object> { { "config_type", query["config_type"] }, { "quota", account.Quota }, { "block_size", 4 * 1024 * 1024 }, { "region", request.Authority } });
            if (!post && rest == "region/get")
                return Json(new Dictionary<string, object> { { "protocol", "http://" }, { "domain", request.Authority } });
            if (!post && rest.StartsWith("metadata/"))
                return Metadata(account, rest.Substring("metadata/".Length));
            if (!post && rest.StartsWith("fileops/auth_upload/"))
                return AuthUpload(account, long.Parse(query["bytes"]));
            if (post && rest.StartsWith("fileops/create_folder/"))
                return CreateFolder(account, NormPath(rest.Substring("fileops/create_folder/".Length)));
            if (post && rest == "fileops/move")
                return Move(account, NormPath(form["from_path"]), NormPath(form["to_path"]));
            if (post && rest.StartsWith("fileops/delete/"))
                return Delete(account, NormPath(rest.Substring("fileops/delete/".Length)));
            if (post && rest == "commit_chunked_upload/commit/databox")
                return NeedBlock(form["hashes[]"]);
            if (post && rest == "chunked_upload")
                return StoreBlock(query["upload_id"], query["hash"], body);
            if (post && rest.StartsWith("commit_chunked_upload/commit/"))
                return CommitFile(account, NormPath(rest.Substring("commit_chunked_upload/commit/".Length)), form);
            if (!post && rest.StartsWith("delivery/get/"))
                return GetLink(account, NormPath(rest.Substring("delivery/get/".Length)), request);
            if (post && rest.StartsWith("delivery/create/"))
                return CreateLink(account, NormPath(rest.Substring("delivery/create/".Length)), form, request);
            if (!post && rest.StartsWith("delivery/metadata/"))
                return LinkMetadata(Uri.UnescapeDataString(rest.Substring("delivery/metadata/".Length).TrimEnd('/')), request);
            return Error(404, "not_found", "no such call");
        }

        #region sessions
        private Reply Login(NameValueCollection form)
        {
            string slug = form["user_slug"] ?? "";
            int colon = slug.IndexOf(':');
            Account account = FindAccount(colon < 0 ? slug : slug.Substring(colon + 1), form["password"]);
            if (account == null) return Error(401, "invalid_credentials", "wrong account or password");
            Reply reply = Json(UserInfo(account));
            reply.Cookie = NewSession(account);
            return reply;
        }

        private Reply LoginCertification(NameValueCollection form)
        {
            Account account = FindAccount(form["username"] ?? "", form["password"]);
            if (account == null)
                return Json(new Dictionary<string, object> { { "code", "401" }, { "message", "wrong account or password" }, { "host", "" }, { "httpType", "http" } });
            Reply reply = Json(new Dictionary<string, object>());
            reply.Cookie = NewSession(account);
            return reply;
        }

        private Account FindAccount(string slug, string password)
        {
            Account account;
            return accounts.TryGetValue(slug, out account) && account.Password == password ? account : null;
        }

        private string NewSession(Account account)
        {
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = account;
            return token;
        }

        private Account SessionOf(Request request)
        {
            string cookies = request.Headers["Cookie"] ?? "";
            foreach (string part in cookies.Split(';'))
            {
                string[] pair = part.Trim().Split(new[] { '=' }, 2);
                Account account;
                if (pair.Length == 2 && pair[0] == SessionCookie && sessions.TryGetValue(pair[1], out account)) return account;
            }
            return null;
        }

        private Dictionary<string, object> UserInfo(Account account)
        {
            bool email = account.Slug.Contains("@");
            return new Dictionary<string, object>
            {
                { "user_slug", (email ? "email:" : "mobile:") + account.Slug },
                { "email", email ? account.Slug : "" },
                { "mobile", email ? "" : account.Slug },
                { "quota", account.Quota },
                { "used", Used(account) }
            };
        }
        #endregion

        #region folders and files
        /// <summary>
        /// One form of a path: URL-decoded, without the databox root, single slashes, no slash at
        /// the end, "/" for the root.
        /// </summary>
        private static string NormPath(string raw)
        {
            string path = Uri.UnescapeDataString(raw ?? "").Replace('\\', '/');
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count > 0 && parts[0] == "databox") parts.RemoveAt(0);
            return "/" + string.Join("/", parts);
        }

        private static string Parent(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash <= 0 ? "/" : path.Substring(0, slash);
        }

        private static bool IsUnder(string path, string folder)
        {
            return path == folder || path.StartsWith(folder == "/" ? "/" : folder + "/");
        }

        private static long Used(Account account)
        {
            return account.Tree.Values.Where(x => !x.IsDir).Sum(x => (long)x.Data.Length);
        }

        private Dictionary<string, object> EntryJson(string path, Entry entry)
        {
            return new Dictionary<string, object>
            {
                { "path", path },
                { "is_dir", entry.IsDir },
                { "bytes", entry.IsDir ? 0 : entry.Data.Length },
                { "modified", entry.MTime.ToString("yyyy-MM-dd HH:mm:ss") }
            };
        }

        private void MakeFolders(Account account, string path)
        {
            for (string folder = path; !account.Tree.ContainsKey(folder); folder = Parent(folder))
                account.Tree[folder] = new Entry { IsDir = true };
        }

        private Reply Metadata(Account account, string rawPath)
        {
            string path = NormPath(rawPath);
            Entry entry;
            if (!account.Tree.TryGetValue(path, out entry)) return Error(404, "not_found", "no such path: " + path);
            var result = EntryJson(path, entry);
            if (entry.IsDir)
            {
                result["contents"] = account.Tree
                    .Where(x => x.Key != "/" && x.Key != path && Parent(x.Key) == path)
                    .Select(x => EntryJson(x.Key, x.Value)).ToList();
            }
            return Json(result);
        }

        private Reply AuthUpload(Account account, long bytes)
        {
            long used = Used(account);
            if (used + bytes > account.Quota)
                return Error(403, "over_quota", string.Format("{0} bytes do not fit: {1} of {2} used", bytes, used, account.Quota));
            return Json(new Dictionary<string, object> { { "result", "success" }, { "quota", account.Quota }, { "used", used } });
        }

        private Reply CreateFolder(Account account, string path)
        {
            if (account.Tree.ContainsKey(path)) return Error(403, "exists", "already exists: " + path);
            MakeFolders(account, path);
            return Json(EntryJson(path, account.Tree[path]));
        }

        private Reply Move(Account account, string from, string to)
        {
            if (from == "/" || !account.Tree.ContainsKey(from)) return Error(404, "not_found", "no such path: " + from);
            if (account.Tree.ContainsKey(to)) return Error(403, "exists", "already exists: " + to);
            if (IsUnder(to, from)) return Error(403, "into_itself", "cannot move into itself: " + to);
            if (!account.Tree.ContainsKey(Parent(to))) return Error(404, "not_found", "no such folder: " + Parent(to));
            foreach (string key in account.Tree.Keys.Where(x => IsUnder(x, from)).ToList())
            {
                account.Tree[to + key.Substring(from.Length)] = account.Tree[key];
                account.Tree.Remove(key);
            }
            foreach (Link link in links.Values.Where(x => x.Owner == account && IsUnder(x.Path, from)))
                link.Path = to + link.Path.Substring(from.Length);
            return Json(EntryJson(to, account.Tree[to]));
        }

        private Reply Delete(Account account, string path)
        {
            Entry entry;
            if (path == "/" || !account.Tree.TryGetValue(path, out entry)) return Error(404, "not_found", "no such path: " + path);
            var result = EntryJson(path, entry);
            result["is_deleted"] = true;
            foreach (string key in account.Tree.Keys.Where(x => IsUnder(x, path)).ToList()) account.Tree.Remove(key);
            foreach (string code in links.Values.Where(x => x.Owner == account && IsUnder(x.Path, path)).Select(x => x.Code).ToList()) links.Remove(code);
            return Json(result);
        }
        #endregion

        #region blocks
        private static string Sha256(byte[] data)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(data).Select(x => x.ToString("x2")));
        }

        private Reply NeedBlock(string hash)
        {
            if (string.IsNullOrEmpty(hash)) return Error(400, "bad_request", "no hash");
            if (blocks.ContainsKey(hash))
                return Json(new Dictionary<string, object> { { "upload_id", "" }, { "needed_block", "" } });
            string uploadId = "up" + (++counter) + Guid.NewGuid().ToString("N").Substring(0, 8);
            uploadIds.Add(uploadId);
            return Json(new Dictionary<string, object> { { "upload_id", uploadId }, { "needed_block", new[] { hash } } });
        }

        private Reply StoreBlock(string uploadId, string hash, byte[] body)
        {
            if (uploadId == null || !uploadIds.Contains(uploadId)) return Error(400, "bad_upload_id", "upload id was not issued");
            if (Sha256(body) != hash) return Error(400, "bad_hash", "the block's SHA-256 is not " + hash);
            blocks[hash] = body;
            blockUploads++;
            return Json(new Dictionary<string, object> { { "status", "success" }, { "upload_id", uploadId }, { "hash", hash } });
        }

        private Reply CommitFile(Account account, string path, NameValueCollection form)
        {
            string[] hashes = form.GetValues("hashes[]") ?? new string[0];
            string missing = hashes.FirstOrDefault(x => !blocks.ContainsKey(x));
            if (missing != null) return Error(400, "missing_block", "block not stored: " + missing);
            byte[] data = hashes.SelectMany(x => blocks[x]).ToArray();
            if (data.Length != long.Parse(form["bytes"] ?? "-1")) return Error(400, "bad_size", "the blocks hold " + data.Length + " bytes");
            Entry old;
            if (account.Tree.TryGetValue(path, out old) && (old.IsDir || form["overwrite"] != "true")) return Error(403, "exists", "already exists: " + path);
            if (Used(account) - (old == null ? 0 : old.Data.Length) + data.Length > account.Quota) return Error(403, "over_quota", "the file does not fit");
            MakeFolders(account, Parent(path));
            account.Tree[path] = new Entry { Data = data };
            var metadata = EntryJson(path, account.Tree[path]);
            metadata["result"] = "success";
            return Json(new Dictionary<string, object> { { "metadata", metadata } });
        }
        #endregion

        #region share links
        private Dictionary<string, object> LinkJson(Link link, Request request)
        {
            return new Dictionary<string, object>
            {
                { "code", link.Code },
                { "url", "http://" + request.Authority + "/s/" + link.Code },
                { "path", link.Path },
                { "root", "databox" },
                { "type", link.Owner.Tree[link.Path].IsDir ? "d" : "f" },
                { "mode", link.Mode },
                { "password", "" },
                { "has_password", false },
                { "expiration", link.Expiration },
                { "description", link.Description },
                { "counter_download", 0 },
                { "counter_preview", 0 },
                { "counter_upload", 0 },
                { "ctime", link.CTime.ToString("yyyy-MM-dd HH:mm:ss") },
                { "mtime", link.CTime.ToString("yyyy-MM-dd HH:mm:ss") },
                { "user_slug", link.Owner.Slug }
            };
        }

        private Reply GetLink(Account account, string path, Request request)
        {
            Link link = links.Values.Where(x => x.Owner == account && x.Path == path).OrderBy(x => x.CTime).LastOrDefault();
            return link == null ? Error(404, "not_found", "no link for " + path) : Json(LinkJson(link, request));
        }

        private Reply CreateLink(Account account, string path, NameValueCollection form, Request request)
        {
            if (!account.Tree.ContainsKey(path) || path == "/") return Error(404, "not_found", "no such path: " + path);
            string expiration = string.IsNullOrEmpty(form["expiration"]) ? "-1" : form["expiration"];
            var link = new Link
            {
                Code = Guid.NewGuid().ToString("N").Substring(0, 12),
                Owner = account,
                Path = path,
                Mode = form["mode"] ?? "r",
                Expiration = expiration,
                Description = form["description"] ?? ""
            };
            links[link.Code] = link;
            return Json(LinkJson(link, request));
        }

        private static bool Expired(Link link)
        {
            return link.Expiration != "-1" && DateTime.Parse(link.Expiration).Date < DateTime.Today;
        }

        private string DownloadUrl(Request request, Link link, string relative)
        {
            return "http://" + request.Authority + "/dl/" + link.Code + "/" + Uri.EscapeDataString(relative).Replace("%2F", "/");
        }

        private Reply LinkMetadata(string code, Request request)
        {
            Link link;
            if (!links.TryGetValue(code, out link) || Expired(link)) return Error(404, "not_found", "no such link: " + code);
            Entry entry = link.Owner.Tree[link.Path];
            string name = link.Path.Substring(link.Path.LastIndexOf('/') + 1);
            var result = new Dictionary<string, object>
            {
                { "path", link.Path },
                { "delivery_code", link.Code },
                { "download_url", DownloadUrl(request, link, entry.IsDir ? "" : name) },
                { "preview_url", "http://" + request.Authority + "/s/" + link.Code + "?preview=" + Uri.EscapeDataString(name) }
            };
            if (entry.IsDir)
            {
                result["content"] = link.Owner.Tree
                    .Where(x => !x.Value.IsDir && IsUnder(x.Key, link.Path) && x.Key != link.Path)
                    .Select(x => new Dictionary<string, object>
                    {
                        { "path", x.Key },
                        { "delivery_code", link.Code },
                        { "bytes", x.Value.Data.Length },
                        { "download_url", DownloadUrl(request, link, x.Key.Substring(link.Path.Length + 1)) }
                    }).ToList();
            }
            return Json(result);
        }

        /// <summary>dl/{code}/{path in the link}: the file's bytes, with no session.</summary>
        private Reply Download(string rest)
        {
            int slash = rest.IndexOf('/');
            Link link;
            if (slash < 0 || !links.TryGetValue(rest.Substring(0, slash), out link) || Expired(link)) return Error(404, "not_found", "no such link");
            string relative = Uri.UnescapeDataString(rest.Substring(slash + 1));
            Entry entry;
            string path = link.Owner.Tree[link.Path].IsDir ? NormPath(link.Path + "/" + relative) : link.Path;
            if (!IsUnder(path, link.Path) || !link.Owner.Tree.TryGetValue(path, out entry) || entry.IsDir) return Error(404, "not_found", "no such file");
            return new Reply { Body = entry.Data, ContentType = "application/octet-stream" };
        }
        #endregion

        private Reply Stats(NameValueCollection query)
        {
            var hit = new StatsHit { Category = query["ca"], Action = query["ac"], Content = query["co"], Uid = query["uid"], Aid = query["aid"] };
            hits.Add(hit);
            Console.WriteLine("stats: ca={0} ac={1} co={2} uid={3} aid={4}", hit.Category, hit.Action, hit.Content, hit.Uid, hit.Aid);
            // A transparent 1x1 GIF.
            return new Reply { Body = Convert.FromBase64String("R0lGODlhAQABAAAAACH5BAEAAAAALAAAAAABAAEAAAIBAAA7"), ContentType = "image/gif" };
        }

        private Reply Json(object value)
        {
            return new Reply { Body = Encoding.UTF8.GetBytes(json.Serialize(value)) };
        }

        private Reply Error(int status, string code, string message)
        {
            var reply = Json(new Dictionary<string, object> { { "error_code", code }, { "message", message } });
            reply.Status = status;
            return reply;
        }
    }
}
