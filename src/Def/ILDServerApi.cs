/*
 * Contract for a client of a cloud-drive server: login, account and user lookups, folder listing
 * and changes, share links, uploads (batch, single and threaded), usage notes, version checks and
 * DLL updates. Every Send method returns void, so outcomes arrive later through the events
 * declared here or through the ParamBase callbacks passed in. The two hash methods at the end are
 * the only calls that return a value directly; they also report status through a ref ErrorCode.
 */
using ServerHelper.Enum;
using ServerHelper.Structs;
using System;
using System.Collections.Generic;

namespace ServerHelper.Def
{
    /// <summary>
    /// Handlers should be attached before the Send call whose result they wait for, because a C#
    /// event raised with no subscribers reaches no one.
    /// </summary>
    public interface ILDServerApi
    {
        #region 登录接口

        /// <summary>
        /// Every event uses AsyncEventWithDataArgs&lt;ErrorCode&gt;, so Data holds only the status
        /// code; a handler compares it with ErrorCode.Success first and reads any further result
        /// from AppData, Param or the base UserState.
        /// </summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetLoginCompleteEvent;

        /// <summary>上传成功</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetUpLoadCompleteEvent;
        /// <summary>上传成功</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetOneUploadCompleteEvent;
        /// <summary>获取账户信息的接口回调函数</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetAccountInfoCompleteEvent;
        /// <summary>获取用户信息的回调函数</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetUserInfoCompleteEvent;
        /// <summary>验证链接的回调函数</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetLinkInfoCompleteEvent;
        /// <summary>获取分享链接的回调函数</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetShareLinkCompleteEvent;
        /// <summary>获取目录列表的回调函数</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetTreeInfoCompleteEvent;
        /// <summary>
        ///验证文件大小
        /// </summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetValidateFileSizeCompleteEvent;
        /// <summary>获取新建目录的回调函数</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetCreateFolderCompleteEvent;
        /// <summary>重命名目录</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetRenameFloderCompleteEvent;
        /// <summary>删除文件目录的回调函数</summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetDeleteFolderCompleteEvent;

        /// <summary>
        /// Both carry only an ErrorCode as Data; SendGetUpdataDll also takes a sucessAction, so
        /// success can be observed either through this event or through that callback.
        /// </summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetVersionCompleteEvent;
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetUpdataDllCompleteEvent;

       
        /// <summary>
        /// Threaded uploads are started with a single cache path plus a dictionary of int to cache
        /// paths, and SendCancleThreadByAttachmentCacheSafePath identifies the upload to stop by a
        /// cache path string alone, so callers should pass the same string used when the upload was
        /// started.
        /// </summary>
        event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetOneUploadThreadCompleteEvent;
        


        #endregion


        #region 登录
        /// <summary>登录,推出时也用这个接口，logoff变为1时退出登录</summary>
        /// <param name="username">邮箱名</param>
        /// <param name="password">密码</param>
        /// <param name="pagecode">登录界面编号</param>
        void SendLogin(string username, string password, PageCode pagecode);


        ///// <summary>
        ///// 强制下线
        ///// </summary>
        void SendLoginWEB(string username, string password, PageCode pagecode);
        
        /// <summary>展示该账户的所有信息，如账户信息，个人信息等</summary>
        void SendGetAccountInfo(PageCode pagecode);

        ///// <summary>
        ///// 验证链接是否有效
        ///// </summary>
        ///// <param name="pagecode"></param>
        void SendGetLinkInfo(PageCode pagecode);
        ///// <summary>获取用户信息列表</summary>
        void SendGetUserInfo(PageCode pagecode);

        #endregion


        /// <summary>
        /// filedir and content_type are plain strings and obj is typed object, so this signature
        /// imposes no format or type on them; the listing is not returned and has to be read from
        /// the completion event's arguments.
        /// </summary>
        void SendGetTreeInfo(object obj, string filedir, string content_type, PageCode pagecode);

        /// <summary>获取分享链接列表</summary>
        /// <param name="parentFolderDir">父文件夹名</param>
        /// <param name="Filedir">文件名</param>

        /// <param name="validDateTime">链接有效期</param>

        void SendGetShareInfo(string parentFolderDir, string Filedir, bool is_dir, PageCode pagecode, DateTime validDateTime, object sender = null);

        ///<summary>验证文件大小
        /// </summary>
        /// <param name="saveToSkyPath">保存的文件目录</param>
        /// <param name="fileSize">文件大小</param>
        /// <param name="pagecode"></param>
        /// <param name="obj"></param>
        void SendValidateFileSize(string saveToSkyPath, string fileSize, PageCode pagecode, object obj);
        ///// <summary>新建文件夹</summary>
        void SendCreateFolder(string folderpath, PageCode pagecode);
        ///// <summary>修改文件夹名</summary>
        void SendRenameFolder(string fromfolderpath, string tofolderpath, PageCode pagecode);
        ///// <summary>删除文件夹</summary>
        void SendDeleteFolder(string deletepath, PageCode pagecode);
        ///// <summary>上传附件</summary>
        /// <param name="saveToSkyPath">保存到网盘的目录</param>
        /// <param name="mailitemObj">邮件对象</param>
        /// <param name="saveAttachmentAction">回调：保存附件 返回值：成功（true）或 失败（false）</param>
        /// <param name="failAction">回调：失败后等等，如界面提示</param>
        /// <param name="sucessAction">回调：成功后操作，如界面提示</param>
        /// <param name="progressAction">回调：进度条</param>
        void SendUpLoad(List<string>pathList,List<Object> attachmentList, Func<ParamBase, Boolean> saveAttachmentAction, Action<ParamBase> failAction, Action<ParamBase> sucessAction, Action<ParamBase> progressAction, object mailitemObj, string saveToSkyPath, PageCode pagecode);
        /// <summary>上传附件</summary>
        void SendOneUpLoad( string attachmentCacheSafePath, string attachmentDisplayName, object attachmentObj, long attachmentSize,
       Func<ParamBase, Boolean> saveAction, Action<ParamBase> failAction, Action<ParamBase> sucessAction, Action<ParamBase> progressAction, object mailItemObj, string saveToSkyPath,
            PageCode pageCode, DateTime validDateTime, Boolean isCreateLink = true);

        #region 上传 多线程
        /// <summary>
        /// 上传附件：多线程
        /// </summary>
        /// <param name="mainParam">主线程回调传参</param>
        /// <param name="attachmentCacheSafePath"></param>
        /// <param name="attachmentDisplayName"></param>
        /// <param name="attachmentObj"></param>
        /// <param name="attachmentSize"></param>
        /// <param name="saveAction"></param>
        /// <param name="failAction"></param>
        /// <param name="sucessAction"></param>
        /// <param name="progressAction"></param>
        /// <param name="mailItemObj"></param>
        /// <param name="saveToSkyPath"></param>
        /// <param name="pageCode"></param>
        /// <param name="validDateTime"></param>
        void SendOneUploadThread(object mainParam, string attachmentCacheSafePath, Dictionary<int, string> attachmentCacheSafePathDic, string attachmentDisplayName, object attachmentObj, long attachmentSize,
     Func<ParamBase, Boolean> saveAction, Action<ParamBase> failAction, Action<ParamBase> sucessAction, Action<ParamBase> progressAction, object mailItemObj, string saveToSkyPath,
            PageCode pageCode, DateTime validDateTime);

        /// <summary>
        /// 停止该附件的线程：退出时使用
        /// </summary>
        /// <param name="attachmentCacheSafePath"></param>
        void SendCancleThreadByAttachmentCacheSafePath(string attachmentCacheSafePath); 
        #endregion


        /// <summary>
        /// The Category, ActionName and Content values supplied by the Categorys, ActionNames and
        /// Contents classes are already URL-encoded, so a query string built from them must not
        /// encode them a second time.
        /// </summary>
        void SendNoteUserAction(NoteUserBase noteuserbase);
        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <param name="downUrl"></param>
        /// <param name="pagecode"></param>
        void SendGetVersion(string downUrl, PageCode pagecode);
        /// <summary>
        /// 更新Dll文件
        /// </summary>
        /// <param name="downLoadPath"></param>
        /// <param name="sucessAction"></param>
        /// <param name="pagecode"></param>
        void SendGetUpdataDll(List<string> downLoadPath, Action<ParamBase> sucessAction, PageCode pagecode);

        /// <summary>
        /// Returns the hash as a string and writes the status into errorcode; because the parameter
        /// is ref, the caller's variable must be assigned before the call, for example to
        /// ErrorCode.Success. TryTimes is 10 when omitted.
        /// </summary>
        String GetFileHashCode(ServerHelper.JsonModel.UploadFileJson uploadfilejson, ref ErrorCode errorcode, int TryTimes = 10);
        /// <summary>
        /// The whole file is passed as one byte array, so its full content is held in memory for
        /// the duration of the call; progressAction may be left null, and TryTimes again defaults
        /// to 10.
        /// </summary>
        String UploadFileHashCode(JsonModel.UploadFileJson uploadfilejson, byte[] fileContent, string attachmentdisplayname, object mailitemobj, object attachmentobj, ref ErrorCode errorcode, Action<ParamBase> progressAction = null, int TryTimes = 10);
    }

}
