using System;

namespace CommonHelper.Def
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILogger
    {
        /// <summary>调试日志</summary>
        void Debugs(string message);

        /// <summary>调试日志：异常</summary>
        void Debugs(Exception exception);

        /// <summary>上传日志</summary>
        void DebugsUpload(string message);

        /// <summary>上传日志：分块细节</summary>
        void DebugsUploadLittle(string message);
    }
}
