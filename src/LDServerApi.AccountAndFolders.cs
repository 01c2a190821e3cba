/*
 * Wraps several calls to a web storage service in blocking HttpWebRequest calls: account, user,
 * folder tree, share link, upload-size check, and folder create and rename. Every request is built
 * the same way: the shared HOST base address, the session cookie in m_strCookie, a user-agent made
 * from the plugin, Outlook and system versions, and an optional proxy set through SetProxy. Most
 * methods report through FireEvent with an ErrorCode and a PageCode instead of returning a value;
 * GetLink and GetHostContentAddress return a string, "" on failure. A WebException's status
 * becomes an ErrorCode by numeric value, and most event-raising methods forward the server's HTTP
 * error body to handlers.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using CommonHelper.Def;
using Newtonsoft.Json;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.JsonModel;

namespace ServerHelper
{
    public partial class LDServerApi : EventRaiserBase, ILDServerApi
    {
        /// <summary>
        /// Looks up metadata for a delivery code and returns one download URL, or "" on any
        /// failure. With isfolder false the reply is read as a single file. With isfolder and
        /// isToFolder both true, the folder's own URL is taken. With isfolder true and isToFolder
        /// false, the folder content is searched for an entry whose last path segment equals
        /// filename.
        /// </summary>
        private string GetLink(string delivery_code, string filename, string password, bool isfolder = true,
            bool isToFolder = false)
        {
            string returnInfo = "";
            var downloadUrl = "";
            try
            {
                Logger.Debugs("GetLink Begin...");
                // A new GUID is the first query value, so every request URL differs; a non-empty
                // password then follows with "&". A null password throws on Length and ends in the
                // generic catch, returning "".
                string strUrl = $"{HOST}v2/delivery/metadata/{URLEncode(delivery_code)}/?{Guid.NewGuid()}";
                if (password.Length > 0)
                {
                    strUrl = strUrl + "&password=" + password;
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
                // Default Windows credentials are offered alongside the cookie; they matter only
                // if the proxy or server asks for them.
                request.Credentials = CredentialCache.DefaultCredentials;
                // KeepAlive false closes the connection after each call, so no pooled connection
                // is reused between these requests.
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                // ServicePointManager.SecurityProtocol is process-wide, so this assignment,
                // repeated in every method here, also governs every later request the process
                // makes.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                if (WEBPROXY != null)
                {
                    SetProxy(ref request);
                }

                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;

                // The session cookie goes out as a raw Cookie header, not through a
                // CookieContainer, so m_strCookie has to be in header form already.
                request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                WebResponse response = request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                returnInfo = sr.ReadToEnd();
                JavaScriptSerializer jss = new JavaScriptSerializer();
                if (isfolder)
                {
                    FolderContentJson folder_content = jss.Deserialize<FolderContentJson>(returnInfo);
                    // An empty or missing Content list leaves downloadUrl as "". This holds even
                    // when isToFolder is set and the folder itself has a Download_url.
                    if (folder_content != null && folder_content.Content != null && folder_content.Content.Count != 0)
                    {
                        if (isToFolder)
                        {
                            downloadUrl = folder_content.Download_url;
                        }
                        else
                        {
                            foreach (FileContentJson item in folder_content.Content)
                            {
                                var strPath = item.Path;
                                // Example: Path "/docs/q/report.pdf" splits into "", "docs", "q"
                                // and "report.pdf". Only the last piece is compared,
                                // case-sensitively, and the first match wins.
                                var strFileNames = strPath.Split('/');
                                var strFileName = strFileNames[strFileNames.Count() - 1];
                                if (strFileName == filename)
                                {
                                    downloadUrl = item.Download_url;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A single-file reply yields its Download_url directly; a null deserialization
                    // result leaves "".
                    FileContentJson file_content = jss.Deserialize<FileContentJson>(returnInfo);
                    if (file_content != null)
                    {
                        downloadUrl = file_content.Download_url;
                    }
                }

                response.Close();
                sr.Close();
                Logger.Debugs("GetLink End...");
            }
            catch (WebException ex)
            {
                // On HTTP error statuses the server's body is read, but the method still returns
                // "". Callers therefore see the same result for an HTTP error and for no match.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                    StreamReader readStream = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8);
                    returnInfo = readStream.ReadToEnd();
                    readStream.Close();
                }

                downloadUrl = "";
                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                downloadUrl = "";
                Logger.Debugs("GetLink Ex...");
                Logger.Debugs(ex);
            }
            return downloadUrl;
        }

        /// <summary>
        /// Fetches account info and raises BeginGetAccountInfoCompleteEvent with the raw JSON text
        /// as data. Every exception from the request is caught, so the event is raised on success
        /// and on failure alike.
        /// </summary>
        private void GetAccountInfo(PageCode pagecode)
        {
            Logger.Debugs("GetAccountInfo Begin : 获取AccountInfo信息");
            string strGetAccountInfo = "";
            ErrorCode returnCode = ErrorCode.Success;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(HOST + "v2/account/info/get");
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                if (WEBPROXY != null)
                {
                    SetProxy(ref request);
                }

                request.Method = "GET";
                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                WebResponse response = request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                strGetAccountInfo = sr.ReadToEnd();
                response.Close();
                sr.Close();
            }
            catch (WebException ex)
            {
                // The WebExceptionStatus is cast to ErrorCode by numeric value, e.g. ProtocolError
                // for an HTTP error reply. In that case the server's error body replaces the data,
                // so handlers get it along with the non-Success code.
                returnCode = (ErrorCode)ex.Status;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                    StreamReader readStream = new StreamReader(
                        httpWebResponse.GetResponseStream(), Encoding.UTF8);

                    strGetAccountInfo = readStream.ReadToEnd();
                    readStream.Close();
                }

                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                // Non-web failures, such as a bad cast or read error, report FAIL with empty data.
                returnCode = ErrorCode.FAIL;
                strGetAccountInfo = "";
                Logger.Debugs(returnCode.ToString());
                Logger.Debugs(ex);
            }

            FireEvent(BeginGetAccountInfoCompleteEvent,
                new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, strGetAccountInfo, null));
            Logger.Debugs("GetAccountInfo End : 获取AccountInfo信息");
        }

        /// <summary>
        /// Uses the same request and error handling as GetAccountInfo, against the user-info
        /// endpoint. The JSON, or the HTTP error body, goes to BeginGetUserInfoCompleteEvent.
        /// </summary>
        private void GetUserInfo(PageCode pagecode)
        {
            Logger.Debugs("GetUserInfo Begin : 获取UserInfo信息");
            string strGetUserInfo = "";
            ErrorCode returnCode = ErrorCode.Success;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(HOST + "v2/user/info/get");
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                if (WEBPROXY != null)
                {
                    SetProxy(ref request);
                }

                request.Method = "GET";
                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                WebResponse response = request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                strGetUserInfo = sr.ReadToEnd();
                response.Close();
                sr.Close();
            }
            catch (WebException ex)
            {
                returnCode = (ErrorCode)ex.Status;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                    StreamReader readStream = new StreamReader(
                        httpWebResponse.GetResponseStream(), Encoding.UTF8);

                    strGetUserInfo = readStream.ReadToEnd();
                    readStream.Close();
                }

                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                returnCode = ErrorCode.FAIL;
                strGetUserInfo = "";
                Logger.Debugs(returnCode.ToString());
                Logger.Debugs(ex);
            }

            FireEvent(BeginGetUserInfoCompleteEvent,
                new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, strGetUserInfo, null));
            Logger.Debugs("GetUserInfo End : 获取UserInfo信息");
        }

        /// <summary>
        /// param[0] is an opaque value returned to handlers, param[1] the folder path, param[2] the
        /// content-type filter and param[3] the PageCode. These are read before the try, so a
        /// missing or wrongly typed argument throws out of the method and no event is raised.
        /// </summary>
        private void GetTreeInfo(params object[] param)
        {
            Logger.Debugs("GetTreeInfo Begin : 获取TreeInfo信息");
            string strUrl = "";
            string strGetTreeInfo = "";
            string strPath = URLEncode(param[1].ToString());
            string strInclude_deleted = "false";
            // The listing is fixed to the first 1000 entries from offset 0, excludes deleted items
            // and is sorted by name in descending order. Entries beyond 1000 are not fetched by
            // this call.
            string strLimit = "1000";
            string strOffset = "0";
            string strContent_type = URLEncode(param[2].ToString());
            string strOrderby = "name";
            string strSort = "desc";
            PageCode pagecode = (PageCode)param[3];
            ErrorCode returnCode = ErrorCode.Success;
            try
            {
                string strGuid = Guid.NewGuid().ToString();
                // The GUID is joined to the template before string.Format runs. This works because
                // Guid.ToString() without a format has hyphens but no braces, so it adds no
                // placeholders. The GUID ends up as a bare query token after the last "&".
                strUrl = HOST +
                         "v2/metadata/{0}?include_deleted={1}&limit={2}&offset={3}&content_type={4}&orderby={5}&sort={6}&" +
                         strGuid;
                strUrl = string.Format(strUrl, strPath, strInclude_deleted, strLimit, strOffset,
                    strContent_type, strOrderby, strSort);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                if (WEBPROXY != null)
                {
                    SetProxy(ref request);
                }

                request.Method = "GET";
                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                WebResponse response = request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                strGetTreeInfo = sr.ReadToEnd();
                response.Close();
                sr.Close();
            }
            catch (WebException ex)
            {
                // Unlike the account and user calls, this method discards the HTTP error body.
                // Handlers get only the status code and an empty string.
                returnCode = (ErrorCode)ex.Status;
                strGetTreeInfo = "";
                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                returnCode = ErrorCode.FAIL;
                strGetTreeInfo = "";
                Logger.Debugs("GetTreeInfo Ex...");
                Logger.Debugs(ex);
            }

            // Handlers receive a two-element array: the JSON listing (or "") and the caller's
            // param[0] unchanged.
            var eventData = new object[2];
            eventData[0] = strGetTreeInfo;
            eventData[1] = param[0];
            Logger.Debugs("GetTreeInfo Run : TreeInfo信息成功Event");
            FireEvent(BeginGetTreeInfoCompleteEvent,
                new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, eventData, null));
            Logger.Debugs("GetTreeInfo End : 获取TreeInfo信息");
        }

        /// <summary>
        /// param[0] is the local path, param[1] the remote path, param[2] whether it is a folder,
        /// param[3] the PageCode, param[4] a tag passed back, and param[5] the link expiry. A
        /// failed link still raises the event, with ProtocolError or FAIL.
        /// </summary>
        private void GetShareInfo(params object[] param)
        {
            var strlocalpath = param[0].ToString();
            var path = param[1].ToString();
            var isfolder = System.Convert.ToBoolean(param[2]);
            PageCode pagecode = (PageCode)param[3];
            var tag = param[4];
            // param[5] must be a boxed DateTime. These reads happen outside the try, so a bad
            // argument throws and no event is raised.
            var expiry = (DateTime)param[5];
            ErrorCode returnCode = ErrorCode.Success;
            string strShareLink = "";
            string strDownloadUrl = "";
            string strPreviewUrl = "";
            FileContentJson content_link = null;
            try
            {
                if (isfolder)
                {
                    // CreateShareLink gets returnCode by reference and may set it, for example to
                    // ProtocolError, which the catch below keeps. For folders the link is made
                    // from param[0], and the download URL is the share page URL itself.
                    strShareLink = CreateShareLink(strlocalpath, ref returnCode, expiry);
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    ShareLinkJson sharelink_content = jss.Deserialize<ShareLinkJson>(strShareLink);
                    var strLocalPaths = path.Split('/');
                    var strLocalFileName = strLocalPaths[strLocalPaths.Count() - 1];
                    strDownloadUrl = sharelink_content.url.ToString();
                }
                else
                {
                    strShareLink = CreateShareLink(path, ref returnCode, expiry);
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    ShareLinkJson sharelink_content = jss.Deserialize<ShareLinkJson>(strShareLink);
                    var strLocalPaths = path.Split('/');
                    var strLocalFileName = strLocalPaths[strLocalPaths.Count() - 1];
                    // Without a password, GetContentLink resolves direct download and preview URLs
                    // for the last segment of the remote path. With a password, both URLs fall
                    // back to the share page URL. A null Password or url throws and is reported
                    // through the catch.
                    if (sharelink_content.Has_password != true)
                    {
                        content_link = GetContentLink(sharelink_content.Code, strLocalFileName, sharelink_content.Password.ToString());
                        strDownloadUrl = content_link.Download_url;
                        strPreviewUrl = content_link.Preview_url;
                    }
                    else
                    {
                        strDownloadUrl = sharelink_content.url.ToString();
                        strPreviewUrl = sharelink_content.url.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // A ProtocolError already set through the ref argument is kept. Any other code,
                // including Success, becomes FAIL, e.g. when a null deserialization result is
                // dereferenced above.
                if (returnCode != ErrorCode.ProtocolError)
                {
                    returnCode = ErrorCode.FAIL;
                }
                Logger.Debugs("GetShareInfo Ex...");
                Logger.Debugs(ex);
            }

            // Handlers get four elements: the raw share-link JSON, the download URL, the caller's
            // tag and the preview URL. Each URL stays "" if the failure came before it was set.
            var eventData = new object[4];
            eventData[0] = strShareLink;
            eventData[1] = strDownloadUrl;
            eventData[2] = tag;
            eventData[3] = strPreviewUrl;
            FireEvent(BeginGetShareLinkCompleteEvent,
                new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, eventData, null));
        }

        /// <summary>
        /// Asks the service for its region host and returns Protocol, then Domain, then a trailing
        /// "/", with no separator added between the two fields. On any failure it returns "". No
        /// event is raised, so the empty string is the only sign of failure.
        /// </summary>
        private string GetHostContentAddress()
        {
            string returnstr = "";
            string content = "";
            ErrorCode returnCode = ErrorCode.Success;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(HOST + "v2/region/get");
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                if (WEBPROXY != null)
                {
                    SetProxy(ref request);
                }

                request.Method = "GET";
                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                WebResponse response = request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                content = sr.ReadToEnd();
                JavaScriptSerializer jss = new JavaScriptSerializer();
                HostContentJson reginfo = jss.Deserialize<HostContentJson>(content);
                // A null reginfo throws inside the try and yields "" through the generic catch.
                returnstr = reginfo.Protocol + reginfo.Domain + "/";
                response.Close();
                sr.Close();
            }
            catch (WebException ex)
            {
                returnCode = (ErrorCode)ex.Status;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                    StreamReader readStream = new StreamReader(
                        httpWebResponse.GetResponseStream(), Encoding.UTF8);

                    content = readStream.ReadToEnd();
                    readStream.Close();
                }

                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
                returnstr = "";
            }
            catch (Exception ex)
            {
                returnCode = ErrorCode.FAIL;
                content = "";
                Logger.Debugs(returnCode.ToString());
                Logger.Debugs(ex);
                returnstr = "";
            }

            return returnstr;
        }

        /// <summary>
        /// Asks the server whether param[1] bytes may be uploaded to the URL-encoded path param[0].
        /// The answer goes to BeginGetValidateFileSizeCompleteEvent with param[2] as the PageCode
        /// and param[3] as the tag. The parameters are read outside the try, so bad arguments throw
        /// and raise no event.
        /// </summary>
        public void ValidateFileSize(params object[] param)
        {
            string path = URLEncode(param[0].ToString());
            string size = param[1].ToString();
            PageCode pagecode = (PageCode)param[2];
            var tag = param[3];
            string url;
            Logger.Debugs("ValidateFileSize Begin : 验证Nimbus网盘空间不足");
            string returnInfo = "";
            ErrorCode returnCode = ErrorCode.Success;
            try
            {
                // The encoded path is appended straight after the fixed prefix with no separator
                // added, and the size is sent as its ToString text.
                url = HOST + "v2/fileops/auth_upload/databox{0}?bytes={1}";
                url = string.Format(url, path, size);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                if (WEBPROXY != null)
                {
                    SetProxy(ref request);
                }

                request.Method = "GET";
                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                WebResponse response = request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                returnInfo = sr.ReadToEnd();
                response.Close();
                sr.Close();
            }
            catch (ThreadAbortException ex)
            {
                returnCode = ErrorCode.FAIL;
                returnInfo = "";
                Logger.Debugs("ValidateFileSize ThreadAbortException Ex...");
                Logger.Debugs(ex);
            }
            catch (ThreadInterruptedException ex)
            {
                returnCode = ErrorCode.FAIL;
                returnInfo = "";
                Logger.Debugs("ValidateFileSize ThreadInterruptedException Ex...");
                Logger.Debugs(ex);
            }
            catch (ThreadStateException ex)
            {
                returnCode = ErrorCode.FAIL;
                returnInfo = "";
                Logger.Debugs("ValidateFileSize ThreadStateException Ex...");
                Logger.Debugs(ex);
            }
            catch (WebException ex)
            {
                // The HTTP error body is kept so the failure event can pass the server's
                // explanation on.
                returnCode = (ErrorCode)ex.Status;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                    StreamReader readStream = new StreamReader(
                        httpWebResponse.GetResponseStream(), Encoding.UTF8);

                    returnInfo = readStream.ReadToEnd();
                    readStream.Close();
                }

                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                returnCode = ErrorCode.FAIL;
                returnInfo = "";
                Logger.Debugs("ValidateFileSize Ex...");
                Logger.Debugs(ex);
            }

            Logger.Debugs("ValidateFileSize End : 验证Nimbus网盘空间不足");
            // On success the event carries only the tag. On failure the last argument is a
            // one-element array holding the server's error text, or "" when there was no HTTP
            // body.
            if (returnCode == ErrorCode.Success)
            {
                FireEvent(BeginGetValidateFileSizeCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, tag, null));
            }
            else
            {
                var exceptionstr = new object[1];
                exceptionstr[0] = returnInfo;
                FireEvent(BeginGetValidateFileSizeCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, tag, exceptionstr));
            }
        }

        /// <summary>
        /// Creates a folder at the URL-encoded path param[0] and reports to
        /// BeginGetCreateFolderCompleteEvent, with param[1] as the PageCode. The outer try also
        /// catches argument errors and exceptions escaping FireEvent. These are only logged, so in
        /// those cases no event, or only part of the handling, takes place.
        /// </summary>
        private void CreateFolder(params object[] param)
        {
            try
            {
                Logger.Debugs("CreateFolder Begin...");
                string path = URLEncode(param[0].ToString());
                PageCode pagecode = (PageCode)param[1];
                string returnInfo = "";
                ErrorCode returnCode = ErrorCode.Success;
                try
                {
                    string url = HOST + "v2/fileops/create_folder/{0}";
                    url = string.Format(url, path);

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version11;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    if (WEBPROXY != null)
                    {
                        SetProxy(ref request);
                    }

                    // The request is a POST with ContentType set but no request stream written, so
                    // it carries no body; the folder path travels in the URL.
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                    request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);

                    WebResponse response = request.GetResponse();
                    StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    returnInfo = sr.ReadToEnd();

                    response.Close();
                    sr.Close();
                }
                catch (WebException ex)
                {
                    returnCode = (ErrorCode)ex.Status;
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                        StreamReader readStream = new StreamReader(
                            httpWebResponse.GetResponseStream(), Encoding.UTF8);

                        returnInfo = readStream.ReadToEnd();
                        readStream.Close();
                    }

                    Logger.Debugs(ex.Status.ToString());
                    Logger.Debugs(ex);
                }
                catch (Exception ex)
                {
                    returnCode = ErrorCode.FAIL;
                    returnInfo = "";
                    Logger.Debugs("CreateFolder Ex...");
                    Logger.Debugs(ex);
                }

                // Both branches send the same payload: the response or error body in a one-element
                // array. Handlers must tell success from failure by returnCode alone.
                if (returnCode == ErrorCode.Success)
                {
                    var exceptionstr = new object[1];
                    exceptionstr[0] = returnInfo;
                    FireEvent(BeginGetCreateFolderCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, null, exceptionstr));
                }
                else
                {
                    var exceptionstr = new object[1];
                    exceptionstr[0] = returnInfo;
                    FireEvent(BeginGetCreateFolderCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, null, exceptionstr));
                }

                Logger.Debugs("CreateFolder End...");
            }
            catch (Exception ex)
            {
                Logger.Debugs("CreateFolder Ex...");
                Logger.Debugs(ex);
            }
        }

        /// <summary>
        /// Renames or moves an item by posting a move from param[0] to param[1], with param[2] as
        /// the PageCode. Both paths are URL-encoded so they fit the form body. The result goes to
        /// BeginGetRenameFloderCompleteEvent.
        /// </summary>
        private void RenameFolder(params object[] param)
        {
            try
            {
                Logger.Debugs("RenameFolder Begin...");
                string oldname = URLEncode(param[0].ToString());
                string newname = URLEncode(param[1].ToString());
                PageCode pagecode = (PageCode)param[2];
                string returnInfo = "";
                ErrorCode returnCode = ErrorCode.Success;
                string postData = "";
                try
                {
                    // The form fixes root to databox, leaves from_rev empty and sets
                    // overwrite=false, asking the server not to replace an existing target.
                    postData = string.Format("root=databox&from_path={0}&to_path={1}&from_rev=&overwrite=false",
                        oldname, newname);

                    string url = HOST + "v2/fileops/move";
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version11;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    if (WEBPROXY != null)
                    {
                        SetProxy(ref request);
                    }

                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                    request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);

                    // ContentLength is set before GetRequestStream. The stream is closed before
                    // GetResponse, so the body is complete when the reply is awaited.
                    request.ContentLength = postData.Length;
                    byte[] data = Encoding.UTF8.GetBytes(postData);
                    Stream myrequeststream = request.GetRequestStream();
                    myrequeststream.Write(data, 0, data.Length);
                    myrequeststream.Close();
                    WebResponse response = request.GetResponse();
                    StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    returnInfo = sr.ReadToEnd();
                    response.Close();
                    sr.Close();
                }
                catch (WebException ex)
                {
                    returnCode = (ErrorCode)ex.Status;
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                        StreamReader readStream = new StreamReader(
                            httpWebResponse.GetResponseStream(), Encoding.UTF8);

                        returnInfo = readStream.ReadToEnd();
                        readStream.Close();
                    }

                    Logger.Debugs(ex.Status.ToString());
                    Logger.Debugs(ex);
                }
                catch (Exception ex)
                {
                    returnCode = ErrorCode.FAIL;
                    returnInfo = "";
                    Logger.Debugs("RenameFolder Ex...");
                    Logger.Debugs(ex);
                }

                // Success carries no data. Failure passes the server's error text, or "", in a
                // one-element array.
                if (returnCode == ErrorCode.Success)
                {
                    FireEvent(BeginGetRenameFloderCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, null, null));
                }
                else
                {
                    var exceptionstr = new object[1];
                    exceptionstr[0] = returnInfo;
                    FireEvent(BeginGetRenameFloderCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnCode, null, false, pagecode, null, exceptionstr));
                }

                Logger.Debugs("RenameFolder End...");
            }
            catch (Exception ex)
            {
                Logger.Debugs("RenameFolder Ex...");
                Logger.Debugs(ex);
            }
        }
    }
}
