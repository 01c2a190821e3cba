namespace ServerHelper.Structs
{
    /// <summary>
    /// 失败参数
    /// </summary>
    public class FailParam : ParamBase
    {
        #region 成员方法

        /// <summary> 附件内部的显示名 </summary>
        private string _attachmentDisplayName;
        #endregion
        #region 成员属性、访问器、修改器

        /// <summary>
        /// 获取或设置附件内部的显示名
        /// </summary>
        public string AttachmentDisplayName  { get { return _attachmentDisplayName; } set {  _attachmentDisplayName = value; } }
        #endregion
    }
}
