/*
 * Uploads one attachment to cloud storage and optionally publishes it as a share link. UploadOne
 * drives the whole sequence: the caller's saveAction writes the attachment to the local cache,
 * then PutFile uploads it, then CreateShareLink, GetLink and GetPreviewDoc build the links. The
 * outcome goes to the caller's success or failure callback and then to a completion event. PutFile
 * splits the cached file into BlockLength chunks, hashes each with SHA-256, and asks the server
 * whether it already holds the block. It sends only missing blocks and then commits the ordered
 * hash list. Every HTTP call reuses the shared static host, proxy and cookie state and the
 * process-wide TLS settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.JsonModel;
using ServerHelper.Structs;
using CommonHelper;
using CommonHelper.Def;
using ProgressParam = ServerHelper.Structs.ProgressParam;
using System.Management;

namespace ServerHelper
{
    public partial class LDServerApi : EventRaiserBase, ILDServerApi
    {
        /// <summary>
        /// 内部上传文件，如果安全模型是允许的，才上传成功
        /// </summary>
        /// <remarks>
        /// args:
        /// [0]     string      attachmentCacheSafePath     安全模型里附件缓存路径
        /// [1]     string      attachmentDisplayName       附件显示名
        /// [2]     object      attachmentObj               附件对象
        /// [3]     long        attachmentSize              附件大小
        /// [4]     Delegate    saveAction
        /// [5]     Action      failAction          
        /// [6]     Action      sucessAction      
        /// [7]     Action      progressAction      
        /// [8]     object      mailitemObj                 邮件对象  
        /// [9]     string      saveToSkyPath               保存到网盘的目录
        /// [10]    PageCode    pageCode                    当前页面  
        /// [11]    DateTime    validDateTime               有效期  
        /// [12]    bool        isCreateLink
        /// </remarks>
        public void UploadOne(params object[] param)
        {
            // Starts as Success and is only lowered, through the ref parameters of PutFile and
            // CreateShareLink or by the failure branches below.
            ErrorCode errorCode = ErrorCode.Success;
            string attachmentCacheSafePath = param[0] as string;
            string attachmentDisplayName = param[1] as string;
            object attachmentObj = param[2];
            // Unboxing demands exactly a long, so a boxed int here throws InvalidCastException.
            // The same holds for the PageCode and DateTime slots, and a null param[9] throws on
            // ToString. All of this happens before any callback or event.
            long attachmentSize = (long)param[3];
            // saveAction, failAction and sucessAction are invoked without null checks, so callers
            // must supply them; progressAction may be null because PutFile checks it before use.
            Func<ParamBase, bool> saveAction = param[4] as Func<ParamBase, bool>;
            Action<ParamBase> failAction = param[5] as Action<ParamBase>;
            Action<ParamBase> sucessAction = param[6] as Action<ParamBase>;
            Action<ParamBase> progressAction = param[7] as Action<ParamBase>;
            object mailitemObj = param[8];
            string saveToSkyPath = param[9].ToString();
            PageCode pageCode = (PageCode)param[10];
            DateTime validDateTime = (DateTime)param[11];
            string result = "";
            bool isCreateLink = Convert.ToBoolean(param[12]);

            Logger.Debugs("UploadOne Begin : 发送附件的上传 ");
            Logger.Debugs("UpLoad Begin : 发送附件的上传 ");

            Directory.CreateDirectory(CachePath);
            // Path.Combine returns attachmentCacheSafePath unchanged if it is already absolute, so
            // the cache folder is only prepended to relative paths.
            string attachmentCachePath = System.IO.Path.Combine(CachePath, attachmentCacheSafePath);
            SaveParam saveParam = new SaveParam() { MailitemObj = mailitemObj, AttachmentObj = attachmentObj, AttachmentCachePath = attachmentCachePath };

            //附件的上传
            Logger.DebugsUploadLittle("MailItem : " + mailitemObj.GetHashCode() + "Attachment : " + attachmentObj.GetHashCode() + "附件开始 块 : " + attachmentCacheSafePath + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
            // The delegate receives the target cache path inside SaveParam and writes the
            // attachment there. Its bool result alone decides whether the upload is attempted.
            bool saveFile = saveAction(saveParam);
            Logger.DebugsUploadLittle("MailItem : " + mailitemObj.GetHashCode() + "Attachment : " + attachmentObj.GetHashCode() + "附件开始 块 : " + attachmentCacheSafePath + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));

            if (saveFile)
            {
                Logger.Debugs("UpLoad Run : 附件保存复制到本地 成功 ");
                Logger.Debugs("UpLoad Run : 附件上传到联想网盘开始 ");

                // PutFile returns the literal "sucess" only when every block is on the server and
                // the commit succeeded; anything else, including "", counts as failure here.
                result = PutFile(attachmentCachePath, saveToSkyPath: saveToSkyPath, attachmentDisplayName: attachmentDisplayName, mailitemObj: mailitemObj, attachmentObj: attachmentObj, errorCode: ref errorCode, progressAction: progressAction);

                if (result != "sucess")
                {
                    Logger.Debugs("UpLoad Run : 附件上传到联想网盘失败, Enter FailAction ");
                    // Each failure branch keeps ProtocolError so listeners can tell an HTTP error
                    // from other problems; any other status, e.g. a timeout, is collapsed to FAIL.
                    if (errorCode != ErrorCode.ProtocolError)
                    {
                        errorCode = ErrorCode.FAIL;
                    }

                    FailParam failParam = new FailParam() { MailitemObj = mailitemObj, AttachmentObj = attachmentObj, AttachmentDisplayName = attachmentDisplayName };
                    failAction(failParam);
                }
                else
                {
                    if (isCreateLink)
                    {
                        Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，开始获取外链 ");
                        // Trace for saveToSkyPath "/docs" and name "a b.txt": UrlEncode gives
                        // "%2fdocs%2fa+b.txt", and the replacements turn it back into "/docs/a
                        // b.txt". A literal '+' in a name stays encoded as "%2b".
                        string targetFilename = this.URLEncode(saveToSkyPath + "/" + attachmentDisplayName);

                        // Returns the share link's JSON text, reused or newly created, or "" on
                        // failure with errorCode set.
                        string mUrl = CreateShareLink(strFileName: targetFilename, errorcode: ref errorCode, validDateTime: validDateTime);

                        if (mUrl == "")
                        {
                            if (errorCode != ErrorCode.ProtocolError)
                            {
                                errorCode = ErrorCode.FAIL;
                            }

                            Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，获取外链失败，Enter FailAction ");
                            FailParam failParam = new FailParam() { MailitemObj = mailitemObj, AttachmentObj = attachmentObj, AttachmentDisplayName = attachmentDisplayName };
                            failAction(failParam);
                        }
                        else
                        {
                            JavaScriptSerializer js = new JavaScriptSerializer();
                            ShareLinkJson shareLinkJson = js.Deserialize<ShareLinkJson>(mUrl);
                            // Only an empty string is treated as failure of this lookup.
                            string downLoadLinks = GetLink(shareLinkJson.Code, attachmentDisplayName, shareLinkJson.Password.ToString(), false, false);
                            if (downLoadLinks == "")
                            {
                                if (errorCode != ErrorCode.ProtocolError)
                                {
                                    errorCode = ErrorCode.FAIL;
                                }

                                Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，获取直链失败，Enter FailAction");
                                FailParam failParam = new FailParam() { MailitemObj = mailitemObj, AttachmentObj = attachmentObj, AttachmentDisplayName = attachmentDisplayName };
                                failAction(failParam);
                            }
                            else
                            {
                                Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，获取外链成功，Enter SucessAction ");

                                string type = "";
                                string previewlink = "";
                                // The type comes from the extension. Documents get a WOPI preview
                                // URL, pictures a thumbnail page URL, and any other file an empty
                                // preview link. The second check overwrites type with its own
                                // result.
                                if (this.IsDocument(attachmentDisplayName, out type))
                                {
                                    previewlink = this.GetPreviewDoc(shareLinkJson.Code, type);
                                }
                                else if (this.IsPicture(attachmentDisplayName, out type))
                                {
                                    previewlink = this.GetPreviewDoc(shareLinkJson.Code, type,false);
                                }

                                SucessParam sucessParam = new SucessParam()
                                {
                                    MailitemObj = mailitemObj,
                                    AttachmentObj = attachmentObj,
                                    AttachmentDisplayName = attachmentDisplayName,
                                    OutLink = mUrl,
                                    DownLoadLink = downLoadLinks,
                                    AttachmentCacheSafePath = attachmentCacheSafePath,
                                    AttachmentSize = attachmentSize,
                                    PreviewLink = previewlink
                                };

                               
                                sucessAction(sucessParam);
                            }
                        }


                    }
                    else
                    {
                        // Without link creation the upload alone counts as success, and all link
                        // fields are empty.
                        SucessParam sucessParam = new SucessParam()
                        {
                            MailitemObj = mailitemObj,
                            AttachmentObj = attachmentObj,
                            AttachmentDisplayName = attachmentDisplayName,
                            OutLink = "",
                            DownLoadLink = "",
                            AttachmentCacheSafePath = attachmentCacheSafePath,
                            AttachmentSize = attachmentSize,
                            PreviewLink = ""
                        };
                        sucessAction(sucessParam);
                    }

                }

            }
            else
            {
                Logger.Debugs("UpLoad Run : 附件保存复制到本地  失败");

                if (errorCode != ErrorCode.ProtocolError)
                {
                    errorCode = ErrorCode.FAIL;
                }

                FailParam failParam = new FailParam() { MailitemObj = mailitemObj, AttachmentObj = attachmentObj, AttachmentDisplayName = attachmentDisplayName };
                failAction(failParam);
            }

            // outArgs[1] is PutFile's result, so when the upload succeeded but link creation
            // failed it still reads "sucess" while errorCode is FAIL; listeners must check the
            // error code.
            object[] outArgs = new object[2] { mailitemObj, result };

            if (errorCode == ErrorCode.Success)
            {
                Logger.Debugs("UpLoad Run : 附件上传到联想网盘全部成功，获取外链全部成功，发送成功UpLoad Complete Event ");
                // Exactly one completion event is raised per call, carrying outArgs and the
                // original param array so the handler can match it to its request.
                FireEvent(BeginGetOneUploadCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(errorCode, null, false, pageCode, outArgs, param));
            }
            else
            {
                Logger.Debugs("UpLoad Run : 附件上传到联想网盘全部成功，获取外链全部成功，发送成功UpLoad Complete Event ");
                FireEvent(BeginGetOneUploadCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(errorCode, null, false, pageCode, outArgs, param));
            }

            Logger.Debugs("UpLoad End : 发送附件受限制的上传 ");

        }
        #region 提供侧边栏使用
        private bool IsDocument(string attachmentDisplayName, out string type)
        {
            // Trace: "Report.Final.DOCX" splits into three parts and the last, lowercased, is
            // "docx", which matches. A name without a dot yields the whole name as type, e.g.
            // "readme", which does not match.
            string[] array = attachmentDisplayName.Split(new char[] { '.' });
            type = "";
            if (array.Count() != 0)
            {
                type = array[array.Count() - 1].ToLower();
            }

            if (type == "doc" || type == "xls" || type == "ppt" || type == "pdf" || type == "xlsx" || type == "docx" || type == "pptx")
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        private bool IsPicture(string attachmentDisplayName, out string type)
        {
            // Same extension extraction as IsDocument, e.g. "photo.JPEG" gives "jpeg" and returns
            // true.
            string[] array = attachmentDisplayName.Split(new char[] { '.' });
            type = "";
            if (array.Count() != 0)
            {
                type = array[array.Count() - 1].ToLower();
            }

            if (type == "jpg" || type == "png" || type == "gif" || type == "jpeg" )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only builds a URL string and sends no request; isdoc chooses between the document viewer
        /// on HOST_CONTENT and the thumbnail page on HOST.
        /// </summary>
        private string GetPreviewDoc(string deliveryCode, string type,bool isdoc = true)
        {
            Logger.Debugs("CreateShareLink Begin : 获取联想网盘上传附件的分享链接");
            string result = "";

            try
            {
                
                if (isdoc)
                {
                    result = HOST_CONTENT + "v2/wopi/delivery/{0}/?mimetype=.{1}&delivery_token=";
                    // With code "abc" and type "docx" this gives HOST_CONTENT +
                    // "v2/wopi/delivery/abc/?mimetype=.docx&delivery_token=", with the token left
                    // empty.
                    result = string.Format(result, deliveryCode, type);
                }
                else
                {
                    // Picture previews point at the thumbnail page on the main host and carry
                    // fromoutlook=true.
                    result = HOST + "thumbs.html?delivery_code=" + deliveryCode + "&fromoutlook=true";
                }
                
                

                

            }
            catch (WebException ex)
            {
                WebExceptionStatus status = ex.Status;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;
                    StreamReader sMyStrem = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8);
                    result = sMyStrem.ReadToEnd();
                    Logger.Debugs(result);
                }

                result = "";
                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }

            Logger.Debugs("CreateShareLink End : 获取联想网盘上传附件的分享链接");
            return result;
        }


        #endregion
        #region 分块上传
        /// <summary>
        /// Hashes the whole array it is given, which is why PutFile trims the last block's buffer
        /// to the bytes actually read.
        /// </summary>
        private string toSha256(byte[] data)
        {
            string retval = "";
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hashValue = sha256.ComputeHash(data);
            for (int i = 0; i < hashValue.Count(); i++)
            {
                // Two lowercase hex digits per byte, so the result is always 64 characters.
                retval += string.Format("{0:x2}", hashValue[i]);
            }
            return retval;
        }

        private string URLEncode(string param)
        {
            string result = "";
            // HttpUtility.UrlEncode writes lowercase escapes, so "%2f" is the exact form to turn
            // back into '/', and '+' is turned back into a space; see the trace in UploadOne.
            result = HttpUtility.UrlEncode(param, Encoding.UTF8);
            result = result.Replace("%2f", "/").Replace("+", " ");

            return result;
        }

        private string PutFile(string attachmentCachePath, string saveToSkyPath, string attachmentDisplayName, object mailitemObj, object attachmentObj, ref ErrorCode errorCode, Action<ParamBase> progressAction = null)
        {
            Logger.Debugs("PutFile Begin : 联想网盘上传附件");
            string mUrl = "";
            Logger.Debugs("PutFile Run : attachmentDisplayName = " + attachmentDisplayName);

            // The file saveAction was meant to write is absent, so the upload fails at once with
            // FAIL and "".
            if (!File.Exists(attachmentCachePath))
            {
                errorCode = ErrorCode.FAIL;
                Logger.Debugs("PutFile Run : attachmentCachePath is null");
                return "";
            }

            Logger.DebugsUploadLittle("MailItem : " + mailitemObj.GetHashCode() + "Attachment : " + attachmentObj.GetHashCode() + "附件上传      开始 : " + attachmentCachePath + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
            // The content host is fetched fresh on every upload, and an empty answer aborts before
            // the file is opened.
            string content_host_address = this.GetHostContentAddress();
            if (content_host_address == "")
            {
                errorCode = ErrorCode.FAIL;
                Logger.Debugs(" GetHostContentAddress: hostcontent is null");
                return "";
            }

            // HOST_CONTENT is static, so this new value applies to every instance and to later
            // GetPreviewDoc calls.
            HOST_CONTENT = content_host_address;
            Logger.Debugs(" GetHostContentAddress: hostcontent is " + content_host_address);

            var fileinfo = new FileInfo(attachmentCachePath);
            // The stream and reader are closed explicitly after the loop and again in the catch.
            FileStream streamFile = System.IO.File.OpenRead(attachmentCachePath);
            BinaryReader reader = new BinaryReader(streamFile);

            try
            {
                int bufferlen = BlockLength; //设置4M一块 

                byte[] buffer = new byte[bufferlen];

                // Tracks bytes sent, timestamps for progress reports, the current block hash,
                // every hash so far and the state set by the server calls.
                UploadFileJson uploadSingleFile = new UploadFileJson()
                {
                    AttachmentDisplayName = attachmentDisplayName,
                    AttachmentSize = fileinfo.Length,
                    UploadFileSize = 0,
                    BeginTime = DateTime.Now,
                    BeforeTime = DateTime.Now,
                    SaveToSkyPath = saveToSkyPath
                };

                int length = reader.Read(buffer, 0, bufferlen);
                // A short read is trimmed to exactly the bytes read so the hash covers only real
                // data, and bufferlen shrinks so later reads ask for no more. Example with a 4 MiB
                // BlockLength and a 10 MiB file: reads return 4, 4 and 2 MiB, the next read
                // returns 0 and the loop ends. An empty file never enters the loop, so the result
                // rests on CurrentStates' starting value.
                if (length < bufferlen)
                {
                    byte[] retval = new byte[length];
                    Array.Copy(buffer, 0, retval, 0, length);
                    buffer = retval;
                    bufferlen = length;
                }

                while (length > 0)
                {

                    string hashcode = toSha256(buffer);//对当前块做hash
                    uploadSingleFile.Needed_block = hashcode;

                    // BeginTime is set once for the whole upload, so elapsed and remaining times
                    // below cover all blocks so far.
                    DateTime BeginTime = uploadSingleFile.BeginTime;

                    // Sets CurrentStates: FALL when the query failed, NOEXIST when the server
                    // lacks this block, and any other state when the block is already stored.
                    mUrl = this.GetFileHashCode(uploadSingleFile, ref errorCode, 10);
                    // Every hash is appended in file order, whatever the outcome, so the list
                    // committed at the end mirrors the block order of the file.
                    uploadSingleFile.Needed_block_list.Add(uploadSingleFile.Needed_block);
                    if (uploadSingleFile.CurrentStates == States.FALL)
                    {
                        Logger.Debugs("查询HashCode失败");
                        break;
                    }
                    else if (uploadSingleFile.CurrentStates == States.NOEXIST)
                    {
                        Logger.Debugs("查询HashCode成功，HashCode不存在，开始上传HashCode");

                        // Sends this block's bytes; afterwards CurrentStates tells whether it was
                        // accepted.
                        UploadFileHashCode(uploadSingleFile, buffer, attachmentDisplayName, mailitemObj, attachmentObj, ref errorCode, progressAction, 100);

                        if (uploadSingleFile.CurrentStates == States.FALL)
                        {
                            Logger.Debugs("上传HashCode失败");
                            break;
                        }
                        else
                        {
                            Logger.Debugs("上传HashCode成功，开始准备上传下一块");

                            // Bytes are counted and the next block read only after the server
                            // accepted this one; a failure breaks out without advancing.
                            uploadSingleFile.UploadFileSize += length;
                            length = reader.Read(buffer, 0, bufferlen);
                            if (length < bufferlen)
                            {
                                byte[] retval = new byte[length];
                                Array.Copy(buffer, 0, retval, 0, length);
                                buffer = retval;
                                bufferlen = length;
                            }

                        }

                    }
                    else
                    {
                        Logger.Debugs("查询HashCode成功，HashCode存在，不上传HashCode，准备上传下一块");
                        // The server already has this block, so nothing is sent and the bytes
                        // count as uploaded at once.
                        uploadSingleFile.CurrentStates = States.SUCESS;
                        uploadSingleFile.UploadFileSize += length;


                        // Percentage of bytes done, e.g. 8 MiB of 10 MiB gives 80. AttachmentSize
                        // is non-zero here, since a block was read.
                        int value = (int)(((double)uploadSingleFile.UploadFileSize / uploadSingleFile.AttachmentSize) * 100);
                        var dateTimeNow = DateTime.Now;
                        TimeSpan ts = dateTimeNow - BeginTime;

                        double durationSeconds = ts.TotalSeconds;


                        string timestring = durationSeconds.ToString("F0");

                        // Remaining time assumes a constant rate: 4 s elapsed for 8 of 10 MiB
                        // gives 4 * 2 / 8 = 1 second.
                        double restTime = (durationSeconds * (uploadSingleFile.AttachmentSize - uploadSingleFile.UploadFileSize) / uploadSingleFile.UploadFileSize);
                        string resttime = restTime.ToString("F0");

                        ProgressParam progressParam = new ProgressParam()
                        {
                            AttachmentDisplayName = attachmentDisplayName,
                            MailitemObj = mailitemObj,
                            AttachmentObj = attachmentObj,
                            Value = value,
                            OutTime = timestring,
                            RestTime = resttime,
                            NowUploadLength = length,
                            PastUploadLength = uploadSingleFile.UploadFileSize
                        };

                        if (progressAction != null)
                        {
                            var tempTS = dateTimeNow - uploadSingleFile.BeforeTime;
                            // Progress is reported for every skipped block, but IsDisplaySpeed is
                            // raised and BeforeTime reset only once ProgressValueTime seconds have
                            // passed since the last time.
                            if (tempTS.TotalSeconds >= ProgressValueTime)
                            {
                                uploadSingleFile.BeforeTime = dateTimeNow;
                                progressParam.IsDisplaySpeed = true;
                            }
                            progressAction(progressParam);
                        }

                        // length is replaced only after progressParam has captured this block's
                        // size as NowUploadLength.
                        length = reader.Read(buffer, 0, bufferlen);

                        if (length < bufferlen)
                        {
                            byte[] retval = new byte[length];
                            Array.Copy(buffer, 0, retval, 0, length);
                            buffer = retval;
                            bufferlen = length;
                        }

                    }
                }

                streamFile.Close();
                reader.Close();

                Logger.DebugsUploadLittle("MailItem : " + mailitemObj.GetHashCode() + "Attachment : " + attachmentObj.GetHashCode() + "附件上传      结束 : " + attachmentCachePath + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
                // Commits the ordered hash list only if the last block ended in SUCESS; after a
                // break the state is FALL and mUrl keeps the last server reply, which UploadOne
                // treats as failure.
                if (uploadSingleFile.CurrentStates == States.SUCESS)
                {
                    Logger.Debugs("上传全部成功开始提交所有的HashCode");
                    mUrl = this.CommitFileHashCode(uploadSingleFile, ref errorCode, 100);
                }


                // Checked again because CommitFileHashCode updates CurrentStates; only a
                // successful commit turns the result into "sucess".
                if (uploadSingleFile.CurrentStates == States.SUCESS)
                {
                    Logger.Debugs("提交所有的HashCode成功");
                    mUrl = "sucess";
                }

            }

            catch (Exception ex)
            {
                // Any exception while reading, hashing or sending closes the file and reports FAIL
                // with an empty result.
                streamFile.Close();
                reader.Close();
                errorCode = ErrorCode.FAIL;
                mUrl = "";
                Logger.Debugs(errorCode.ToString());
                Logger.Debugs(ex);
            }

            Logger.Debugs("PutFile End : 联想网盘上传附件");
            return mUrl;
        }

        private string CreateShareLink(string strFileName, ref ErrorCode errorcode, DateTime validDateTime)
        {
            Logger.Debugs("CreateShareLink Begin : 获取联想网盘上传附件的分享链接");
            string result = "";
            try
            {
                // The answer is the existing link's JSON, "noexist" after an HTTP error, or ""
                // after another failure; both of the last two fall through to create a new link.
                string validateResult = this.ValidateShareLinkExist(strFileName);
                if (validateResult != "" && validateResult != "noexist")
                {
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    ShareLinkJson shareLinkJson = js.Deserialize<ShareLinkJson>(validateResult);
                    // An expiration of "-1" marks a link without expiry, and such a link is reused
                    // as is.
                    if (shareLinkJson.Expiration != "-1")
                    {
                        DateTime expireDateTime = Convert.ToDateTime(shareLinkJson.Expiration);
                        // Reuse requires exact DateTime equality with the requested expiry; any
                        // other expiry falls through and a new link is created.
                        if (expireDateTime == validDateTime)
                        {
                            return validateResult;
                        }
                    }
                    else
                    {
                        return validateResult;
                    }
                }

                // Asks for an "rp" mode link with an empty password and description.
                string strParam = "mode=rp&password=&description=";

                // DateTime.MaxValue means no expiry, so the expiration field is omitted; otherwise
                // only the date part is sent.
                if (validDateTime != DateTime.MaxValue)
                {
                    string dateTimeString = validDateTime.ToString("yyyy-MM-dd");
                    strParam += string.Format("&expiration={0}", dateTimeString);
                }

                // strFileName is the encoded storage path starting with '/', appended straight
                // after "databox".
                string strURL = HOST + "v2/delivery/create/databox" + strFileName;

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strURL);
                ServicePointManager.ServerCertificateValidationCallback = this.CheckValidationResult;
                req.Credentials = CredentialCache.DefaultCredentials;
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version11;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                if (WEBPROXY != null)
                {
                    this.SetProxy(ref req);
                }

                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                req.Headers.Set(System.Net.HttpRequestHeader.Cookie, m_strCookie);
                req.ContentLength = strParam.Length;
                byte[] bData = System.Text.Encoding.UTF8.GetBytes(strParam);
                Stream writer = req.GetRequestStream();
                writer.Write(bData, 0, bData.Length);

                writer.Close();

                WebResponse myResponse = req.GetResponse();

                StreamReader sr = new StreamReader(myResponse.GetResponseStream(), System.Text.Encoding.UTF8);

                result = sr.ReadToEnd();

                myResponse.Close();
                sr.Close();
            }
            catch (WebException ex)
            {
                // Only WebException is caught here; a failed deserialize or date conversion above
                // propagates to UploadOne.
                errorcode = (ErrorCode)ex.Status;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;
                    StreamReader sMyStrem = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8);
                    result = sMyStrem.ReadToEnd();
                    sMyStrem.Close();
                    Logger.Debugs(result);
                }

                // Whatever the error body said, it is only logged and the method returns "".
                result = "";
                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }

            Logger.Debugs("CreateShareLink End : 获取联想网盘上传附件的分享链接");
            return result;
        }

        private string ValidateShareLinkExist(string strFileName)
        {
            string strResult = "";
            try
            {
                Logger.Debugs("ValidateShareLinkExist Begin...");
                // Looks up an existing share link for the same encoded path used by
                // CreateShareLink.
                string strURL = HOST + "v2/delivery/get/databox" + strFileName;

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strURL);
                ServicePointManager.ServerCertificateValidationCallback = this.CheckValidationResult;
                req.Credentials = CredentialCache.DefaultCredentials;
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version11;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                if (WEBPROXY != null)
                {
                    this.SetProxy(ref req);
                }


                req.Method = "GET";
                req.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
                req.Headers.Set(System.Net.HttpRequestHeader.Cookie, m_strCookie);
                WebResponse myResponse = req.GetResponse();
                StreamReader sr = new StreamReader(myResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                strResult = sr.ReadToEnd();
                myResponse.Close();
                sr.Close();

            }
            catch (WebException ex)
            {
                Logger.Debugs("ValidateShareLinkExist Ex...");
                strResult = "";
                // Any HTTP error status, not just "not found", is mapped to "noexist", while
                // transport failures leave "".
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;
                    StreamReader sMyStrem = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8);
                    strResult = sMyStrem.ReadToEnd();
                    sMyStrem.Close();
                    Logger.Debugs(strResult);
                    strResult = "noexist";

                }

                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                Logger.Debugs("ValidateShareLinkExist Ex...");
                strResult = "";
                Logger.Debugs(ex);
            }
            Logger.Debugs("ValidateShareLinkExist End...");

            return strResult;
        }

        private FileContentJson GetContentLink(string delivery_code, string filename, string password)
        {
            string strResult = "";
            Logger.Debugs("GetContentLink Begin...");
            // A fresh GUID in the query string makes every request URL unique.
            string strUrl = HOST + "v2/delivery/metadata/" + URLEncode(delivery_code) + "/?" + Guid.NewGuid().ToString();

            if (password.Length > 0)
            {
                // The password is appended as given, without encoding.
                strUrl = strUrl + "&password=" + password;
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrl);
            ServicePointManager.ServerCertificateValidationCallback = this.CheckValidationResult;
            req.Credentials = CredentialCache.DefaultCredentials;
            req.KeepAlive = false;
            req.ProtocolVersion = HttpVersion.Version11;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            if (WEBPROXY != null)
            {
                this.SetProxy(ref req);
            }


            req.Method = "GET";

            req.ContentType = "application/x-www-form-urlencoded";
            req.UserAgent = OutlookPluginVersion + "_" + OutlookVersion + "_" + SystemVersion;
            req.Headers.Set(System.Net.HttpRequestHeader.Cookie, m_strCookie);
            // There is no try here, so network and HTTP errors propagate as exceptions to the
            // caller.
            WebResponse myResponse = req.GetResponse();

            StreamReader sr = new StreamReader(myResponse.GetResponseStream(), Encoding.UTF8);
            strResult = sr.ReadToEnd();
            myResponse.Close();
            sr.Close();

            JavaScriptSerializer js = new JavaScriptSerializer();
            // Returns the metadata reply mapped onto FileContentJson.
            FileContentJson jsonModel = js.Deserialize<FileContentJson>(strResult);
            return jsonModel;
        }

        #endregion

    }
}
