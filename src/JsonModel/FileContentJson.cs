/*
 * Data contract for a file share result: the share code, download URL, path and preview URL. Each
 * is mapped by DataMember to the snake_case JSON key shown on it.
 */
using System.Runtime.Serialization;

namespace ServerHelper.JsonModel
{
    /// <summary>
    /// Under DataContract only members marked DataMember are read or written, and the private
    /// backing fields are reached only through those properties.
    /// </summary>
    [DataContract]
    public class FileContentJson
    {
        #region private
        private string _delivery_code;
        private string _download_url;
        private string _path;
        #endregion
        /// <summary>
        /// 分享编码
        /// </summary>
        [DataMember(Name = "delivery_code")]
        public string Delivery_code
        {
            get { return _delivery_code; }
            set { _delivery_code = value; }
        }
        /// <summary>
        /// 分享地址
        /// </summary>
        [DataMember(Name = "download_url")]
        public string Download_url
        {
            get { return _download_url; }
            set { _download_url = value; }
        }
        /// <summary>
        /// 文件路径
        /// </summary>
        [DataMember(Name = "path")]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        /// <summary>
        /// 预览地址
        /// </summary>
        private string _preview_url;
        /// <summary>
        /// A response that has no preview_url key leaves this property null.
        /// </summary>
        [DataMember(Name = "preview_url")]
        public string Preview_url
        {
            get { return _preview_url; }
            set { _preview_url = value; }
        }
    }
}
