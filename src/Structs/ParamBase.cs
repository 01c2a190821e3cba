namespace ServerHelper.Structs
{
    /// <summary>
    /// 消息基类
    /// </summary>
    public abstract class ParamBase
    {
        #region 成员方法

        /// <summary> 邮件项 </summary>
        private object mailitemObj;
        /// <summary> 附件项 </summary>
        private object attachmentObj;
        /// <summary> 附件内部的显示名 </summary>
        private string _AttachmentDisplayName;
        /// <summary> 附件缓存路径 </summary>
        private string _AttachmentCacheSafePath;
        /// <summary> 附件大小 </summary>
        private long _AttachmentSize;
        #endregion
        #region 成员属性、访问器、修改器
        /// <summary>
        /// 获取或设置邮件项（使用object类型是为了适应 image、html、pdf）
        /// </summary>
        public object MailitemObj { get { return mailitemObj; } set { mailitemObj = value; } }

        /// <summary>
        /// 获取或设置附件项（使用object类型是为了适应 image、html、pdf）
        /// </summary>
        public object AttachmentObj { get { return attachmentObj; } set { attachmentObj = value; } }

        /// <summary>
        /// 获取或设置附件内部的显示名
        /// </summary>
        public string AttachmentDisplayName { get { return _AttachmentDisplayName; } set { _AttachmentDisplayName = value; } }

        /// <summary>
        /// 获取或设置附件缓存近安全路径（避免出现附表更改引发的错误）
        /// </summary>
        public string AttachmentCacheSafePath { get { return _AttachmentCacheSafePath; } set { _AttachmentCacheSafePath = value; } }

        /// <summary>
        /// 获取或设置附件大小（本进程附件所占空间）
        /// </summary>
        public long AttachmentSize { get { return _AttachmentSize; } set { _AttachmentSize = value; } }
        #endregion
    }
}
