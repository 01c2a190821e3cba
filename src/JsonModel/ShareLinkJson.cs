/*
 * Maps one share link record to and from JSON: its code, address, path, root, mode, type, owner,
 * description, counters, times and password settings. DataContract with DataMember names fixes
 * each JSON key, and Json.NET, which is imported here, also honours these attributes. Creation and
 * modification times are DateTime values formatted by IsoDateTimeConverter, while expiration stays
 * a string. Three members are typed object, so whatever JSON value arrives for action, password
 * and time_util is kept without a fixed shape.
 */
using System;
using System.Web;
using System.Runtime.Serialization;
using Newtonsoft.Json;

/**********************
 * 文件名：      ShareLinkJson.cs
 * 命  名：      ShareLinkJson
 * 描  述：      分享链接json的模型类
 * 编  码：      Unicode(UTF-8)
 **********************/
namespace ServerHelper.JsonModel
{
    /// <summary>json数据模型：分享链接信息</summary>
    [DataContract]
    public class ShareLinkJson
    {
        #region 成员变量
        /// <summary>动作的值对象</summary>
        private object actionObj;
        /// <summary>分享码</summary>
        private string code;
        /// <summary>下载次数</summary>
        private int counter_download;
        /// <summary>预览次数</summary>
        private int counter_preview;
        /// <summary>上传次数</summary>
        private int counter_upload;
        /// <summary>创建时间</summary>
        private DateTime ctime;
        /// <summary>分享时的描述</summary>
        private string description;
        /// <summary>过期时间</summary>
        private string expiration;
        /// <summary>分享链接是否带解锁密码</summary>
        private bool has_password;
        /// <summary>共享模式（eg："view_download"）</summary>
        private string mode;
        /// <summary>修改时间</summary>
        private DateTime mtime;
        /// <summary>分享链接密码对象</summary>
        private object password;
        /// <summary>路径</summary>
        private string sharePath;
        /// <summary>（仓库）根目录</summary>
        private string root;
        /// <summary>分享时间的值对象</summary>
        private object time_util;
        /// <summary>分享类型（eg："d"，代表文件夹）</summary>
        private string shareType;
        /// <summary>分享链接地址</summary>
        private string shareUrl;
        /// <summary>分享用户</summary>
        private string user_slug;
        #endregion

        #region 成员属性

        /// <summary>动作的值对象</summary>
        [DataMember(Name = "action")]
        public object ActionObj
        {
            // Typed object: with Json.NET an object member receives a primitive for a scalar and a
            // JToken for a nested object or array, so callers must inspect the runtime type before
            // using it.
            get { return actionObj; }
            set { actionObj = value; }
        }

        /// <summary>分享码</summary>
        [DataMember(Name = "code")]
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>下载次数</summary>
        [DataMember(Name = "counter_download")]
        public int Counter_download
        {
            // The three counters are int, so a missing key leaves 0 and a value beyond the Int32
            // range fails deserialization.
            get { return counter_download; }
            set { counter_download = value; }
        }

        /// <summary>预览次数</summary>
        [DataMember(Name = "counter_preview")]
        public int Counter_preview
        {
            get { return counter_preview; }
            set { counter_preview = value; }
        }

        /// <summary>上传次数</summary>
        [DataMember(Name = "counter_upload")]
        public int Counter_upload
        {
            get { return counter_upload; }
            set { counter_upload = value; }
        }

        /// <summary>创建时间</summary>
        [DataMember(Name = "ctime")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime Ctime
        {
            // IsoDateTimeConverter writes this DateTime as an ISO 8601 string and parses such
            // strings back, and Mtime is handled the same way; when the key is absent the value
            // stays DateTime.MinValue.
            get { return ctime; }
            set { ctime = value; }
        }

        /// <summary>分享时的描述</summary>
        [DataMember(Name = "description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>过期时间</summary>
        [DataMember(Name = "expiration")]
        public string Expiration
        {
            // Expiration is a raw string, not a DateTime, so no date parsing happens and any
            // value, including null, is kept as sent.
            get { return expiration; }
            set { expiration = value; }
        }

        /// <summary>分享链接是否带解锁密码</summary>
        [DataMember(Name = "has_password")]
        public bool Has_password
        {
            // Has_password is a separate bool from Password, and nothing here keeps the two
            // consistent.
            get { return has_password; }
            set { has_password = value; }
        }

        /// <summary>共享模式（eg："view_download"）</summary>
        [DataMember(Name = "mode")]
        public string Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>修改时间</summary>
        [DataMember(Name = "mtime")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime Mtime
        {
            get { return mtime; }
            set { mtime = value; }
        }

        /// <summary>分享链接密码对象</summary>
        [DataMember(Name = "password")]
        public object Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>路径</summary>
        [DataMember(Name = "path")]
        public string path
        {
            // This property is named in lower case, matching its JSON key path, while its backing
            // field is sharePath.
            get { return sharePath; }
            set { sharePath = value; }
        }

        /// <summary>（仓库）根目录</summary>
        [DataMember(Name = "root")]
        public string Root
        {
            get { return root; }
            set { root = value; }
        }

        /// <summary>分享时间的值对象</summary>
        [DataMember(Name = "time_util")]
        public object Time_util
        {
            // Like ActionObj, Time_util is an untyped holder for whatever value arrives under
            // time_util.
            get { return time_util; }
            set { time_util = value; }
        }

        /// <summary>分享类型（eg："d"，代表文件夹）</summary>
        [DataMember(Name = "type")]
        public string type
        {
            // The lower-case names type and url mirror their JSON keys, while the backing fields
            // are shareType and shareUrl.
            get { return shareType; }
            set { shareType = value; }
        }

        /// <summary>分享链接地址</summary>
        [DataMember(Name = "url")]
        public string url
        {
            get { return shareUrl; }
            set { shareUrl = value; }
        }

        /// <summary>分享用户</summary>
        [DataMember(Name = "user_slug")]
        public string User_slug
        {
            // User_slug is stored as received, with no format enforced.
            get { return user_slug; }
            set { user_slug = value; }
        }
        #endregion
    }
}
