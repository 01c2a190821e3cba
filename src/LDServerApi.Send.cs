/*
 * Public entry points of the server API. Each Send method packs its arguments into an object array
 * in the order its worker reads them and starts that worker on a thread-pool thread, then returns
 * at once. Results come back only through completion events and the callbacks passed in, never as
 * return values. The upload worker also lives here. For each cached attachment it saves the file,
 * uploads it, creates a share link and builds a download link, reporting each item and then the
 * whole batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.JsonModel;
using ServerHelper.Structs;

namespace ServerHelper
{
    /// <summary>
    /// 接口的发送方法：每个方法在后台线程里运行对应的私有方法，结果由事件和回调通知
    /// </summary>
    public partial class LDServerApi : EventRaiserBase, ILDServerApi
    {
        #region 登录
        /// <summary>
        /// 登录：IsUseCertification 时通过认证服务器
        /// </summary>
        public void SendLogin(string username, string password, PageCode pagecode)
        {
            // The worker is chosen at the moment of the call, so changing IsUseCertification later
            // does not affect a task already started.
            SendTask("SendLogin", IsUseCertification ? new EvritraTask(LoginUseCertification) : new EvritraTask(Login), username, password, pagecode);
        }

        /// <summary>
        /// 登录网页控制台
        /// </summary>
        public void SendLoginWEB(string username, string password, PageCode pagecode)
        {
            SendTask("SendLoginWEB", IsUseCertification ? new EvritraTask(LoginUseCertificationWEB) : new EvritraTask(LoginWEB), username, password, pagecode);
        }

        /// <summary>
        /// These three use EvritraTask2, which takes the PageCode directly instead of an object
        /// array, and they bypass SendTask. Their log lines bracket only the dispatch.
        /// </summary>
        public void SendGetAccountInfo(PageCode pagecode)
        {
            Logger.Debugs("SendGetAccountInfo Begin...");
            EvritraTask2 caller = new EvritraTask2(GetAccountInfo);
            caller.BeginInvoke(pagecode, null, null);
            Logger.Debugs("SendGetAccountInfo End...");
        }

        public void SendGetLinkInfo(PageCode pagecode)
        {
            Logger.Debugs("SendGetLinkInfo Begin...");
            EvritraTask2 caller = new EvritraTask2(GetLinkInfo);
            caller.BeginInvoke(pagecode, null, null);
            Logger.Debugs("SendGetLinkInfo End...");
        }

        public void SendGetUserInfo(PageCode pagecode)
        {
            Logger.Debugs("SendGetUserInfo Begin...");
            EvritraTask2 caller = new EvritraTask2(GetUserInfo);
            caller.BeginInvoke(pagecode, null, null);
            Logger.Debugs("SendGetUserInfo End...");
        }
        #endregion

        #region 目录与分享
        public void SendGetTreeInfo(object obj, string filedir, string content_type, PageCode pagecode)
        {
            SendTask("SendGetTreeInfo", GetTreeInfo, obj, filedir, content_type, pagecode);
        }

        public void SendGetShareInfo(string parentFolderDir, string Filedir, bool is_dir, PageCode pagecode, DateTime validDateTime, object sender = null)
        {
            // sender comes before validDateTime in the array, the reverse of the signature; the
            // array order is what counts.
            SendTask("SendGetShareInfo", GetShareInfo, parentFolderDir, Filedir, is_dir, pagecode, sender, validDateTime);
        }

        public void SendValidateFileSize(string saveToSkyPath, string fileSize, PageCode pagecode, object obj)
        {
            SendTask("SendValidateFileSize", ValidateFileSize, saveToSkyPath, fileSize, pagecode, obj);
        }

        public void SendCreateFolder(string folderpath, PageCode pagecode)
        {
            SendTask("SendCreateFolder", CreateFolder, folderpath, pagecode);
        }

        public void SendRenameFolder(string fromfolderpath, string tofolderpath, PageCode pagecode)
        {
            SendTask("SendRenameFolder", RenameFolder, fromfolderpath, tofolderpath, pagecode);
        }

        public void SendDeleteFolder(string deletepath, PageCode pagecode)
        {
            SendTask("SendDeleteFolder", DeleteFolder, deletepath, pagecode);
        }
        #endregion

        #region 上传
        public void SendUpLoad(List<string> pathList, List<Object> attachmentList, Func<ParamBase, Boolean> saveAttachmentAction, Action<ParamBase> failAction, Action<ParamBase> sucessAction, Action<ParamBase> progressAction, object mailitemObj, string saveToSkyPath, PageCode pagecode)
        {
            SendTask("SendUpLoad", UpLoad, pathList, attachmentList, saveAttachmentAction, failAction, sucessAction, progressAction, mailitemObj, saveToSkyPath, pagecode);
        }

        public void SendOneUpLoad(string attachmentCacheSafePath, string attachmentDisplayName, object attachmentObj, long attachmentSize,
            Func<ParamBase, Boolean> saveAction, Action<ParamBase> failAction, Action<ParamBase> sucessAction, Action<ParamBase> progressAction, object mailItemObj, string saveToSkyPath,
            PageCode pageCode, DateTime validDateTime, Boolean isCreateLink = true)
        {
            // isCreateLink defaults to true and goes last, after validDateTime.
            SendTask("SendOneUpLoad", UploadOne, attachmentCacheSafePath, attachmentDisplayName, attachmentObj, attachmentSize, saveAction, failAction, sucessAction, progressAction, mailItemObj, saveToSkyPath, pageCode, validDateTime, isCreateLink);
        }

        /// <summary>
        /// 上传多个附件到 saveToSkyPath，逐个回调，全部结束后发送一次 UpLoad Complete Event
        /// </summary>
        /// <remarks>
        /// args:
        /// [0]     List&lt;string&gt;   pathList            附件缓存路径（相对 CachePath）
        /// [1]     List&lt;object&gt;   attachmentList      附件对象
        /// [2]     Delegate    saveAttachmentAction
        /// [3]     Action      failAction
        /// [4]     Action      sucessAction
        /// [5]     Action      progressAction
        /// [6]     object      mailitemObj                 邮件对象
        /// [7]     string      saveToSkyPath               保存到网盘的目录
        /// [8]     PageCode    pageCode                    当前页面
        /// </remarks>
        private void UpLoad(params object[] param)
        {
            List<string> pathList = param[0] as List<string>;
            List<object> attachmentList = param[1] as List<object>;
            Func<ParamBase, bool> saveAttachmentAction = param[2] as Func<ParamBase, bool>;
            Action<ParamBase> failAction = param[3] as Action<ParamBase>;
            Action<ParamBase> sucessAction = param[4] as Action<ParamBase>;
            Action<ParamBase> progressAction = param[5] as Action<ParamBase>;
            object mailitemObj = param[6];
            // ToString on param[7] throws if the target folder is null, so a folder is required.
            string saveToSkyPath = param[7].ToString();
            PageCode pageCode = (PageCode)param[8];
            ErrorCode allErrorCode = ErrorCode.Success;
            string result = "";

            Logger.Debugs("UpLoad Begin : 发送附件的上传 ");
            // Creates the cache folder if it is missing and does nothing if it exists, so the save
            // callback always has a place to write.
            Directory.CreateDirectory(CachePath);
            // pathList and attachmentList are read at the same index, so attachmentList must be at
            // least as long. An empty pathList fires the completion event with Success and an
            // empty result.
            for (int index = 0; index < pathList.Count; index++)
            {
                ErrorCode errorCode = ErrorCode.Success;
                string attachmentCachePath = Path.Combine(CachePath, pathList[index]);
                string attachmentDisplayName = Path.GetFileName(attachmentCachePath);
                object attachmentObj = attachmentList[index];
                string mUrl = "";
                string downLoadLinks = "";

                // result is reset for each item, so after the loop it reflects only the last
                // attachment.
                result = "";
                // Each step runs only if the one before it succeeded. The save callback writes the
                // attachment to its cache path, PutFile uploads it and must return exactly
                // "sucess", CreateShareLink returns JSON, and GetLink builds the download link. A
                // failure at any step leaves downLoadLinks empty.
                if (saveAttachmentAction(new SaveParam() { MailitemObj = mailitemObj, AttachmentObj = attachmentObj, AttachmentCachePath = attachmentCachePath }))
                {
                    result = PutFile(attachmentCachePath, saveToSkyPath, attachmentDisplayName, mailitemObj, attachmentObj, ref errorCode, progressAction);
                }
                if (result == "sucess")
                {
                    // The remote path is the folder, a slash and the file name, URL-encoded as one
                    // string; DateTime.MaxValue is passed as the validity time.
                    mUrl = CreateShareLink(URLEncode(saveToSkyPath + "/" + attachmentDisplayName), ref errorCode, DateTime.MaxValue);
                }
                if (mUrl != "")
                {
                    ShareLinkJson shareLinkJson = new JavaScriptSerializer().Deserialize<ShareLinkJson>(mUrl);
                    downLoadLinks = GetLink(shareLinkJson.Code, attachmentDisplayName, shareLinkJson.Password.ToString(), false, false);
                }

                if (downLoadLinks == "")
                {
                    Logger.Debugs("UpLoad Run : 附件上传失败, Enter FailAction : " + attachmentDisplayName);
                    // A protocol error is kept as the batch code and any other failure becomes
                    // FAIL. A later success never resets it, and a later failure overwrites an
                    // earlier one.
                    allErrorCode = errorCode == ErrorCode.ProtocolError ? errorCode : ErrorCode.FAIL;
                    failAction(new FailParam() { MailitemObj = mailitemObj, AttachmentObj = attachmentObj, AttachmentDisplayName = attachmentDisplayName });
                }
                else
                {
                    Logger.Debugs("UpLoad Run : 附件上传成功，获取外链成功，Enter SucessAction : " + attachmentDisplayName);
                    // OutLink carries the raw share-link JSON and DownLoadLink the built link.
                    // AttachmentSize is read from the cached file, which must still exist at this
                    // point.
                    sucessAction(new SucessParam()
                    {
                        Index = index,
                        MailitemObj = mailitemObj,
                        AttachmentObj = attachmentObj,
                        AttachmentDisplayName = attachmentDisplayName,
                        OutLink = mUrl,
                        DownLoadLink = downLoadLinks,
                        AttachmentCacheSafePath = pathList[index],
                        AttachmentSize = new FileInfo(attachmentCachePath).Length
                    });
                }
            }

            // The completion event receives the mail item and the last item's result, plus the
            // original param array so listeners can see the full input.
            object[] outArgs = new object[2] { mailitemObj, result };
            FireEvent(BeginGetUpLoadCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(allErrorCode, null, false, pageCode, outArgs, param));
            Logger.Debugs("UpLoad End : 发送附件的上传 ");
        }
        #endregion

        #region 版本与更新
        public void SendGetVersion(string downUrl, PageCode pagecode)
        {
            SendTask("SendGetVersion", GetVersion, downUrl, pagecode);
        }

        public void SendGetUpdataDll(List<string> downLoadPath, Action<ParamBase> sucessAction, PageCode pagecode)
        {
            SendTask("SendGetUpdataDll", GetUpdataDll, downLoadPath, sucessAction, pagecode);
        }
        #endregion

        /// <summary>
        /// 在后台线程里运行 task，参数按 task 读取的顺序
        /// </summary>
        private void SendTask(string name, EvritraTask task, params object[] param)
        {
            Logger.Debugs(name + " Begin...");
            // BeginInvoke runs the delegate on a thread-pool thread and returns at once. The End
            // log line marks only the dispatch, not the completion of the task.
            task.BeginInvoke(param, null, null);
            Logger.Debugs(name + " End...");
        }
    }
}
