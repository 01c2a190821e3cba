/*
 * Success result handed to callbacks typed Action<ParamBase>, such as the sucessAction arguments
 * of the upload methods. A receiver must cast the ParamBase back to SucessParam to read the
 * indexes and the share, download and preview links.
 */
namespace ServerHelper.Structs
{
    public class SucessParam : ParamBase
    {
        /// <summary>
        /// 分享的索引
        /// </summary>
        int index;
        /// <summary>
        /// Index and ShareIndex default to 0, and the three links default to null, until set; an
        /// index of 0 therefore looks the same as one that was never assigned.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// 当前分享的索引
        /// </summary>
        private int shareIndex;
        public int ShareIndex
        {
            get { return shareIndex; }
            set { shareIndex = value; }
        }
        /// <summary>
        /// 返回分享的URL
        /// </summary>
        string outLink;
        public string OutLink
        {
            get { return outLink; }
            set { outLink = value; }
        }
        /// <summary>
        /// 获取下载地址
        /// </summary>
        string _DownLoadLink;
        public string DownLoadLink
        {
            get { return _DownLoadLink; }
            set { _DownLoadLink = value; }
        }
        /// <summary>
        /// 预览地址
        /// </summary>
        string _PreviewLink;
        public string PreviewLink
        {
            get { return _PreviewLink; }
            set { _PreviewLink = value; }
        }
       
    }
}
