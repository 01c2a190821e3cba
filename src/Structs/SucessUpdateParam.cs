namespace ServerHelper.Structs
{
    /// <summary>
    /// 成功后更新参数
    /// </summary>
    public class SucessUpdateParam:ParamBase
    {
        #region 成员方法

        /// <summary> 上传成功的文件夹个数 </summary>
        private int _SucessCount;
        #endregion
        #region 成员属性、访问器、修改器

        /// <summary>
        /// 获取或设置上传成功的文件夹个数
        /// </summary>
        public int SucessCount { get { return _SucessCount; } set { _SucessCount = value; } }
        #endregion
    }
}
