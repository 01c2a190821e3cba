/*
 * Holds the shared settings and helper types behind the server client: nested classes that record
 * per-attachment and per-block upload or cache state, static connection settings (hosts, proxy,
 * cache folder and the three parts of the User-Agent), and two private request workers.
 * GetLinkInfo and GetVersion each send one GET through HttpWebRequest, applying the same
 * process-wide ServicePointManager settings and optional proxy. Each reports back only by firing a
 * completion event that carries an ErrorCode, the PageCode it was given and the raw response text.
 * The static fields are shared by every LDServerApi instance, and PutFile in the upload code
 * rewrites HOST_CONTENT at run time.
 */
using CommonHelper.Def;
using Newtonsoft.Json;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.JsonModel;
using ServerHelper.Structs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Thread = System.Threading.Thread;

namespace ServerHelper
{
    /// <summary>
    /// 对应的SERVER类
    /// </summary>
    public partial class LDServerApi : EventRaiserBase, ILDServerApi
    {
        /// <summary>
        /// 多线程 每个附件单独状态
        /// </summary>
        public class OneThreadAttachment
        {
            private int attachmentCount;
            public int AttachmentCount
            {
                get { return attachmentCount; }
                set { attachmentCount = value; }
            }
            /// <summary>
            /// 一个附件分片线程,死锁保护
            /// </summary>
            private static Object lockobj = new object();
            /// <summary>
            /// 每块线程对应的信息是个List 
            /// </summary>
            private List<BlockThreadAttachment> threadBlockAttachmentList;
            public List<BlockThreadAttachment> ThreadBlockAttachmentList
            {
                get
                {
                    // lockobj is static, so every OneThreadAttachment instance shares one lock. It
                    // serializes only reading and replacing the list reference; callers that add
                    // to or remove from the returned list are not covered by it.
                    lock (lockobj)
                    {
                        return threadBlockAttachmentList;
                    }
                }
                set
                {
                    lock (lockobj)
                    {
                        threadBlockAttachmentList = value;
                    }
                }
            }
        }

        /// <summary>
        /// 缓存附件块
        /// </summary>
        public class CacheOneAttachment
        {
            private List<CacheBlockAttachment> cacheBlockAttachmentList;
            /// <summary>
            /// 缓存信息
            /// </summary>
            public List<CacheBlockAttachment> CacheBlockAttachmentList
            {
                get { return cacheBlockAttachmentList; }
                set { cacheBlockAttachmentList = value; }
            }
           
        }
        /// <summary>
        /// 多块线程对应的附件信息
        /// </summary>
        public class OneAttachment
        {
            private List<BlockAttachment> blockAttachmentList;
            public List<BlockAttachment> BlockAttachmentList
            {
                get { return blockAttachmentList; }
                set { blockAttachmentList = value; }
            }
            
           
        }

        /// <summary>
        /// 每块对应的对信息
        /// </summary>
        public class BlockThreadAttachment
        {
            private string singleAttachmentCacheSafePath;

            public string SingleAttachmentCacheSafePath
            {
                get { return singleAttachmentCacheSafePath; }
                set { singleAttachmentCacheSafePath = value; }
            }
            /// <summary>
            /// Holds the thread working on the block whose cache file is
            /// SingleAttachmentCacheSafePath. The class only stores the reference and never starts
            /// or joins the thread.
            /// </summary>
            private Thread blockThread;
            public Thread BlockThread
            {
                get { return blockThread; }
                set { blockThread = value; }
            }
        }

        /// <summary>
        /// 缓存选中信息附件块
        /// </summary>
        public class CacheBlockAttachment
        {
            /// <summary>
            /// 附件缓存路径
            /// </summary>
            private string attachmentCacheSafePath;
            public string AttachmentCacheSafePath
            {
                get { return attachmentCacheSafePath; }
                set { attachmentCacheSafePath = value; }
            }
            /// <summary>
            /// 附件大小
            /// </summary>
            private long attachmentSize;
            public long AttachmentSize
            {
                get { return attachmentSize; }
                set { attachmentSize = value; }
            }
            /// <summary>
            /// 附件该块缓存文件路径
            /// </summary>
            private string singleAttachmentCacheSafePath;
            public string SingleAttachmentCacheSafePath
            {
                get { return singleAttachmentCacheSafePath; }
                set { singleAttachmentCacheSafePath = value; }
            }
            /// <summary>
            /// 这块的json信息
            /// </summary>
            private Dictionary<string, UploadFileJson> singleUploadFileJsonDic;
            /// <summary>
            /// Nothing here creates the dictionary, so it stays null until a caller assigns one.
            /// </summary>
            public Dictionary<string, UploadFileJson> SingleUploadFileJsonDic
            {
                get { return singleUploadFileJsonDic; }
                set { singleUploadFileJsonDic = value; }
            }
            /// <summary>
            /// 这块的索引
            /// </summary>
            private int singleBlockIndex;
            /// <summary>
            /// Index of this block within its attachment.
            /// </summary>
            public int SingleBlockIndex
            {
                get { return singleBlockIndex; }
                set { singleBlockIndex = value; }
            }
            /// <summary>
            /// 附件显示名
            /// </summary>
            private string attachmentDisplayName;
            public string AttachmentDisplayName
            {
                get { return attachmentDisplayName; }
                set { attachmentDisplayName = value; }
            }
            /// <summary>
            /// 附件
            /// </summary>
            private object attachmentObj;
            /// <summary>
            /// Typed as object so the attachment passes through untouched to the callbacks that
            /// understand it.
            /// </summary>
            public object AttachmentObj
            {
                get { return attachmentObj; }
                set { attachmentObj = value; }
            }
        }
        /// <summary>
        /// 一个附件块对应的信息
        /// </summary>
        public class BlockAttachment
        {
            /// <summary>
            /// 这个附件这块的缓存地址
            /// </summary>
            private string singleAttachmentCacheSafePath;
            public string SingleAttachmentCacheSafePath
            {
                get { return singleAttachmentCacheSafePath; }
                set { singleAttachmentCacheSafePath = value; }
            }
            /// <summary>
            /// 每次分片的时候，生成的上传上传编号：需要导list中，同时需要导出json中，多线程要加锁
            /// 上传列表编号upload_id
            /// </summary>
            private List<string> uploadIdList;
            /// <summary>
            /// Null until a caller assigns a list; the property adds no locking of its own.
            /// </summary>
            public List<string> UploadIdList
            {
                get { return uploadIdList; }
                set { uploadIdList = value; }
            }
            /// <summary>
            /// 记录上传状态
            /// </summary>
            private States uploadState = States.AWAIT;
            /// <summary>
            /// A new block starts in AWAIT until a caller moves it to another state.
            /// </summary>
            public States UploadState
            {
                get { return uploadState; }
                set { uploadState = value; }
            }
           
        }
        /// <summary>
        /// 上传回传okhttp返回的结果
        /// </summary>
        public class uploadResult
        {
            /// <summary>
            /// The lowercase property names match the reply keys upload_id, status and hash one to
            /// one, so a name-based JSON mapping fills them directly.
            /// </summary>
            public string upload_id
            {
                get;
                set;
            }
            public string status
            {
                get;
                set;
            }
            public string hash
            {
                get;
                set;
            }
        }

        /// <summary>
        /// 获取head回传的okhttp的返回结果类
        /// </summary>
        private class metadataResponseJson
        {
            /// <summary>
            /// Mirrors a reply nested as metadata.result, with the result read as a string.
            /// </summary>
            public MetaDataObj metadata { get; set; }
        }
        private class MetaDataObj
        {
            public string result { get; set; }
        }

        /// <summary>
        /// 委托列表
        /// </summary>
        private delegate void EvritraTask(params object[] param);//异步操作代理
        /// <summary>
        /// EvritraTask has the same shape as GetVersion and EvritraTask2 the same as GetLinkInfo,
        /// so each worker can be bound to its matching delegate; EvritraTask3 takes no arguments.
        /// </summary>
        private delegate void EvritraTask2(PageCode pagecode);//异步操作代理
        private delegate void EvritraTask3();//异步操作代理

        /// <summary>
        /// 分享文件夹
        /// </summary>
        public static string ShareFolder = @"";
        /// <summary>
        /// UploadOne creates this folder if needed and joins each relative attachment cache path
        /// onto it.
        /// </summary>
        public static string CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra\\EvritraData\\OutlookPlugin");

        /// <summary>
        /// Endpoints are appended directly as "v2/...", so this value must end with a slash.
        /// </summary>
        public static string HOST = "https://box.cloudstore.example/";
        public static string HOSTCERTIFICATION = "";
        /// <summary>
        /// Only the starting value: PutFile replaces it with the address the server reports before
        /// each upload, and GetPreviewDoc then builds preview URLs from the new value.
        /// </summary>
        public static string HOST_CONTENT = "https://content.box.cloudstore.example/";
        /// <summary>
        /// Read once when the type is initialised; each request calls SetProxy only while this is
        /// non-null.
        /// </summary>
        public static WebProxy WEBPROXY = WebProxy.GetDefaultProxy();
        /// <summary>
        /// 是否使用密码代理
        /// </summary>
        public static bool IsUseCertification = false;
       
        /// <summary>
        /// These three values are joined with "_" to form the User-Agent header of outgoing
        /// requests.
        /// </summary>
        private static string _OutlookPluginVersion = "LDClientWin_3.3.0.17";
        private static string _OutlookVersion = "";
        private static string _SystemVersion = "";

        /// <summary>
        /// 插件的版本
        /// </summary>
        public static string OutlookPluginVersion
        {
            get
            {
                return _OutlookPluginVersion;
            }
            set
            {
              
                _OutlookPluginVersion = value;
            }
        }
        /// <summary>
        /// Office的版本 16.0（2016版） 15.0（2013版）一次类推
        /// </summary>
        public static string OutlookVersion
        {
            get
            {
              
                return _OutlookVersion;
            }
            set
            {
               
                _OutlookVersion = value;
            }
        }
        public static string SystemVersion
        {
            //Microsoft Windows NT 6.2.9200.0_32
            get
            {
                // An empty string means "not yet computed", so assigning "" forces the value to be
                // rebuilt on the next read.
                if (_SystemVersion == "")
                {
                    // Builds the OS version text followed by "_" and the bit width from GetOSBit,
                    // e.g. "..._64".
                    _SystemVersion = Environment.OSVersion.ToString() + "_" + GetOSBit();
                }
                return _SystemVersion;
            }
            set
            {
              
                _SystemVersion = value;
            }
        }
        /// <summary>
        /// 获取系统的位数
        /// </summary>
        /// <returns>64:64位系统 32:32位系统或获取失败</returns>
        public static int GetOSBit()
        {
          
            try
            {
                string addresswidth = String.Empty; //locate address width
                // Queries WMI on the local machine for the AddressWidth of each Win32_Processor.
                ConnectionOptions oConn = new ConnectionOptions();
                ManagementScope ms = new ManagementScope("\\\\localhost", oConn);
                ObjectQuery oq = new ObjectQuery("select AddressWidth from Win32_Processor");
                ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq);
                ManagementObjectCollection moc = mos.Get();
                // With several processors the loop keeps overwriting, so the value of the last one
                // returned wins.
                foreach (ManagementObject mo in moc)
                {
                    addresswidth = mo["AddressWidth"].ToString();
                }
                moc.Dispose();
                mos.Dispose();
                // When the query returns no rows the string stays empty, int.Parse throws, and the
                // catch below returns 32.
                return int.Parse(addresswidth);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // Every failure lands here, so 32 can also mean the width could not be read.
                return 32;
            }
        }
        #region private function
        /// <summary>
        /// 验证服务器
        /// </summary>
        /// <param name="pagecode"></param>
        private void GetLinkInfo(PageCode pagecode)
        {
            Logger.Debugs("GetAdminLinkValid Begin...");
            string msg = "";
            ErrorCode status = ErrorCode.Success;
            // Fixed configuration query on the main host with config_type=1.
            string url = LDServerApi.HOST+ "v2/config/get?config_type=1";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // The certificate callback and SecurityProtocol are process-wide
                // ServicePointManager settings, so they apply to every connection in the process;
                // each request method in this class assigns them again before sending.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                // Sends the Windows default credentials together with the session cookie from
                // m_strCookie.
                request.Credentials = CredentialCache.DefaultCredentials;
                // KeepAlive false makes each request open and close its own connection.
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                if (WEBPROXY != null)
                {
                    //修改代理信息
                    SetProxy(ref request);
                }

                request.Method = "GET";
                request.UserAgent = LDServerApi.OutlookPluginVersion + "_" + LDServerApi.OutlookVersion + "_" + LDServerApi.SystemVersion;
                request.Headers.Set(HttpRequestHeader.Cookie, m_strCookie);
                // For a non-success HTTP status GetResponse throws a WebException with status
                // ProtocolError, which the first catch handles.
                WebResponse wr = request.GetResponse();
                StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8);
                msg = sr.ReadToEnd();
                wr.Close();
                sr.Close();
            }
            catch (WebException ex)
            {
                Logger.Debugs("GetAdminLinkValid Ex...");
                // The numeric WebExceptionStatus is reused directly as the ErrorCode, which is how
                // ErrorCode.ProtocolError reaches the listener.
                status = (ErrorCode)ex.Status;
                // On an HTTP error the server's response body is still read into msg, so the
                // listener receives the server's error text rather than an empty string.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = ex.Response as HttpWebResponse;
                    StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    msg = sr.ReadToEnd();
                    sr.Close();
                }
                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                Logger.Debugs("GetAdminLinkValid Ex...");
                // Failures that are not WebException report FAIL with an empty message.
                status = ErrorCode.FAIL;
                msg = "";
                Logger.Debugs(status.ToString());
                Logger.Debugs(ex);
            }
            // Raised once after both the success and the failure paths; the listener gets the
            // status, the caller's pagecode and the raw body to parse itself.
            FireEvent(BeginGetLinkInfoCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(status, null, false, pagecode, msg));
            Logger.Debugs("GetAdminLinkValid End...");
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <param name="param"></param>
        private void GetVersion(params object[] param)
        {
            Logger.Debugs("GetVersion Begin...");
            string msg = "";
            ErrorCode status = ErrorCode.Success;
            // param[0] is the URL and param[1] the PageCode. Both are read outside the try, so a
            // missing or mistyped argument throws before any request is sent and no completion
            // event is fired.
            string url = param[0].ToString();
            PageCode pagecode = (PageCode)param[1];
            try
            {
                // Unlike GetLinkInfo, this request sets no method, User-Agent or cookie, so it
                // goes out as a plain GET.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version11;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                if (WEBPROXY != null)
                {
                    //修改代理信息
                    SetProxy(ref request);
                }
                WebResponse wr = request.GetResponse();
                StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8);
                msg = sr.ReadToEnd();
                // Creating the directory does nothing if it already exists.
                String folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra\\EvritraData");
                DirectoryInfo di = new DirectoryInfo(folder);
                di.Create();
                string txtName = folder + "\\Version.json";
                // The file is opened with append set to false, so each successful fetch replaces
                // Version.json; a failed fetch never reaches this line and leaves the previous
                // file in place.
                StreamWriter sw = new StreamWriter(txtName, false, Encoding.GetEncoding("utf-8"));
                sw.Write(msg);
                sw.Flush();
                sw.Close();
                wr.Close();
                sr.Close();
                Logger.Debugs("GetVersion End...");
            }
            catch (WebException ex)
            {
                Logger.Debugs("GetVersion Ex...");
                status = (ErrorCode)ex.Status;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = ex.Response as HttpWebResponse;
                    StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    msg = sr.ReadToEnd();
                    sr.Close();
                }
                Logger.Debugs(ex.Status.ToString());
                Logger.Debugs(ex);
            }
            catch (Exception ex)
            {
                Logger.Debugs("GetVersion Ex...");
                status = ErrorCode.FAIL;
                msg = "";
                Logger.Debugs(status.ToString());
                Logger.Debugs(ex);
            }
            // Fired on every path that gets past the argument reads, carrying the same kind of
            // status and message as GetLinkInfo.
            FireEvent(BeginGetVersionCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(status, null, false, pagecode, msg));
        }
        #endregion
    }
}
