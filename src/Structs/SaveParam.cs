namespace ServerHelper.Structs
{
    /// <summary>
    /// 保存附件缓存参数
    /// </summary>
    public class SaveParam:ParamBase
    {
        #region 成员方法

        /// <summary> 附件缓存路径 </summary>
        private string _AttachmentCachePath;
        #endregion
        #region 成员属性、访问器、修改器

        /// <summary>
        /// 获取或设置附件缓存路径
        /// </summary>
        public string AttachmentCachePath { get { return _AttachmentCachePath; } set {  _AttachmentCachePath = value; } }
        #endregion
    }
}
