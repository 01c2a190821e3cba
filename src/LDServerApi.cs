/*
 * Provides one shared client object for a server API. It declares completion events for login,
 * upload, account, folder, link, version and similar requests, each reporting an ErrorCode, plus
 * sizes for splitting uploads into blocks. A logger is created on first use, and dictionaries
 * keyed by string hold attachment and thread state. Building the object changes process-wide HTTP
 * settings, so the first read of Instance also sets the connection limit and the allowed TLS
 * versions.
 */
using CommonHelper;
using CommonHelper.Def;
using CommonHelper.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerHelper.Def;
using ServerHelper.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;

namespace ServerHelper
{
    public partial class LDServerApi : EventRaiserBase, Def.ILDServerApi
    {
        /// <summary>
        /// Each event hands subscribers an AsyncEventWithDataArgs whose data is the ErrorCode of
        /// the finished request.
        /// </summary>
        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetLoginCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetUpLoadCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetOneUploadCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetAccountInfoCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetUserInfoCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetLinkInfoCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetTreeInfoCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetShareLinkCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetValidateFileSizeCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetCreateFolderCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetRenameFloderCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetDeleteFolderCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetVersionCompleteEvent;

        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetUpdataDllCompleteEvent;

        public CommonHelper.Def.ILogger Logger
        {
            get
            {
                if (logger == null)
                {
                    // The logger is tagged with the model layer and the runtime type name, and the
                    // field caches it so later reads reuse it.
                    logger = CommonHelper.LoggerManager.Instance.Create(CommonHelper.Enum.LayerEnum.Model, this.GetType().ToString());
                }
                return logger;
            }
        }

        private CommonHelper.Def.ILogger logger;

        /// <summary>
        /// 上传分块大小4M
        /// </summary>
        public const int BlockLength = 4 * 1024 * 1024;
        /// <summary>
        /// 4 * 4 * 1024 gives 16,384 bytes, so one 4,194,304-byte block spans 256 such lengths.
        /// </summary>
        public const int SendLength = 4 * 4 * 1024;
        private const double ProgressValueTime = 0.4d;
        /// <summary>
        /// Six blocks of 4 MiB give 25,165,824 bytes, or 24 MiB.
        /// </summary>
        public const int FileMaxLength = 6 * BlockLength;

        private const string VERSION = "v2";

        private int MaxThreadCount = 5;
        private Dictionary<string, OneThreadAttachment> AttachmentThreadDic = new Dictionary<string, OneThreadAttachment>();
        private Dictionary<string, CacheOneAttachment> CacheOneAttachementDic = new Dictionary<string, CacheOneAttachment>();
        private Dictionary<string, OneAttachment> OneAttachmentDic = new Dictionary<string, OneAttachment>();

        /// <summary>
        /// Both fields are static, so every instance, including one made with the public
        /// constructor, shares one cookie and one token.
        /// </summary>
        private static string m_strCookie;
        public static string token;

        public string HostContentUrl { get; private set; }

        private static LDServerApi instance;

        /// <summary>
        /// The first read builds the object; every later read returns that same one, so handlers
        /// attached through one read are there on the next.
        /// </summary>
        public static LDServerApi Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LDServerApi();
                }

                return instance;
            }
        }

        public LDServerApi()
        {
            // This setting is process-wide and applies to service points created afterwards;
            // int.MaxValue lifts the per-host limit so parallel requests to one host are not
            // queued.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            // Each construction overwrites the process-wide protocol set with TLS 1.0, 1.1 and
            // 1.2, replacing any value set elsewhere before it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
