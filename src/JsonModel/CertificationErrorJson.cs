/*
 * Holds an authentication error returned as JSON: a code, a message, the host and the HTTP type,
 * all strings. DataContract with named DataMember entries maps each property to a lower-case JSON
 * key, so serializers that honour these attributes read and write code, message, host and
 * httpType.
 */
using System.Runtime.Serialization;

/**********************
 * 文件名：      CertificationErrorJson.cs
 * 命  名：      CertificationErrorJson
 * 描  述：      通用认证错误信息json的模型类
 * 编  码：      Unicode(UTF-8)
 **********************/
namespace ServerHelper.JsonModel
{
    /// <summary>json数据模型：通用认证错误</summary>
    [DataContract]
    public class CertificationErrorJson
    {
        #region 成员变量
        /// <summary>错误编号</summary>
        private string _Code = "";
        /// <summary>错误消息</summary>
        private string _Message;
        /// <summary>域名地址</summary>
        private string _Host;
        /// <summary>Http类型</summary>
        private string _HttpType;
        #endregion

        #region 成员属性
        /// <summary>错误编号</summary>
        [DataMember(Name = "code")]
        public string Code
        {
            // Code is the only field given a starting value, so it reads non-null on a newly
            // constructed object, while the other three stay null until set.
            get { return _Code; }
            set { _Code = value; }
        }

        /// <summary>错误消息</summary>
        [DataMember(Name = "message")]
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>域名地址</summary>
        [DataMember(Name = "host")]
        public string Host
        {
            get { return _Host; }
            set { _Host = value; }
        }

        /// <summary>Http类型</summary>
        [DataMember(Name = "httpType")]
        public string HttpType
        {
            get { return _HttpType; }
            set { _HttpType = value; }
        }
        #endregion
    }
}
