namespace ServerHelper.Structs
{
    /// <summary>
    /// 进度条参数
    /// </summary>
    public class ProgressParam :ParamBase
    {
        #region 成员方法

        /// <summary> 进度值 </summary>
        private int _value;
        /// <summary> 已过时间 </summary>
        private string _outTime;
        /// <summary> 剩余时间 </summary>
        private string _restTime;
        /// <summary> 附表或文件夹已上传字节数（用于统计文件夹上传） </summary>
        private long _NowUploadLength;
        /// <summary> 过去式的附表或文件夹已上传字节数（用于统计文件夹上传） </summary>
        private long _PastUploadLength;
        /// <summary> 是否显示速度 </summary>
        private bool _IsDisplaySpeed;
        #endregion
        #region 成员属性、访问器、修改器

        /// <summary>
        /// 获取或设置进度值
        /// </summary>
        public int Value { get { return _value; } set {  _value = value; } }

        /// <summary>
        /// 获取或设置已过时间
        /// </summary>
        public string OutTime { get { return _outTime; } set {  _outTime = value; } }

        /// <summary>
        /// 获取或设置剩余时间
        /// </summary>
        public string RestTime { get { return _restTime; } set { _restTime = value; } }

        /// <summary>
        /// 获取或设置当前已上传附件或文件夹大小
        /// </summary>
        public long NowUploadLength { get { return _NowUploadLength; } set { _NowUploadLength = value; } }

        /// <summary>
        /// 获取或设置过去式的已上传附件或文件夹大小
        /// </summary>
        public long PastUploadLength { get { return _PastUploadLength; } set {  _PastUploadLength = value; } }

        /// <summary>
        /// 获取或设置是否显示速度
        /// </summary>
        public bool IsDisplaySpeed { get { return _IsDisplaySpeed; } set { _IsDisplaySpeed = value; } }
        #endregion
    }
}
