/*
 * Carries a host as JSON: the domain and the protocol, such as http or https, stored as plain
 * strings under the keys domain and protocol.
 */
using System.Web;
using System.Runtime.Serialization;

/**********************
 * 文件名：      HostContentJson.cs
 * 命  名：      HostContentJson
 * 描  述：      域名内容json的模型类
 * 编  码：      Unicode(UTF-8)
 **********************/
namespace ServerHelper.JsonModel
{
    /// <summary>json数据模型：域名内容</summary>
    [DataContract]
    public class HostContentJson
    {
        #region 成员变量
        /// <summary>域名地址</summary>
        private string _Domain;

        /// <summary>网络协议（示例：http,https）</summary>
        private string _Protocol;
        #endregion

        #region 成员属性
        /// <summary>域名地址</summary>
        [DataMember(Name = "domain")]
        public string Domain
        {
            // Domain is kept apart from Protocol, and nothing here joins the two into an address.
            get { return _Domain; }
            set { _Domain = value; }
        }

        /// <summary>网络协议（示例：http,https）</summary>
        [DataMember(Name = "protocol")]
        public string Protocol
        {
            // Protocol is neither checked nor normalised, so any string passes through unchanged.
            get { return _Protocol; }
            set { _Protocol = value; }
        }
        #endregion
    }
}
