/*
 * Extends the cache-saving parameters with a block index and a per-block cache path, so one object
 * carries both the whole attachment's cache path from SaveParam and the location of a single
 * block.
 */
namespace ServerHelper.Structs
{
    /// <summary>
    /// 保存线程附件缓存参数
    /// </summary>
    public class SaveThreadParam : SaveParam
    {
        #region 成员方法

        /// <summary>块索引</summary>
        private int blockIndex;
        /// <summary>块附件缓存路径</summary>
        private string blockAttachmentCachePath;
        #endregion
        #region 成员属性、访问器、修改器

        /// <summary>
        /// 获取或设置块索引
        /// </summary>
        public int BlockIndex
        {
            // No range check is made, so any int, including a negative one, is accepted.
            get { return blockIndex; }
            set { blockIndex = value; }
        }

        /// <summary>
        /// 获取或设置块附件缓存路径
        /// </summary>
        public string BlockAttachmentCachePath
        {
            get { return blockAttachmentCachePath; }
            set { blockAttachmentCachePath = value; }
        }
        #endregion
    }
}
