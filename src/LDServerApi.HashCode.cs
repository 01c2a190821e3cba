/*
 * Implements several server calls over HttpWebRequest: folder deletion, the three stages of a
 * chunked upload and a statistics request. Every request is built the same way. It sets the
 * process-wide certificate callback and TLS protocols on ServicePointManager, applies the proxy
 * when WEBPROXY is set, and sends the m_strCookie session cookie and a user agent made from three
 * version strings. The upload stages share one UploadFileJson and must run in order:
 * GetFileHashCode fills Upload_id and Needed_block, UploadFileHashCode posts the bytes under them,
 * and CommitFileHashCode commits Needed_block_list under SaveToSkyPath and AttachmentDisplayName.
 * Each stage reports through a ref ErrorCode and CurrentStates and retries by calling itself with
 * a smaller counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using CommonHelper.Def;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.JsonModel;
using ServerHelper.Structs;

namespace ServerHelper
{
    /// <summary>
    /// 服务器接口的实现
    /// </summary>
    public partial class LDServerApi : EventRaiserBase, ILDServerApi
    {
        /// <summary>
        /// param[0] is the folder path and param[1] a PageCode; the result is reported only through
        /// BeginGetDeleteFolderCompleteEvent. If the casts or anything outside the inner try
        /// throws, the outer catch only logs the error and no event is raised.
        /// </summary>
        private void DeleteFolder(params object[] param)
        {
            try
            {
                Logger.Debugs("DeleteFodler Begin...");
                // The encoded path is appended directly after "databox", so callers pass it with a
                // leading "/".
                string strDeletePath = URLEncode(param[0].ToString());
                PageCode pageCode = (PageCode) param[1];
                string strRetString = "";
                ErrorCode errCode = ErrorCode.Success;
                string postData = "rev=";
                try
                {
                    string url = HOST + "v2/fileops/delete/databox{0}";
                    url = string.Format(url, strDeletePath);
                    HttpWebRequest httpWebRequest = (HttpWebRequest) HttpWebRequest.Create(url);

                    // Both ServicePointManager settings are static, so they apply to every later
                    // request in the process and not just this one.
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                    httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                    httpWebRequest.KeepAlive = false;
                    httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    if (WEBPROXY != null)
                    {
                        SetProxy(ref httpWebRequest);
                    }
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    httpWebRequest.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                    httpWebRequest.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                    // The length is taken from the string before it is encoded; it equals the byte
                    // count here because "rev=" is four ASCII characters and four bytes.
                    httpWebRequest.ContentLength = postData.Length;
                    byte[] myWriteBuffer = Encoding.UTF8.GetBytes(postData);
                    Stream newStream = httpWebRequest.GetRequestStream();
                    newStream.Write(myWriteBuffer, 0, myWriteBuffer.Length);

                    newStream.Close();
                    // GetResponse throws a WebException for error status codes, so those cases end
                    // up in the catch below instead of reaching the read.
                    WebResponse myWebResponse = httpWebRequest.GetResponse();
                    StreamReader sr = new StreamReader(myWebResponse.GetResponseStream(), Encoding.UTF8);

                    strRetString = sr.ReadToEnd();
                    myWebResponse.Close();
                    sr.Close();
                }
                catch (WebException e)
                {
                    // The WebExceptionStatus value is cast straight into ErrorCode, so listeners
                    // receive the status number.
                    errCode = (ErrorCode)e.Status;
                    // Only ProtocolError carries a server response; for other statuses the text
                    // stays "".
                    if (e.Status == WebExceptionStatus.ProtocolError)
                    {
                        var rsp = e.Response as HttpWebResponse;
                        var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8);
                        strRetString = sr.ReadToEnd();
                        sr.Close();
                    }
                    Logger.Debugs(e.Status.ToString());
                    Logger.Debugs(e);
                }
                catch (Exception e)
                {
                    errCode = ErrorCode.FAIL;
                    strRetString = "";
                    Logger.Debugs("DeleteFodler Ex...");
                    Logger.Debugs(e);
                }

                // On success the event carries no AppData. On failure AppData is a one-element
                // object[] holding the response body, which may be "".
                if (errCode == ErrorCode.Success)
                {
                    FireEvent(BeginGetDeleteFolderCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(errCode,
                                      null, false, pageCode));
                }
                else
                {
                    var exceptionstr = new object[1];
                    exceptionstr[0] = strRetString;
                    FireEvent(BeginGetDeleteFolderCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(errCode,
                                      null, false, pageCode,
                                      null, exceptionstr));
                }
                Logger.Debugs("DeleteFodler End...");
            }
            catch (Exception e)
            {
                Logger.Debugs("DeleteFodler Ex...");
                Logger.Debugs(e);
            }

        }
        
        /// <summary>
        /// Posts the current Needed_block as a single hashes[] value with is_file_commit=false to
        /// the commit endpoint, with no path. The reply is expected to supply upload_id and
        /// needed_block. Returns the raw response text, or "" when every attempt failed. Thread
        /// exceptions end the method at once. Any other exception sleeps 1.5 seconds and calls the
        /// method again with TryTimes reduced by one, so the default of 10 allows up to 11
        /// attempts. The inner call's errorCode reaches the caller through the same ref.
        /// </summary>
        public string GetFileHashCode(UploadFileJson uploadFileJson, ref ErrorCode errorCode, int TryTimes = 10)
        {
            string strRetString = "";
            try
            {
                Logger.DebugsUploadLittle("GetFileHashCode Attachment : 开始 " + uploadFileJson.AttachmentDisplayName+ " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                Logger.DebugsUpload("GetFileHashCode Attachment : 开始 " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                errorCode = ErrorCode.Success;
                // The state starts as SUCESS and is then replaced either by the parse below or by
                // a catch.
                uploadFileJson.CurrentStates = States.SUCESS;

                // string.Format inserts the value as it is, without URL encoding.
                string postData = string.Format("hashes[]={0}&is_file_commit=false", uploadFileJson.Needed_block);

                string url = HOST_CONTENT;
                // An empty HOST_CONTENT throws here, which the general catch then treats as a
                // retryable failure.
                if (url == "")
                    throw new Exception();

                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url + "v2/commit_chunked_upload/commit/databox");

                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.KeepAlive = false;
                httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                if (WEBPROXY != null)
                {
                    SetProxy(ref httpWebRequest);
                }

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                httpWebRequest.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                httpWebRequest.ContentLength = postData.Length;
                byte[] myWriteBuffer = Encoding.UTF8.GetBytes(postData);
                Stream newStream = httpWebRequest.GetRequestStream();
                newStream.Write(myWriteBuffer, 0, myWriteBuffer.Length);

                newStream.Close();
                WebResponse myWebResponse = httpWebRequest.GetResponse();
                StreamReader sr = new StreamReader(myWebResponse.GetResponseStream(), Encoding.UTF8);
                strRetString = sr.ReadToEnd();
                myWebResponse.Close();
                sr.Close();

                Logger.DebugsUploadLittle("GetFileHashCode Attachment : 结束 " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                Logger.DebugsUpload("GetFileHashCode Attachment : 结束 " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));


            }
            catch (ThreadAbortException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("GetFileHashCode ThreadAbortException Ex...");
                Logger.Debugs(e);
            }
            catch (ThreadInterruptedException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("GetFileHashCode ThreadInterruptedException Ex...");
                Logger.Debugs(e);
            }
            catch (ThreadStateException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("GetFileHashCode ThreadStateException Ex...");
                Logger.Debugs(e);
            }
            catch (Exception e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("GetFileHashCode Ex...");
                Logger.Debugs(e);
                if (TryTimes != 0)
                {
                    Thread.Sleep(1500);
                    TryTimes--;
                    Logger.DebugsUploadLittle("GetFileHashCode Attachment : Thread.Sleep(1500); " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                    Logger.DebugsUpload("GetFileHashCode Attachment : Thread.Sleep(1500); " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                    strRetString = GetFileHashCode(uploadFileJson, ref errorCode, TryTimes);
                }
            }
            // Parsing runs after the catches, so when a retry returned text, this outer frame
            // parses the same text again and assigns the same state.
            if (strRetString != "")
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var obj = serializer.Deserialize<Dictionary<string, object>>(strRetString);
                if (obj != null)
                {
                    // When upload_id is non-empty, the first element of the needed_block array
                    // replaces Needed_block and the state becomes NOEXIST; otherwise the state
                    // becomes EXIST.
                    if (obj["upload_id"].ToString() != "" && obj["needed_block"] != (object)"")
                    {
                        uploadFileJson.Upload_id = obj["upload_id"].ToString();
                        uploadFileJson.Needed_block = (obj["needed_block"] as System.Collections.ArrayList)[0].ToString();
                        uploadFileJson.CurrentStates = States.NOEXIST;
                    }
                    else
                    {
                        uploadFileJson.CurrentStates = States.EXIST;
                    }
                }
            }
            return strRetString;
        }

        /// <summary>
        /// Streams fileContent as the raw body to chunked_upload, using the Upload_id and
        /// Needed_block set earlier. It writes SendLength bytes at a time and reports progress
        /// after each piece. UploadFileSize counts bytes already sent before this call, so the
        /// percentages cover the whole AttachmentSize. On a general exception it waits 2 seconds
        /// and resends the whole content, with up to 100 retries by default.
        /// </summary>
        public string UploadFileHashCode(UploadFileJson uploadFileJson, byte[] fileContent, string attachmentDisplayName, object mailitemObj, object attachmentObj, ref ErrorCode errorCode,
            Action<ParamBase> progressAction = null, int TryTimes = 100)
        {
            string strRetString = "";

            long allupload = 0;
            long allFileSize = uploadFileJson.AttachmentSize;
            // Both times are read from uploadFileJson, so elapsed time and the spacing of speed
            // updates carry over across calls for the same attachment.
            DateTime beginTime = uploadFileJson.BeginTime;  // 开始时间
            DateTime beforeTime = uploadFileJson.BeforeTime; // 上个时刻

            try
            {
                Logger.DebugsUploadLittle("UploadFileHashCode Attachment 开始: " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                Logger.DebugsUpload("UploadFileHashCode Attachment : 开始" + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));

                errorCode = ErrorCode.Success;
                string url;
                url = HOST_CONTENT;
                if (url == "")
                    throw new Exception();

                Logger.DebugsUploadLittle("UploadFileHashCode Create URl Attachment 开始: " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                Logger.DebugsUpload("UploadFileHashCode Create URl Attachment : 开始" + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));

                // The offset is always 0: each call sends fileContent from its first byte.
                url = string.Format(url + "v2/chunked_upload?upload_id={0}&hash={1}&offset=0", uploadFileJson.Upload_id, uploadFileJson.Needed_block);

                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // With Expect100Continue off, the body is sent without first waiting for a 100
                // Continue reply.
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.Credentials = CredentialCache.DefaultCredentials;
                webRequest.KeepAlive = false;
                webRequest.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                if (WEBPROXY != null)
                {
                    SetProxy(ref webRequest);
                }

                Logger.DebugsUploadLittle("UploadFileHashCode SetProxy URl Attachment 开始: " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                Logger.DebugsUpload("UploadFileHashCode SetProxy URl Attachment : 开始" + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));

                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                webRequest.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                webRequest.ContentLength = fileContent.Length;
                // With buffering off and ContentLength set, bytes go out as they are written, so
                // the progress follows data actually sent. The bytes written must add up to
                // exactly fileContent.Length.
                webRequest.AllowWriteStreamBuffering = false;
                // 1800000 ms is 30 minutes.
                webRequest.Timeout = 1800000; //30m

                var postData = new MemoryStream(fileContent);
                BinaryReader sourceReader = new BinaryReader(postData);

                int length = SendLength;
                byte[] sourceArray = new byte[length];
                int cnt = sourceReader.Read(sourceArray, 0, length);
                // If the content is shorter than SendLength, the buffer is shrunk. With SendLength
                // 65536 and 10000 bytes, cnt and length both become 10000, the next read returns 0
                // and the loop ends. Empty content gives cnt 0, so nothing is written.
                if (cnt < length)
                {
                    byte[] newsourceArray = new byte[cnt];
                    Array.Copy(sourceArray, 0, newsourceArray, 0, cnt);
                    sourceArray = newsourceArray;
                    length = cnt;
                }

                Logger.DebugsUploadLittle("UploadFileHashCode webRequest.GetRequestStream(); Attachment 开始: " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                Logger.DebugsUpload("UploadFileHashCode webRequest.GetRequestStream(); Attachment : 开始" + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));

                Stream newStream = webRequest.GetRequestStream();
                Logger.DebugsUploadLittle("UploadFileHashCode Attachment 开始上传数据: " + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                Logger.DebugsUpload("UploadFileHashCode Attachment : 开始上传数据" + uploadFileJson.AttachmentDisplayName + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                // The loop ends when Read returns 0. After a short final piece, length shrinks to
                // that piece's size, and the next read hits the end of the stream.
                while (cnt > 0)
                {
                    newStream.Write(sourceArray, 0, cnt);
                    allupload = allupload + cnt;
                    // Counts earlier bytes plus bytes sent in this call: with AttachmentSize 1000,
                    // UploadFileSize 400 and allupload 100, the value is (100+400)/1000*100 = 50.
                    int pcts = (int)(((double)allupload + uploadFileJson.UploadFileSize) / allFileSize * 100);
                    DateTime currentTime = DateTime.Now;
                    var span = currentTime - beginTime;
                    var ts = span.TotalSeconds;
                    var outTime = ts.ToString("F0"); // 已用时间

                    // Remaining time is elapsed time times bytes left over bytes done. After 10
                    // seconds with 500 of 1000 bytes done, that is 10*500/500 = 10 seconds.
                    double resttime = ts * (allFileSize - (allupload + uploadFileJson.UploadFileSize)) / (allupload + uploadFileJson.UploadFileSize);
                    string resttime_ = resttime.ToString("F0"); //剩余时间
                    //计算进度和时间
                    ProgressParam progressParam = new ProgressParam()
                    {
                        AttachmentDisplayName = attachmentDisplayName,
                        MailitemObj = mailitemObj,
                        AttachmentObj = attachmentObj,
                        Value = pcts,
                        OutTime = outTime,
                        RestTime = resttime_,
                        NowUploadLength = cnt,
                        PastUploadLength = allupload + uploadFileJson.UploadFileSize,
                    };
                    //触发时间显示进度条和速度
                    if (progressAction != null)
                    {
                        var spantime = currentTime - beforeTime;
                        //大于0.4s
                        if (spantime.TotalSeconds >= ProgressValueTime)
                        {
                            // BeforeTime moves forward only when the interval has passed, so
                            // IsDisplaySpeed is set at most once per ProgressValueTime.
                            uploadFileJson.BeforeTime = currentTime;
                            progressParam.IsDisplaySpeed = true;

                        }
                        // progressAction is called for every piece; IsDisplaySpeed only marks
                        // which of those calls should also show speed.
                        progressAction(progressParam);
                    }
                    cnt = sourceReader.Read(sourceArray, 0, length);
                    if (cnt < length)
                    {
                        byte[] newsourceArray = new byte[cnt];
                        Array.Copy(sourceArray, 0, newsourceArray, 0, cnt);
                        sourceArray = newsourceArray;
                        length = cnt;
                    }
                    // The local copy is reloaded so the next interval is measured from the last
                    // flagged time.
                    beforeTime = uploadFileJson.BeforeTime;
                }

                newStream.Close();

                WebResponse webResponse = webRequest.GetResponse();
                Stream stream = webResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(stream);
                // Only the first line of the response body is read and parsed.
                strRetString = streamReader.ReadLine();
                // 只有 status 为 success 才算上传成功
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                if (strRetString != "")
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var obj = serializer.Deserialize<Dictionary<string, object>>(strRetString);
                    // Any body whose status is not "success" leaves FAIL and FALL set, and that
                    // case is not retried.
                    if (obj != null && obj["status"].ToString() == "success")
                    {
                        errorCode = ErrorCode.Success;
                        uploadFileJson.CurrentStates = States.SUCESS;
                    }
                }
                webResponse.Close();
                stream.Close();
                streamReader.Close();
            }
            catch (ThreadAbortException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("UploadFileHashCode ThreadAbortException Ex...");
                Logger.Debugs(e);
            }
            catch (ThreadInterruptedException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("UploadFileHashCode ThreadInterruptedException Ex...");
                Logger.Debugs(e);
            }
            catch (ThreadStateException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("UploadFileHashCode ThreadStateException Ex...");
                Logger.Debugs(e);
            }
            catch (Exception e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("UploadFileHashCode Ex...");
                Logger.Debugs(e);
                if (TryTimes != 0)
                {
                    Thread.Sleep(2000);
                    TryTimes--;
                    // The retry reports a progress value computed from UploadFileSize minus the
                    // bytes this attempt had sent, and passes their negative as NowUploadLength.
                    int pctsFall = (int)(((double)(uploadFileJson.UploadFileSize - allupload) / allFileSize) * 100);
                    var spanFall = (DateTime.Now - beginTime).TotalSeconds;
                    var outTimeFall = spanFall.ToString("F0"); // 已用时间
                    double resttimeFall = spanFall * (allFileSize - (uploadFileJson.UploadFileSize - allupload)) / (uploadFileJson.UploadFileSize - allupload);
                    string resttime_Fall = resttimeFall.ToString("F0"); //剩余时间
                    //计算进度和时间
                    ProgressParam progressParam = new ProgressParam()
                    {
                        AttachmentDisplayName = attachmentDisplayName,
                        MailitemObj = mailitemObj,
                        AttachmentObj = attachmentObj,
                        Value = pctsFall,
                        OutTime = outTimeFall,
                        RestTime = resttime_Fall,
                        NowUploadLength = -allupload,
                        PastUploadLength = uploadFileJson.UploadFileSize - allupload,
                    };
                    //触发时间显示进度条和速度
                    if (progressAction != null && spanFall >= ProgressValueTime)
                    {
                        // BeginTime is reset only when this report is actually sent, so the
                        // retried attempt measures elapsed and remaining time from now.
                        uploadFileJson.BeginTime = DateTime.Now;//开始时间置为当前时间
                        progressParam.IsDisplaySpeed = false;
                        progressAction(progressParam);
                    }
                    // The retry sends fileContent again from its first byte with the same
                    // Upload_id, and its errorCode and result replace this frame's.
                    strRetString = UploadFileHashCode(uploadFileJson, fileContent, attachmentDisplayName, mailitemObj, attachmentObj, ref errorCode, progressAction, TryTimes);
                }
            }
            return strRetString;

        }

        /// <summary>
        /// Commits the upload by posting overwrite=true, is_file_commit=true, the total byte count
        /// and every hash in Needed_block_list. The target URL ends in the encoded save path and
        /// display name, and the call counts as successful when metadata.result is "success". A
        /// WebException or any other general exception is retried after 1.5 seconds, up to TryTimes
        /// times, with 100 by default.
        /// </summary>
        public string CommitFileHashCode(UploadFileJson uploadFileJson, ref ErrorCode errorCode, int TryTimes = 100)
        {
            string strRetString = "";

            try
            {
                errorCode = ErrorCode.Success;
                string url;
                url = HOST_CONTENT;
                if (url == "")
                    throw new Exception();


                // With AttachmentSize 2048 and hashes a and b, the body ends
                // "bytes=2048&hashes[]=a&hashes[]=b", and the hashes keep the order of the list.
                string postData = string.Format("overwrite=true&parent_rev=&is_file_commit=true&bytes={0}", uploadFileJson.AttachmentSize);
                foreach (string needed in uploadFileJson.Needed_block_list)
                {
                    postData += string.Format("&hashes[]={0}", needed);
                    Logger.Debugs("block:" + needed.ToString() + "\r\n");
                }

                string savePath = URLEncode(uploadFileJson.SaveToSkyPath);
                string displayName = URLEncode(uploadFileJson.AttachmentDisplayName);

                // The save path and the name are each encoded first and then joined with "/".
                url = url + "v2/commit_chunked_upload/commit/databox" + savePath + "/" + displayName;
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.KeepAlive = false;
                httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                if (WEBPROXY != null)
                {
                    SetProxy(ref httpWebRequest);
                }

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                httpWebRequest.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                httpWebRequest.ContentLength = postData.Length;
                byte[] myWriteBuffer = Encoding.UTF8.GetBytes(postData);
                Stream newStream = httpWebRequest.GetRequestStream();
                newStream.Write(myWriteBuffer, 0, myWriteBuffer.Length);

                newStream.Close();
                WebResponse myWebResponse = httpWebRequest.GetResponse();
                StreamReader sr = new StreamReader(myWebResponse.GetResponseStream(), Encoding.UTF8);
                strRetString = sr.ReadToEnd();
                if (strRetString != "")
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // The body is deserialized into metadataResponseJson, and the result is read
                    // from its metadata field.
                    var obj = serializer.Deserialize<metadataResponseJson>(strRetString);
                    if (obj.metadata.result == "success" )
                    {
                        errorCode = ErrorCode.Success;
                        uploadFileJson.CurrentStates = States.SUCESS;
                    }
                }

                myWebResponse.Close();
                sr.Close();
            }
            catch (ThreadAbortException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("CommitFileHashCode ThreadAbortException Ex...");
                Logger.Debugs(e);
            }
            catch (ThreadInterruptedException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("CommitFileHashCode ThreadInterruptedException Ex...");
                Logger.Debugs(e);
            }
            catch (ThreadStateException e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("CommitFileHashCode ThreadStateException Ex...");
                Logger.Debugs(e);
            }
            catch (WebException e)
            {
                // As in DeleteFolder, the status number becomes the ErrorCode, and on a protocol
                // error the server's body is kept as the return value.
                errorCode = (ErrorCode)e.Status;
                uploadFileJson.CurrentStates = States.FALL;
                if (e.Status == WebExceptionStatus.ProtocolError)
                {

                    var rsp = e.Response as HttpWebResponse;
                    var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8);
                    strRetString = sr.ReadToEnd();
                    sr.Close();
                }
                else {
                    strRetString = "";
                }
                Logger.Debugs("CommitFileHashCode WebException Ex...");
                Logger.Debugs(e.Status.ToString());
                Logger.Debugs(e);
                if (TryTimes != 0)
                {
                    Thread.Sleep(1500);
                    TryTimes--;
                    // Through the ref parameter, the retried call's errorCode replaces the one
                    // just set.
                    strRetString = CommitFileHashCode(uploadFileJson, ref errorCode, TryTimes);
                }
            }
            catch (Exception e)
            {
                errorCode = ErrorCode.FAIL;
                uploadFileJson.CurrentStates = States.FALL;
                strRetString = "";
                Logger.Debugs("CommitFileHashCode Ex...");
                Logger.Debugs(e);
                if (TryTimes != 0)
                {
                    Thread.Sleep(1500);
                    TryTimes--;
                    strRetString = CommitFileHashCode(uploadFileJson, ref errorCode, TryTimes);
                }
            }
            return strRetString;
        }

        #region 发送特定

        /// <summary>
        /// 发送用户动作行为统计
        /// </summary>
        public void SendNoteUserAction(NoteUserBase noteuserbase)
        {
            Logger.Debugs("SendNoteUserAction Begin : 发送用户动作行为");
            try
            {
                string strURL = "http://stats.example/st.gif?ca={0}&ac={1}&co={2}&uid={3}&aid={4}";

                string strRetString = "";

                // The fields are inserted as they are, without URL encoding.
                strURL = string.Format(strURL, noteuserbase.Category, noteuserbase.ActionName, noteuserbase.Content, noteuserbase.Uid, noteuserbase.Aid);

                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);

                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.KeepAlive = false;
                httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                if (WEBPROXY != null)
                {
                    SetProxy(ref httpWebRequest);
                }

                // Unlike the other requests here, this one sends no cookie and no body.
                httpWebRequest.Method = "GET";
                httpWebRequest.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;

                WebResponse myWebResponse = httpWebRequest.GetResponse();
                StreamReader sr = new StreamReader(myWebResponse.GetResponseStream(), Encoding.UTF8);
                strRetString = sr.ReadToEnd();
                myWebResponse.Close();
                sr.Close();
            }
            catch (WebException e)
            {
                Logger.Debugs(e.Status.ToString());
                Logger.Debugs(e);
            }

            Logger.Debugs("SendNoteUserAction End : 发送用户动作行为");
        }

        #endregion
    }
}
