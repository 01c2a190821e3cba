/*
 * Downloads update packages to a file beside the application, posts account credentials to HOST or
 * to the certification server HOSTCERTIFICATION, and takes the session cookie from the response.
 * Each worker reads its inputs from a params array in a fixed order and runs on a background
 * thread started by the send methods. It reports back through FireEvent with an ErrorCode, the
 * page code and the raw response body. The WEB variants open the system browser instead. Every
 * request first installs CheckValidationResult and the TLS protocol set on ServicePointManager,
 * and both settings apply to the whole process. After a successful login, m_strCookie holds the
 * session cookie as name=value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using CommonHelper.Def;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.JsonModel;
using ServerHelper.Structs;
using File = System.IO.File;

namespace ServerHelper
{
    public partial class LDServerApi : EventRaiserBase, ILDServerApi
    {
        /// <summary>
        /// Expects param[0] to be a list of URLs, param[1] an optional progress callback and
        /// param[2] the PageCode. The downloads run one after another. A single completion event
        /// fires at the end, and it is Success only if every URL finished.
        /// </summary>
        private void GetUpdataDll(params object[] param)
        {
            Logger.Debugs("GetUpdataDll Begin...");
            string strRets = "";
            ErrorCode code = ErrorCode.Success;
            var strUrl_list = param[0] as List<string>;
            var updataDelegate = param[1] as Action<ParamBase>;
            var pageCode = (PageCode) param[2];
            try
            {
                // A null URL list throws on Count inside the try, so it ends in the general catch
                // and reports FAIL.
                for (var i = 0; i < strUrl_list.Count; i++)
                {
                    var url = strUrl_list[i];
                    // Each URL gets its own request, and the certificate callback and protocol set
                    // below are applied again on every pass.
                    HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
                    //如果服务器证书验证失败则调用自定义的验证方法
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    // 设置连接的验证信息
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version11;
                    // SecurityProtocol is a process-wide setting, so this also sets the allowed
                    // protocols for every other request the application makes.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    //设置代理服务器
                    if (WEBPROXY != null)
                    {
                        // The proxy is assigned as it is here, without the empty-proxy check that
                        // SetProxy applies to the logins.
                        request.Proxy = WEBPROXY;
                    }
                    // GetResponse throws WebException on failing statuses and network errors,
                    // which skips the rest of the list.
                    HttpWebResponse wr = (HttpWebResponse) request.GetResponse();
                    // ContentLength is -1 when the server sends no length header; that value only
                    // affects the progress report below.
                    long len = wr.ContentLength;
                    var dataStream = wr.GetResponseStream();

                    // 创建本地文件写入流
                    string SavePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Evritra.zip";
                    // Collapses any doubled backslash in the path into a single one.
                    SavePath = SavePath.Replace("\\\\", "\\");
                    // Every URL writes to this same path and FileMode.Create truncates it, so
                    // after the loop the file holds only the last download.
                    System.IO.Stream stream = new FileStream(SavePath, FileMode.Create);
                    long SumCount = 0;
                    byte[] bufferbyte = new byte[1024];
                    // Reads up to 1024 bytes per call; a return of 0 marks the end of the response
                    // stream and ends the loop.
                    int iStep = dataStream.Read(bufferbyte, 0, bufferbyte.Length);
                    while (iStep > 0)
                    {
                        SumCount = iStep + SumCount;
                        stream.Write(bufferbyte, 0, iStep);
                        iStep = dataStream.Read(bufferbyte, 0, bufferbyte.Length);

                        // Percent of bytes written so far, truncated. For example, 512 of 2048
                        // bytes gives 0.25 * 100 = 25. The float division keeps the fraction
                        // before the cast.
                        int value = (int) (((float) SumCount / len) * 100);
                        // 没有 Content-Length 时长度为 -1，不报进度
                        if (updataDelegate != null && len > 0)
                            updataDelegate(new SucessUpdateParam() {SucessCount = value});
                    }
                    // Closing the file stream flushes the last bytes before the next URL recreates
                    // the file.
                    stream.Close();
                    dataStream.Close();
                }
                Logger.Debugs("GetUpdataDll End...");

            }
            catch (WebException webex)
            {
                Logger.Debugs("GetUpdataDll Ex...");
                // The WebExceptionStatus value is cast straight to ErrorCode and keeps its number.
                code = (ErrorCode) webex.Status;
                // Only a protocol error carries a server response. Its body is read so the caller
                // receives the server's message in strRets.
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = webex.Response as HttpWebResponse;
                    var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    strRets = sr.ReadToEnd();
                    sr.Close();
                }
                Logger.Debugs(webex.Status.ToString());
                Logger.Debugs(webex);
            }
            catch (Exception e)
            {
                Logger.Debugs("GetUpdataDll Ex...");
                // Any other failure, such as a wrong param array or a file error, reports FAIL
                // with an empty body.
                code = ErrorCode.FAIL;
                strRets = "";
                Logger.Debugs(code.ToString());
                Logger.Debugs(e);
            }
            // Fires once, after all downloads or after the first failure. strRets holds either an
            // empty string or an HTTP error body.
            FireEvent(BeginGetUpdataDllCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(code, null, false, pageCode, strRets));
        }

        /// <summary>
        /// 校验SSL证书
        /// </summary>
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts the server certificate only when the TLS stack reported no policy errors.
            // Any chain, name or missing-certificate error rejects the connection.
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// 设置代理属性
        /// </summary>
        /// <param name="webRequest">HttpWebRequest</param>
        private void SetProxy(ref HttpWebRequest webRequest)
        {
            // A proxy with neither an address nor credentials means no proxy: a null Proxy sends
            // the request directly, bypassing the system default proxy. Callers check WEBPROXY for
            // null first, because this line dereferences it.
            if (WEBPROXY.Address == null && WEBPROXY.Credentials == null)
            {
                //不使用代理
                webRequest.Proxy = null;
            }
            else
            {
                //使用代理
                webRequest.Proxy = WEBPROXY;
            }
        }

        /// <summary>
        /// Posts the account and password as a form to the login endpoint on HOST and reports the
        /// outcome through BeginGetLoginCompleteEvent. Expects param[0] to be the account, param[1]
        /// the password and param[2] the PageCode.
        /// </summary>
        private void Login(params object[] param)
        {
            var account = param[0] as string;
            var password = param[1] as string;
            var pageCode = (PageCode) param[2];
            Logger.Debugs("Login Begin : 验证联想网盘账号登录");
            string strRets = "";
            ErrorCode code = ErrorCode.Success;

            try
            {
                string aPostData = "";
                string URL = "";
                // An account containing '@' is sent as an email slug and anything else as a mobile
                // number. For example, a@b becomes user_slug=email:a%40b. Both values are
                // URL-encoded, so '&' or '=' in a password cannot break the form.
                if (account.Contains('@'))
                {
                    aPostData = string.Format("user_slug=email:{0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                }
                else
                {
                    aPostData = string.Format("user_slug=mobile:{0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                }
                // The path is appended directly, so HOST has to end with a slash.
                URL = HOST + "v2/user/login";
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(URL);

                //如果服务器证书验证失败则调用自定义的验证方法
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                // 设置连接的验证信息
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // The user agent is the three version strings joined with underscores.
                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                //设置代理服务器
                if (WEBPROXY != null)
                {
                    // SetProxy is only reached when WEBPROXY exists, since SetProxy reads its
                    // fields.
                    SetProxy(ref request);
                }

                //注意get提交改成post
                request.Method = "POST";

                // 这里设置了HttpWebRequest的相关属性.
                request.ContentType = "application/x-www-form-urlencoded"; //这个属性虽然有，但暂时不知道对应的是请求头的哪一项
                // Counted in UTF-8 bytes so it matches postBuffer exactly; it has to be set before
                // the request stream is opened.
                request.ContentLength = Encoding.UTF8.GetByteCount(aPostData);
                // A CookieContainer is attached so response cookies are processed, but the session
                // id is still read from the raw header below.
                request.CookieContainer = new CookieContainer();
                byte[] postBuffer = Encoding.UTF8.GetBytes(aPostData);
                Stream postData = request.GetRequestStream();
                postData.Write(postBuffer, 0, postBuffer.Length);

                // Closing the request stream completes the body before GetResponse sends it.
                postData.Close();
                HttpWebResponse wr = (HttpWebResponse) request.GetResponse();

                StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8);
                strRets = sr.ReadToEnd();
                sr.Close();

                // Keeps only the session cookie from the Set-Cookie header. For a=1; <session
                // name>=abc; path=/ the substring starts at the session name, and splitting on ';'
                // leaves <session name>=abc. A missing header or a missing cookie throws here, and
                // the general catch reports FAIL.
                m_strCookie = wr.Headers[HttpResponseHeader.SetCookie];
                m_strCookie = m_strCookie.Substring(m_strCookie.IndexOf("X-EVRITRA-SESS-ID="));
                m_strCookie = m_strCookie.Split(';')[0];

                wr.Close();
            }
            catch (WebException webex)
            {
                // Network failures keep their WebExceptionStatus number as the ErrorCode.
                code = (ErrorCode) webex.Status;
                // On an HTTP error status, the server's reply body is read and passed on to
                // listeners.
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = webex.Response as HttpWebResponse;
                    var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    strRets = sr.ReadToEnd();
                    sr.Close();

                    Logger.Debugs(strRets);
                }
                Logger.Debugs("Login EX...");
                Logger.Debugs(webex.Status.ToString());
                Logger.Debugs(webex);
            }
            catch (Exception e)
            {
                code = ErrorCode.FAIL;
                strRets = "";
                Logger.Debugs("Login EX...");
                Logger.Debugs(code.ToString());
                Logger.Debugs(e);
            }
            // The event fires on every path. strRets is the server body on success or on a
            // protocol error, and empty otherwise.
            FireEvent(BeginGetLoginCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(code, null, false, pageCode, strRets));
            Logger.Debugs("Login End : 验证联想网盘账号登录");
        }

        /// <summary>
        /// Performs the same login as Login, then opens the web console in the default browser
        /// using the new session id. No completion event fires. Any failure opens the sign-in page
        /// instead.
        /// </summary>
        private void LoginWEB(params object[] param)
        {
            var account = param[0] as string;
            var password = param[1] as string;
            var pageCode = (PageCode) param[2];

            string strRets = "";

            try
            {
                Logger.Debugs("LoginWEB Begin...");

                string aPostData = "";
                string URL = "";
                if (account.Contains('@'))
                {
                    aPostData = string.Format("user_slug=email:{0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                }
                else
                {
                    aPostData = string.Format("user_slug=mobile:{0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                }
                URL = HOST + "v2/user/login";
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(URL);

                //如果服务器证书验证失败则调用自定义的验证方法
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                // 设置连接的验证信息
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                //设置代理服务器
                if (WEBPROXY != null)
                {
                    SetProxy(ref request);
                }

                //注意get提交改成post
                request.Method = "POST";

                // 这里设置了HttpWebRequest的相关属性.
                request.ContentType = "application/x-www-form-urlencoded"; //这个属性虽然有，但暂时不知道对应的是请求头的哪一项
                request.ContentLength = Encoding.UTF8.GetByteCount(aPostData);
                request.CookieContainer = new CookieContainer();
                byte[] postBuffer = Encoding.UTF8.GetBytes(aPostData);
                Stream postData = request.GetRequestStream();
                postData.Write(postBuffer, 0, postBuffer.Length);

                postData.Close();
                HttpWebResponse wr = (HttpWebResponse) request.GetResponse();

                StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8);
                strRets = sr.ReadToEnd();
                sr.Close();

                m_strCookie = wr.Headers[HttpResponseHeader.SetCookie];
                m_strCookie = m_strCookie.Substring(m_strCookie.IndexOf("X-EVRITRA-SESS-ID="));
                m_strCookie = m_strCookie.Split(';')[0];

                wr.Close();

                // The session id is the text after the last '=': name=abc yields abc.
                var arrCookie = m_strCookie.Split('=');
                var sess_id = arrCookie[arrCookie.Count() - 1];

                var tempURL = HOST.Insert(8, "console.");
                var loginURL = string.Format("{0}index/api_login/{1}", tempURL, sess_id);
                // Process.Start with a URL hands it to the shell's default handler, normally the
                // browser.
                System.Diagnostics.Process.Start(loginURL);
                Logger.Debugs("LoginWEB End...");
            }
            catch (WebException webex)
            {
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = webex.Response as HttpWebResponse;
                    var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    strRets = sr.ReadToEnd();
                    sr.Close();

                    Logger.Debugs(strRets);
                }
                Logger.Debugs("LoginWEB EX...");
                Logger.Debugs(webex);
                // If the automatic console login fails, the user is sent to the sign-in page to
                // log in manually.
                System.Diagnostics.Process.Start("https://box.evritra.com/user/signin");
            }
            catch (Exception e)
            {
                strRets = "";
                Logger.Debugs("LoginWEB EX...");
                Logger.Debugs(e);
                System.Diagnostics.Process.Start("https://box.evritra.com/user/signin");
            }
        }

        /// <summary>
        /// Logs in through the certification server: it posts the username and password to
        /// HOSTCERTIFICATION and checks the JSON reply before keeping the session cookie. It
        /// reports through the same BeginGetLoginCompleteEvent as Login, so listeners get one event
        /// whichever path ran.
        /// </summary>
        private void LoginUseCertification(params object[] param)
        {
            var account = param[0] as string;
            var password = param[1] as string;
            var pageCode = (PageCode) param[2];
            Logger.Debugs("LoginUseCertification Begin : 验证联想网盘账号登录");
            string strRets = "";
            ErrorCode code = ErrorCode.Success;

            try
            {
                string aPostData = "";
                string URL = "";
                if (account.Contains('@'))
                {
                    // Both kinds of account are sent here as a plain username field.
                    aPostData = string.Format("username={0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                }
                else
                {
                    aPostData = string.Format("username={0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                }
                URL = HOSTCERTIFICATION + "oauth/callback?source=win";

                HttpWebRequest request = null;
                // If HOSTCERTIFICATION is malformed, WebRequest.Create throws. That is reported as
                // ServerAddressError, the request is skipped, and the event below still fires.
                try
                {
                    request = (HttpWebRequest) WebRequest.Create(URL);
                }
                catch (Exception)
                {
                    code = ErrorCode.ServerAddressError;
                }

                if (request != null)
                {
                    //如果服务器证书验证失败则调用自定义的验证方法
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    // 设置连接的验证信息
                    request.Credentials = CredentialCache.DefaultCredentials;
                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version11;

                    // Turns off the Expect: 100-continue handshake, so the form body is sent at
                    // once rather than after an interim reply from the server.
                    request.ServicePoint.Expect100Continue = false;

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                    //设置代理服务器
                    if (WEBPROXY != null)
                    {
                        SetProxy(ref request);
                    }
                    //注意get提交改成post
                    request.Method = "POST";

                    // 这里设置了HttpWebRequest的相关属性.
                    request.ContentType = "application/x-www-form-urlencoded"; //这个属性虽然有，但暂时不知道对应的是请求头的哪一项
                    request.ContentLength = Encoding.UTF8.GetByteCount(aPostData);
                    request.CookieContainer = new CookieContainer();
                    byte[] postBuffer = Encoding.UTF8.GetBytes(aPostData);
                    Stream postData = request.GetRequestStream();
                    postData.Write(postBuffer, 0, postBuffer.Length);

                    postData.Close();
                    HttpWebResponse wr = (HttpWebResponse) request.GetResponse();

                    StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8);
                    strRets = sr.ReadToEnd();
                    sr.Close();

                    //返回参数校验
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // The reply is parsed as CertificationErrorJson, and an empty Code means the
                    // login was accepted. A null Code, as when the field is absent, is not equal
                    // to "" and counts as a failure.
                    CertificationErrorJson res_json = serializer.Deserialize<CertificationErrorJson>(strRets);
                    if (res_json.Code == "")
                    {
                        m_strCookie = wr.Headers[HttpResponseHeader.SetCookie];
                        m_strCookie = m_strCookie.Substring(m_strCookie.IndexOf("X-EVRITRA-SESS-ID="));
                        m_strCookie = m_strCookie.Split(';')[0];
                    }
                    else
                    {
                        // The reply body still goes to the event, so callers can show the server's
                        // error text.
                        code = ErrorCode.CertificationErrorJsonFail;
                    }

                    wr.Close();
                }
            }
            catch (WebException webex)
            {
                // Handled the same way as in Login: the network status becomes the code, and an
                // HTTP error status also returns the server body.
                code = (ErrorCode) webex.Status;
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = webex.Response as HttpWebResponse;
                    var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    strRets = sr.ReadToEnd();
                    sr.Close();

                    Logger.Debugs(strRets);
                }

                Logger.Debugs("LoginUseCertification EX...");
                Logger.Debugs(webex.Status.ToString());
                Logger.Debugs(webex);
            }
            catch (Exception e)
            {
                code = ErrorCode.FAIL;
                strRets = "";
                Logger.Debugs("LoginUseCertification EX...");
                Logger.Debugs(code.ToString());
                Logger.Debugs(e);
            }
            // Fires on every path, including ServerAddressError, where strRets stays empty.
            FireEvent(BeginGetLoginCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(code, null, false, pageCode, strRets));
            Logger.Debugs("LoginUseCertification End : 验证联想网盘账号登录");
        }

        /// <summary>
        /// The certification-server form of LoginWEB. It sends the same request and checks the
        /// reply as LoginUseCertification does, then opens either the console login page with the
        /// session id or the sign-in page. The outer try catches anything thrown outside the inner
        /// handlers, such as a wrong param array, and still opens the sign-in page. No event is
        /// fired, so code only decides which page opens.
        /// </summary>
        private void LoginUseCertificationWEB(params object[] param)
        {
            try
            {
                Logger.Debugs("LoginUseCertificationWEB Begin...");
                var account = param[0] as string;
                var password = param[1] as string;
                var pageCode = (PageCode) param[2];

                string strRets = "";
                ErrorCode code = ErrorCode.Success;

                try
                {
                    string aPostData = "";
                    string URL = "";
                    if (account.Contains('@'))
                    {
                        aPostData = string.Format("username={0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                    }
                    else
                    {
                        aPostData = string.Format("username={0}&password={1}", HttpUtility.UrlEncode(account), HttpUtility.UrlEncode(password));
                    }
                    URL = HOSTCERTIFICATION + "oauth/callback?source=win";
                    HttpWebRequest request = null;
                    try
                    {
                        request = (HttpWebRequest) WebRequest.Create(URL);
                    }
                    catch (Exception)
                    {
                        code = ErrorCode.ServerAddressError;
                    }

                    if (request != null)
                    {
                        //如果服务器证书验证失败则调用自定义的验证方法
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                        // 设置连接的验证信息
                        request.Credentials = CredentialCache.DefaultCredentials;
                        request.KeepAlive = false;
                        request.ProtocolVersion = HttpVersion.Version11;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                        request.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                        //设置代理服务器
                        if (WEBPROXY != null)
                        {
                            SetProxy(ref request);
                        }
                        //注意get提交改成post
                        request.Method = "POST";

                        // 这里设置了HttpWebRequest的相关属性.
                        request.ContentType = "application/x-www-form-urlencoded"; //这个属性虽然有，但暂时不知道对应的是请求头的哪一项
                        request.ContentLength = Encoding.UTF8.GetByteCount(aPostData);
                        request.CookieContainer = new CookieContainer();
                        byte[] postBuffer = Encoding.UTF8.GetBytes(aPostData);
                        Stream postData = request.GetRequestStream();
                        postData.Write(postBuffer, 0, postBuffer.Length);

                        postData.Close();
                        HttpWebResponse wr = (HttpWebResponse) request.GetResponse();

                        StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8);
                        strRets = sr.ReadToEnd();
                        sr.Close();

                       //返回参数校验
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        CertificationErrorJson res_json = serializer.Deserialize<CertificationErrorJson>(strRets);
                        if (res_json.Code == "")
                        {
                            m_strCookie = wr.Headers[HttpResponseHeader.SetCookie];
                            m_strCookie = m_strCookie.Substring(m_strCookie.IndexOf("X-EVRITRA-SESS-ID="));
                            m_strCookie = m_strCookie.Split(';')[0];
                        }
                        else
                        {
                            code = ErrorCode.CertificationErrorJsonFail;
                        }

                        wr.Close();

                        // 认证失败时不用上一次登录的会话，转到登录页
                        if (code == ErrorCode.Success)
                        {
                            var arrCookie = m_strCookie.Split('=');
                            // The same split as in LoginWEB: the text after the last '=' of
                            // name=value is the session id.
                            var sess_id = arrCookie[arrCookie.Count() - 1];

                            // Unlike LoginWEB, the console login page is on the certification host
                            // itself, so no host name is rewritten.
                            var loginURL = string.Format("{0}/index/api_login/{1}", HOSTCERTIFICATION, sess_id);
                            System.Diagnostics.Process.Start(loginURL);
                        }
                        else
                        {
                            System.Diagnostics.Process.Start("https://box.evritra.com/user/signin");
                        }
                    }
                }
                catch (WebException webex)
                {
                    code = (ErrorCode) webex.Status;
                    if (webex.Status == WebExceptionStatus.ProtocolError)
                    {
                        var response = webex.Response as HttpWebResponse;
                        var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                        strRets = sr.ReadToEnd();
                        sr.Close();

                        Logger.Debugs(strRets);
                    }
                    Logger.Debugs("LoginUseCertificationWEB EX...");
                    Logger.Debugs(webex.Status.ToString());
                    Logger.Debugs(webex);
                    // A network or HTTP failure opens the sign-in page so the user can log in by
                    // hand.
                    System.Diagnostics.Process.Start("https://box.evritra.com/user/signin");
                }
                catch (Exception e)
                {
                    code = ErrorCode.FAIL;
                    strRets = "";
                    Logger.Debugs("LoginUseCertificationWEB EX...");
                    Logger.Debugs(code.ToString());
                    Logger.Debugs(e);
                    System.Diagnostics.Process.Start("https://box.evritra.com/user/signin");
                   
                }
            }
            catch (Exception e)
            {
                Logger.Debugs("LoginUseCertificationWEB Ex...");
                Logger.Debugs(e);
                System.Diagnostics.Process.Start("https://box.evritra.com/user/signin");
            }
        }
    }
}
