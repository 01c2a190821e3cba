/*
 * Describes one user action for SendNoteUserAction: who acted (Uid, Aid), the category, action and
 * content involved, and the plugin, Office and OS versions. The static Categorys, ActionNames and
 * Contents classes hold UTF-8 URL-encoded strings meant to fill those fields; each class encodes
 * its strings once, when it is first used.
 */
using System.Web;

namespace ServerHelper.Enum
{
    /// <summary>
    /// 用户操作的入职信息
    /// </summary>
    public class NoteUserBase
    {
        /// <summary>
        /// 类别
        /// </summary>
        private string _Category;
        /// <summary>
        /// The setters shown do no encoding, so values taken from Categorys, ActionNames or
        /// Contents arrive already encoded, while any other string is stored exactly as given.
        /// </summary>
        public string Category
        {
            get { return _Category; }
            set { _Category = value; }
        }
        /// <summary>
        /// 操作的名称
        /// </summary>
        private string _ActionName;
        public string ActionName
        {
            get { return _ActionName; }
            set { _ActionName = value; }
        }
        /// <summary>
        /// 类别下面的内容
        /// </summary>
        private string _Content;
        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }
 
        
        /// <summary>
        /// 用户的id
        /// </summary>
       private string _Uid;
       public string Uid
       {
           get { return _Uid; }
           set { _Uid = value; }
       }
       /// <summary>
       /// 账户id
       /// </summary>
       private string _Aid;
       public string Aid
       {
           get { return _Aid; }
           set { _Aid = value; }
       }
       /// <summary>
       /// 插件的版本
       /// </summary>
       private string _OutlookPluginVersion = "LDClientWin_3.3.0.13";
       /// <summary>
       /// Unless a caller assigns another value, every instance reports this fixed plugin version
       /// string.
       /// </summary>
       public string OutlookPluginVersion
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
       private string _OutlookVersion;
       public string OutlookVersion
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
       private string _SystemVersion;
       public string SystemVersion
       {
           //Microsoft Windows NT 6.2.9200.0_32
           get
           {
               return _SystemVersion;
           }
           set
           {
             
               _SystemVersion = value;
           }
       }
    }
    /// <summary>
    /// 类型
    /// </summary>
    public class Categorys
    {
        /// <summary>
        /// The field is static but not readonly, so any code can reassign it; passing it through
        /// UrlEncode again would turn each % into %25.
        /// </summary>
        public static string CategoryName1 = HttpUtility.UrlEncode("Outlook插件", System.Text.Encoding.UTF8);
    }
    /// <summary>
    /// 操作分类
    /// </summary>
    public class ActionNames
    {
        /// <summary>
        /// 从本地选择，保存在网盘
        /// </summary>
        public static string LocalUpload = HttpUtility.UrlEncode("本地选择上传", System.Text.Encoding.UTF8);
        /// <summary>
        /// 发送文件时，保存在网盘
        /// </summary>
        public static string SendUpload = HttpUtility.UrlEncode("点击发送上传", System.Text.Encoding.UTF8);

        /// <summary>
        /// 打开文件时，保存在网盘
        /// </summary>
        public static string ReadUpload = HttpUtility.UrlEncode("上传附件到网盘", System.Text.Encoding.UTF8);
        /// <summary>
        /// 网盘下载文件时
        /// </summary>
        public static string NetDownload = HttpUtility.UrlEncode("从网盘选择", System.Text.Encoding.UTF8);

    }

    /// <summary>
    /// Values for NoteUserBase.Content, encoded in the same way as the other classes.
    /// </summary>
    public class Contents
    {
        public static string File = HttpUtility.UrlEncode("文件", System.Text.Encoding.UTF8);
        public static string Folder = HttpUtility.UrlEncode("文件夹", System.Text.Encoding.UTF8);
        /// <summary>
        /// Each word is encoded separately and the two are joined by a raw '&amp;', so the
        /// ampersand itself is not percent-encoded in the result.
        /// </summary>
        public static string FileAndFolder = HttpUtility.UrlEncode("文件", System.Text.Encoding.UTF8) + "&" + HttpUtility.UrlEncode("文件夹", System.Text.Encoding.UTF8);
    }
}
