/*
 * Result codes used as Data in the server API's completion events and through its ref parameters.
 * The members before FAIL follow the names and order of System.Net.WebExceptionStatus and are
 * numbered implicitly from Success at 0 to RequestProhibitedByProxy at 20, so default(ErrorCode)
 * is Success.
 */
namespace ServerHelper.Enum
{
    public enum ErrorCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success,

        #region
        // Summary:
        //     名称解析错误。
        NameResolutionFailure,
        //
        // Summary:
        //     无连接。
        ConnectFailure,
        //
        // Summary:
        //     接收时没有响应。
        ReceiveFailure,
        //
        // Summary:
        //     发送时没有响应。
        SendFailure,
        //
        // Summary:
        //     管道中止。
        PipelineFailure,
        //
        // Summary:
        //     请求被取消，调用 System.Net.HttpWebRequest.Abort()，或发生未分类的错误。
        RequestCanceled,
        //
        // Summary:
        //     接收服务器响应时出现协议错误。
        ProtocolError,
        //
        // Summary:
        //     连接意外关闭。
        ConnectionClosed,
        //
        // Summary:
        //     服务器证书的不被信任。
        TrustFailure,
        //
        // Summary:
        //     建立 SSL 或 Transport 层安全 (TLS) 之间客户端和服务器上的协议。
        SecureChannelFailure,
        //
        // Summary:
        //     服务器响应不是有效的 HTTP 响应。
        ServerProtocolViolation,
        //
        // Summary:
        //     指定 Keep-alive 的连接被意外关闭。
        KeepAliveFailure,
        //
        // Summary:
        //     内部异步请求挂起。
        Pending,
        //
        // Summary:
        //     在超时期限内未收到响应。
        Timeout,
        //
        // Summary:
        //     ProxyNameResolutionFailure 代理名称解析失败。
        ProxyNameResolutionFailure,
        //
        // Summary:
        //     发生了未知错误。
        UnknownError,
        //
        // Summary:
        //     超出的消息的最大长度。
        MessageLengthLimitExceeded,
        //
        // Summary:
        //     在缓存中找不到条目。
        CacheEntryNotFound,
        //
        // Summary:
        //     缓存策略不允许该请求。
        RequestProhibitedByCachePolicy,
        //
        // Summary:
        //     代理服务器阻止了该请求。
        RequestProhibitedByProxy,
        #endregion

        /// <summary>
        /// 失败
        /// </summary>
        FAIL,
        /// <summary>
        /// FAIL is 21, CertificationErrorJsonFail is 22 and ServerAddressError is 23; inserting or
        /// reordering members shifts these numbers, which affects any code that casts integers to
        /// this type or compares codes by value.
        /// </summary>
        CertificationErrorJsonFail,
        ServerAddressError
    }
}
