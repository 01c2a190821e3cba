/*
 * Describes the contents of a folder as JSON: a list of FileContentJson entries plus a download
 * address and a preview address. Only the DataMember-marked properties are mapped, each under the
 * key given in its attribute.
 */
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;

/**********************
 * 文件名：      FolderContentJson.cs
 * 命  名：      FolderContentJson
 * 描  述：      文件夹内容json的模型类
 * 编  码：      Unicode(UTF-8)
 **********************/
namespace ServerHelper.JsonModel
{
    /// <summary>json数据模型：文件夹内容</summary>
    [DataContract]
    public class FolderContentJson
    {
        #region 成员变量
        /// <summary>集合文件列表</summary>
        private List<FileContentJson> _content;
        /// <summary>（文件夹或文件）下载地址</summary>
        private string _download_url;
        /// <summary>（文件夹或文件）预览地址</summary>
        private string _preview_url;
        #endregion

        #region 成员属性
        /// <summary>集合文件列表</summary>
        [DataMember(Name = "content")]
        public List<FileContentJson> Content
        {
            // No list is created here, so Content is null until it is assigned or filled by
            // deserialization.
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>（文件夹或文件）下载地址</summary>
        [DataMember(Name = "download_url")]
        public string Download_url
        {
            get { return _download_url; }
            set { _download_url = value; }
        }

        /// <summary>（文件夹或文件）预览地址</summary>
        [DataMember(Name = "_preview_url")]
        public string Preview_url
        {
            // The attribute maps this property to the key _preview_url, with a leading underscore,
            // not to preview_url.
            get { return _preview_url; }
            set { _preview_url = value; }
        }
        #endregion
    }
}
