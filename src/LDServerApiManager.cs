using CommonHelper.Def;
using ServerHelper.Def;
using ServerHelper.Enum;
using ServerHelper.JsonModel;
using ServerHelper.Structs;
using System;
using System.Web.Script.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Collections.Generic;
using Newtonsoft;
using System.Linq;
using System.Threading;

namespace ServerHelper
{
    public partial class LDServerApi : EventRaiserBase, ILDServerApi
    {
        /// <summary>
        ///  子线程外发全部附件结束的通知耗时最长的子线程上传真实块文件 异步事件
        /// </summary>
        public event EventHandler<AsyncEventWithDataArgs<ErrorCode>> BeginGetOneUploadThreadCompleteEvent;

        /// <summary>
        ///  发送一个多线程的文件内容
        /// </summary>
        public void SendOneUploadThread(object mainParam, string attachmentCacheSafePath, Dictionary<int, string> attachmentCacheSafePathDic, string attachmentDisplayName, object attachmentObj, long attachmentSize, Func<ParamBase, bool> saveAction, Action<ParamBase> failAction, Action<ParamBase> sucessAction, Action<ParamBase> progressAction, object mailItemObj, string saveToSkyPath, PageCode pageCode, DateTime validDateTime)
        {
            // Runs UploadOneThread on the caller's thread, so this returns once the first blocks'
            // threads are started and the rest are queued, not when the upload ends.
            Logger.Debugs("SendOneUploadThread Begin : 初始化发送附件的多线程异步线程");

            // UploadOneThread reads these values back by index, 0 to 12, so adding or moving an
            // entry means changing both places. mainParam travels separately and is read back as
            // an object[], so any other type reaches the completion event as null.
            object[] param = { attachmentCacheSafePath, attachmentCacheSafePathDic, attachmentDisplayName, attachmentObj, attachmentSize, saveAction, failAction, sucessAction, progressAction, mailItemObj, saveToSkyPath, pageCode, validDateTime };
            Logger.Debugs("SendOneUploadThread Run : 发送附件的多线程异步线程开始");
            UploadOneThread(mainParam, param);

            Logger.Debugs("SendOneUploadThread End : 初始化发送附件的多线程异步线程");

        }
        /// <summary>
        /// 根据整个文件缓存路径取消文件多线程子线程 
        /// </summary>
        public void SendCancleThreadByAttachmentCacheSafePath(string attachmentCacheSafePath)
        {
            Logger.Debugs("SendCancleThreadByAttachmentCacheSafePath Begin : 取消多线程的异步线程");
            //参数值
            EvritraTask caller = new EvritraTask(CancleThreadByAttachmentCacheSafePath);
            object[] param = { attachmentCacheSafePath };
            Logger.Debugs("SendCancleThreadByAttachmentCacheSafePath Run : 取消多线程的异步线程");
            // BeginInvoke runs the cancel on a thread-pool thread and returns at once; no callback
            // is passed, so the caller gets no signal when the cancel has finished.
            caller.BeginInvoke(param, null, null);

            Logger.Debugs("SendCancleThreadByAttachmentCacheSafePath End : 取消多线程的异步线程");
        }
        /// <summary>
        /// 根据文件缓存路径取消文件多线程子线程
        /// </summary>
        void CancleThreadByAttachmentCacheSafePath(object[] param)
        {
            // The single argument is the whole file's cache path, which is the key shared by all
            // three dictionaries.
            string attachmentCachePath = param[0] as string;

            // Null when no threads were registered for this path; the first try then ends in its
            // catch, and the two later blocks still run.
            OneThreadAttachment oneThreadAttachment = FindAttachmentThreadDicByAllCacheSafePath(attachmentCachePath);
            try
            {
                // Threads are taken from the end of the list, so RemoveAt never shifts the entries
                // still to be visited.
                while (oneThreadAttachment.ThreadBlockAttachmentList.Count > 0)
                {

                    int blockIndex = oneThreadAttachment.ThreadBlockAttachmentList.Count - 1;
                    BlockThreadAttachment blockOneAttachment = oneThreadAttachment.ThreadBlockAttachmentList[blockIndex];
                    if (blockOneAttachment != null)
                    {
                        // Abort raises ThreadAbortException in the block thread, and Join waits
                        // for that thread to end, so the entry is removed only after its thread
                        // has stopped.
                        oneThreadAttachment.ThreadBlockAttachmentList[blockIndex].BlockThread.Abort();
                        oneThreadAttachment.ThreadBlockAttachmentList[blockIndex].BlockThread.Join();
                        System.GC.Collect();
                        oneThreadAttachment.ThreadBlockAttachmentList.RemoveAt(blockIndex);
                    }
                }
                // Once all threads are gone, the file's thread record is dropped, so a later
                // upload with the same path builds a fresh one with a new AttachmentCount.
                if (AttachmentThreadDic.Keys.Contains(attachmentCachePath))
                {
                    AttachmentThreadDic.Remove(attachmentCachePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Debugs("CancleThreadByAttachmentCacheSafePath AttachmentThreadDic EX...");
                Logger.Debugs(ex);
            }

            // Each cleanup has its own try, so an exception in one dictionary does not keep the
            // others from being cleared.
            try
            {
                // The loop bound only limits repetition: the key check removes the file's queued
                // blocks on the first pass, and later passes find nothing.
                for (int i = CacheOneAttachementDic.Count - 1; i >= 0; i--)
                {
                    if (CacheOneAttachementDic.Keys.Contains(attachmentCachePath))
                    {
                        CacheOneAttachementDic[attachmentCachePath].CacheBlockAttachmentList.Clear();
                        CacheOneAttachementDic.Remove(attachmentCachePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debugs("CancleThreadByAttachmentCacheSafePath CacheOneAttachementDic EX...");
                Logger.Debugs(ex);
            }


            try
            {
                // Drops the per-block upload states that PutFileThread counts when it decides
                // whether the whole file is complete.
                for (int i = OneAttachmentDic.Count - 1; i >= 0; i--)
                {
                    if (OneAttachmentDic.Keys.Contains(attachmentCachePath))
                    {
                        OneAttachmentDic[attachmentCachePath].BlockAttachmentList.Clear();
                        OneAttachmentDic.Remove(attachmentCachePath);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Debugs("CancleThreadByAttachmentCacheSafePath OneAttachmentDic EX...");
                Logger.Debugs(ex);
            }
        }

        #region  外发多线程外发文件内容
        /// <summary>
        /// 发送附件的多线程异步线程
        /// </summary>
        public void UploadOneThread(object mainParam, object[] param)
        {
            // Values are unpacked in the index order SendOneUploadThread builds. The casts at
            // indices 4, 11 and 12 throw if a value of another type sits there, while the as-casts
            // give null.
            string attachmentCacheSafePath = param[0] as string;
            Dictionary<int, string> attachmentCacheSafePathDic = param[1] as Dictionary<int, string>;
            string attachmentDisplayName = param[2] as string;
            object attachmentObj = param[3];
            long attachmentSize = (long)param[4];
            Func<ParamBase, bool> saveAction = param[5] as Func<ParamBase, bool>;
            Action<ParamBase> failAction = param[6] as Action<ParamBase>;
            Action<ParamBase> sucessAction = param[7] as Action<ParamBase>;
            Action<ParamBase> progressAction = param[8] as Action<ParamBase>;
            object mailItemObj = param[9];
            // ToString throws when no path is given, so saveToSkyPath must be non-null.
            string saveToSkyPath = param[10].ToString();
            PageCode pageCode = (PageCode)param[11];
            DateTime validDateTime = (DateTime)param[12];

            // One UploadFileJson per block, keyed by the block's cache path and shared by
            // reference with every block thread. PutFileThread fills each block's entry and later
            // reads all of them in insertion order to build the commit list, so blocks must be
            // added in index order.
            Dictionary<string, UploadFileJson> singleUploadFileJsonDic = new Dictionary<string, UploadFileJson>();
            // attachmentCacheSafePathDic must hold the keys 0 to Count-1, because it is read by
            // index here and a gap throws KeyNotFoundException.
            for (int jindex = 0; jindex < attachmentCacheSafePathDic.Count; jindex++)
            {
                // Looked up on every pass, but only the first pass creates the file's record;
                // later passes reuse it.
                OneAttachment oneAttachment = FindOneAttachmentDicByCacheSafePath(attachmentCacheSafePath);
                if (oneAttachment == null)
                {
                    oneAttachment = new OneAttachment()
                    {
                        BlockAttachmentList = new List<BlockAttachment>()
                    };
                    OneAttachmentDic.Add(attachmentCacheSafePath, oneAttachment);
                }
                // Each block gets a BlockAttachment whose UploadState PutFileThread later sets to
                // SUCESS; these states decide when the file is complete.
                BlockAttachment blockAttachment = FindOneAttachmentBySingleCacheSafePath(attachmentCacheSafePathDic[jindex], oneAttachment);
                if (blockAttachment == null)
                {
                    blockAttachment = new BlockAttachment()
                    {
                        SingleAttachmentCacheSafePath = attachmentCacheSafePathDic[jindex],
                        UploadIdList = new List<string>()
                    };
                    oneAttachment.BlockAttachmentList.Add(blockAttachment);
                }
                // Add throws ArgumentException if two indices carry the same block path, which
                // ends the loop while the threads started before it keep running.
                singleUploadFileJsonDic.Add(attachmentCacheSafePathDic[jindex], new UploadFileJson());
                // Worked case: with MaxThreadCount 3 and five blocks, indices 0, 1 and 2 start
                // threads now, and indices 3 and 4 go to the waiting queue to be started one by
                // one as running blocks finish.
                if (jindex < MaxThreadCount)
                {
                    OneThreadAttachment oneThreadAttachment = FindAttachmentThreadDicByAllCacheSafePath(attachmentCacheSafePath);
                    if (oneThreadAttachment == null)
                    {
                        // AttachmentCount is the total number of blocks, queued ones included.
                        // PutFileThread compares the finished blocks against it, so it comes from
                        // the whole dictionary and not from MaxThreadCount.
                        oneThreadAttachment = new OneThreadAttachment()
                        {
                            AttachmentCount = attachmentCacheSafePathDic.Count,
                            ThreadBlockAttachmentList = new List<BlockThreadAttachment>()
                        };
                        AttachmentThreadDic.Add(attachmentCacheSafePath, oneThreadAttachment);
                    }
                    BlockThreadAttachment blockOneAttachment = FindOneThreadAttachmentBySingleCacheSafePath(attachmentCacheSafePathDic[jindex], oneThreadAttachment);
                    if (blockOneAttachment == null)
                    {
                        blockOneAttachment = new BlockThreadAttachment()
                        {
                            SingleAttachmentCacheSafePath = attachmentCacheSafePathDic[jindex],
                            BlockThread = new Thread(BeginUploadThreadContent)
                        };
                        oneThreadAttachment.ThreadBlockAttachmentList.Add(blockOneAttachment);
                    }

                    // BeginUploadThreadContent reads these back by index, 0 to 14, so the order
                    // must match there and in the array rebuilt for queued blocks.
                    object[] blockparam = new object[]
                    {
                        attachmentCacheSafePath,
                        attachmentCacheSafePathDic[jindex],
                        jindex,
                        singleUploadFileJsonDic,
                        attachmentDisplayName,
                        attachmentObj,
                        attachmentSize,
                        saveAction,
                        failAction,
                        sucessAction,
                        progressAction,
                        mailItemObj,
                        saveToSkyPath,
                        pageCode,
                        validDateTime };

                    object[] blockMainparam = new object[] { mainParam, blockparam };
                    // The thread starts while this loop is still adding later blocks to the shared
                    // dictionaries, which is why PutFileThread counts against AttachmentCount
                    // rather than the list size.
                    blockOneAttachment.BlockThread.Start(blockMainparam);

                }
                else
                {
                    // Uses the same lock as the dequeue step and ClearLinkBlockAttachment, so a
                    // block finishing meanwhile cannot read the queue while it is being extended.
                    lock (CacheOneAttachementDic)
                    {
                        CacheOneAttachment cacheOneAttachment = FindCacheOneAttachementDicByCacheSafePath(attachmentCacheSafePath);
                        if (cacheOneAttachment == null)
                        {
                            cacheOneAttachment = new CacheOneAttachment()
                            {
                                CacheBlockAttachmentList = new List<CacheBlockAttachment>()
                            };
                            CacheOneAttachementDic.Add(attachmentCacheSafePath, cacheOneAttachment);
                        }
                        CacheBlockAttachment cacheBlockAttachment = FindCacheOneAttachmentBySingleCacheSafePath(attachmentCacheSafePathDic[jindex], cacheOneAttachment);
                        if (cacheBlockAttachment == null)
                        {
                            // The queued entry keeps only per-block data; the callbacks and other
                            // shared values come from the thread that later dequeues it.
                            cacheBlockAttachment = new CacheBlockAttachment()
                            {
                                AttachmentCacheSafePath = attachmentCacheSafePath,
                                SingleAttachmentCacheSafePath = attachmentCacheSafePathDic[jindex],
                                AttachmentSize = attachmentSize,
                                SingleBlockIndex = jindex,
                                SingleUploadFileJsonDic = singleUploadFileJsonDic,
                                AttachmentDisplayName = attachmentDisplayName,
                                AttachmentObj = attachmentObj
                            };
                            cacheOneAttachment.CacheBlockAttachmentList.Add(cacheBlockAttachment);
                        }
                    }
                }


            }

        }
        /// <summary>
        /// 开始多线程的公共方法
        /// </summary>
        /// <param name="obj"></param>
        public void BeginUploadThreadContent(object obj)
        {
            ErrorCode returnErrorCode = ErrorCode.Success;

            // The argument is the two-element array {mainParam, block values} built by
            // UploadOneThread or by the dequeue step below.
            object[] mainparam = obj as object[];

            // The caller's mainParam, passed unchanged to the completion event and to any block
            // this thread starts; it is null if it was not an object[].
            object[] mainParams = mainparam[0] as object[];
            object[] blockparam = mainparam[1] as object[];
            string attachmentCacheSafePath = blockparam[0] as string;
            string singleAttachmentCacheSafePath = blockparam[1] as string;
            int singleBlockIndex = Convert.ToInt32(blockparam[2]);
            Dictionary<string, UploadFileJson> singleUploadFileJsonDic = blockparam[3] as Dictionary<string, UploadFileJson>;
            string attachmentDisplayName = blockparam[4] as string;
            object attachmentObj = blockparam[5];
            long attachmentSize = (long)blockparam[6];
            Func<ParamBase, bool> saveAction = blockparam[7] as Func<ParamBase, bool>;
            Action<ParamBase> failAction = blockparam[8] as Action<ParamBase>;
            Action<ParamBase> sucessAction = blockparam[9] as Action<ParamBase>;
            Action<ParamBase> progressAction = blockparam[10] as Action<ParamBase>;
            object mailItemObj = blockparam[11];
            string saveToSkyPath = blockparam[12].ToString();
            PageCode pageCode = (PageCode)blockparam[13];
            DateTime validDateTime = (DateTime)blockparam[14];

            // Stays empty when saving the block fails, and that empty value is what the completion
            // event then carries.
            string returnState = "";
            Logger.Debugs("UploadOne Begin : 发送附件的上传 ");

            Logger.Debugs("UpLoad Begin : 发送附件的上传 ");
            // The cache folder is created before saveAction writes, so the callback can assume it
            // exists; CreateDirectory does nothing when the folder is already there.
            Directory.CreateDirectory(CachePath);
            // The block file sits directly under CachePath, and PutFileThread relies on that to
            // map this path back to its key in the shared dictionary.
            string attachmentCachePath = Path.Combine(CachePath, singleAttachmentCacheSafePath);

            SaveThreadParam saveThreadParam = new SaveThreadParam()
            {
                MailitemObj = mailItemObj,
                AttachmentObj = attachmentObj,
                BlockAttachmentCachePath = attachmentCachePath,
                BlockIndex = singleBlockIndex,
                AttachmentSize = attachmentSize,
            };
            Logger.DebugsUpload("MailItem : " + mailItemObj.GetHashCode() + "Attachment : " + attachmentObj.GetHashCode() + "拷贝附件开始 块 : " + attachmentCachePath + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
            // The caller's saveAction writes this block to attachmentCachePath and returns whether
            // it succeeded; on false the upload fails without contacting the server.
            bool blockresult = saveAction(saveThreadParam);

            Logger.DebugsUpload("MailItem : " + mailItemObj.GetHashCode() + "Attachment : " + attachmentObj.GetHashCode() + "拷贝附件开始 块 : " + attachmentCachePath + " ：时间 : " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff"));
            if (blockresult)
            {
                Logger.Debugs("UpLoad Run : 附件保存复制到本地 成功 ");
                Logger.Debugs("UpLoad Run : 附件上传到联想网盘开始 ");
                // Returns AWAIT, FALL or SUCESS as strings. Only the thread that stores the last
                // block can get SUCESS, because PutFileThread commits only then.
                returnState = PutFileThread(attachmentCacheSafePath, attachmentCachePath, singleUploadFileJsonDic, saveToSkyPath, attachmentDisplayName, mailItemObj, attachmentObj, attachmentSize, ref returnErrorCode, progressAction);
                // This block is stored but others are still missing, so the thread starts the next
                // waiting block, if there is one, in its place.
                if (returnState == States.AWAIT.ToString())
                {
                    // Blocks may end at the same moment: the queue is read and taken from under
                    // one lock, so each queued block is started once.
                    lock (CacheOneAttachementDic)
                    {
                        CacheOneAttachment waitAttachment = FindCacheOneAttachementDicByCacheSafePath(attachmentCacheSafePath);

                        if (waitAttachment != null && waitAttachment.CacheBlockAttachmentList.Count > 0)
                        {
                            // Queued blocks start in the order they were queued, and each finished
                            // block starts at most one, so the number of running blocks does not
                            // grow past the first batch.
                            CacheBlockAttachment cacheBlockAttachment = waitAttachment.CacheBlockAttachmentList.First();
                            waitAttachment.CacheBlockAttachmentList.Remove(cacheBlockAttachment);

                            OneThreadAttachment newoneThreadAttachment = FindAttachmentThreadDicByAllCacheSafePath(attachmentCacheSafePath);
                            // A queued block normally has no thread record yet, so one is created
                            // here and added to the list that the cancel and cleanup paths abort.
                            BlockThreadAttachment blockOneAttachment = FindOneThreadAttachmentBySingleCacheSafePath(cacheBlockAttachment.SingleAttachmentCacheSafePath, newoneThreadAttachment);
                            if (blockOneAttachment == null)
                            {
                                blockOneAttachment = new BlockThreadAttachment()
                                {
                                    SingleAttachmentCacheSafePath = cacheBlockAttachment.SingleAttachmentCacheSafePath,
                                    BlockThread = new Thread(BeginUploadThreadContent)
                                };
                                newoneThreadAttachment.ThreadBlockAttachmentList.Add(blockOneAttachment);
                            }

                            // Same 15-value layout as in UploadOneThread. The per-block values
                            // come from the queued entry and the shared ones from this thread's
                            // own arguments, which are the same for every block of one
                            // UploadOneThread call.
                            object[] newblockparam = new object[]
                            {
                            cacheBlockAttachment.AttachmentCacheSafePath,
                            cacheBlockAttachment.SingleAttachmentCacheSafePath,
                            cacheBlockAttachment.SingleBlockIndex,
                            cacheBlockAttachment.SingleUploadFileJsonDic,
                            cacheBlockAttachment.AttachmentDisplayName,
                            cacheBlockAttachment.AttachmentObj,
                            cacheBlockAttachment.AttachmentSize,
                            saveAction,
                            failAction,
                            sucessAction,
                            progressAction,
                            mailItemObj,
                            saveToSkyPath,
                            pageCode,
                            validDateTime };

                            object[] newblockMainparam = new object[] { mainParams, newblockparam };
                       
                            blockOneAttachment.BlockThread.Start(newblockMainparam);
                        }
                    }
                    // No completion event is raised for an AWAIT block; the event comes from each
                    // thread that fails and from the thread that stores the last block.
                    return;
                }
                else if (returnState == States.FALL.ToString())
                {
                    Logger.Debugs("UpLoad Run : 附件上传到联想网盘失败, Enter FailAction ");
                    // A ProtocolError set by the server calls is kept as it is, and every other
                    // failure is reported as FAIL; the same rule repeats in each failure branch
                    // below.
                    if (returnErrorCode != ErrorCode.ProtocolError)
                    {
                        returnErrorCode = ErrorCode.FAIL;
                    }
                    // Clearing before failAction also aborts the file's other block threads and
                    // empties its queue, so no further block of this file starts after this
                    // failure.
                    ClearLinkBlockAttachment(attachmentCacheSafePath);
                    //失败
                    FailParam failParam = new FailParam()
                    {
                        MailitemObj = mailItemObj,
                        AttachmentObj = attachmentObj,
                        AttachmentDisplayName = attachmentDisplayName
                    };
                    failAction(failParam);
                }
                else
                {
                    Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，开始获取外链 ");
                    // Example: saveToSkyPath "/mail" and the name "a b.txt" give "/mail/a b.txt"
                    // before URLEncode. The committed file is addressed by folder and display
                    // name, not by any block path.
                    string targetFilename = URLEncode(saveToSkyPath + "/" + attachmentDisplayName);
                    // 获取外链
                    string OutLink = CreateShareLink(targetFilename, ref returnErrorCode,  validDateTime);
                    // An empty string means the share link could not be created; nothing here
                    // removes the file already committed on the server.
                    if (OutLink == "")
                    {
                        if (returnErrorCode != ErrorCode.ProtocolError)
                        {
                            returnErrorCode = ErrorCode.FAIL;
                        }
                        ClearLinkBlockAttachment(attachmentCacheSafePath);
                        Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，获取外链失败，Enter FailAction ");

                        //失败
                        FailParam failParam = new FailParam()
                        {
                            MailitemObj = mailItemObj,
                            AttachmentObj = attachmentObj,
                            AttachmentDisplayName = attachmentDisplayName
                        };
                        failAction(failParam);

                    }
                    else
                    {
                        JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                        // The share response supplies Code and Password, and both are needed for
                        // the direct link below.
                        ShareLinkJson rsJSON = jsonSerializer.Deserialize<ShareLinkJson>(OutLink);

                        // 获取直链
                        bool preview = false;
                        // preview is false here, so this call asks for the plain download link;
                        // the same variable is reused afterwards to pick the preview kind.
                        string DownLoadLink = GetLink(rsJSON.Code, attachmentDisplayName, rsJSON.Password.ToString(), preview, false);
                        if (DownLoadLink == "")
                        {
                            if (returnErrorCode != ErrorCode.ProtocolError)
                            {
                                returnErrorCode = ErrorCode.FAIL;
                            }
                            ClearLinkBlockAttachment(attachmentCacheSafePath);
                            Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，获取直链失败，Enter FailAction");
                            //失败
                            FailParam failParam = new FailParam()
                            {
                                MailitemObj = mailItemObj,
                                AttachmentObj = attachmentObj,
                                AttachmentDisplayName = attachmentDisplayName
                            };
                            failAction(failParam);
                        }
                        else
                        {



                            Logger.Debugs("UpLoad Run : 附件上传到联想网盘成功，获取外链成功，Enter SucessAction ");

                            // 获取文档，图片预览外链
                            string previewCode = "";
                            string previewLink = "";
                            // Documents are requested with preview true and pictures with preview
                            // false. Any other file leaves previewLink empty, and that is not
                            // treated as a failure.
                            if (IsDocument(attachmentDisplayName, out previewCode))
                            {
                                preview = true;
                                previewLink = GetPreviewDoc(rsJSON.Code, previewCode, preview);
                            }
                            else if (IsPicture(attachmentDisplayName, out previewCode))
                            {
                                preview = false;
                                previewLink = GetPreviewDoc(rsJSON.Code, previewCode, preview);
                            }
                           
                            // Cleared before sucessAction, so the file's entries are gone by the
                            // time the caller sees the result; this thread itself is spared from
                            // the abort inside.
                            ClearLinkBlockAttachment(attachmentCacheSafePath);

                            // AttachmentCacheSafePath carries this thread's block path, from the
                            // block that finished last, not the whole file's path used as the
                            // dictionary key.
                            SucessParam sucessParam = new SucessParam()
                            {
                                MailitemObj = mailItemObj,
                                AttachmentObj = attachmentObj,
                                AttachmentDisplayName = attachmentDisplayName,
                                OutLink = OutLink,
                                DownLoadLink = DownLoadLink,
                                AttachmentCacheSafePath = singleAttachmentCacheSafePath,
                                AttachmentSize = attachmentSize,
                                PreviewLink = previewLink,
                            };
                            sucessAction(sucessParam);
                        }
                    }
                }
            }
            else
            {
                // saveAction failed, so no request was made and returnState stays empty.
                Logger.Debugs("UpLoad Run : 附件保存复制到本地  失败");
                if (returnErrorCode != ErrorCode.ProtocolError)
                {
                    returnErrorCode = ErrorCode.FAIL;
                }
                ClearLinkBlockAttachment(attachmentCacheSafePath);
                FailParam failParam = new FailParam()
                {
                    MailitemObj = mailItemObj,
                    AttachmentObj = attachmentObj,
                    AttachmentDisplayName = attachmentDisplayName
                };


                failAction(failParam);
            }
            // Listeners get the mail item and the raw state string. Both branches below raise the
            // same event with the same arguments, so the outcome is read from the ErrorCode.
            object[] EndThreadResult = { mailItemObj, returnState };
            if (returnErrorCode == ErrorCode.Success)
            {
                Logger.Debugs("UpLoad Run : 附件上传到联想网盘全部成功，获取外链全部成功，发送成功UpLoad Complete Event ");
                // mainParams hands the caller's own context array back together with the result.
                FireEvent(BeginGetOneUploadThreadCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnErrorCode, null, false, pageCode, EndThreadResult, mainParams));
            }
            else
            {
                Logger.Debugs("UpLoad Run : 附件上传到联想网盘全部成功，获取外链全部成功，发送成功UpLoad Complete Event ");
                FireEvent(BeginGetOneUploadThreadCompleteEvent, new AsyncEventWithDataArgs<ErrorCode>(returnErrorCode, null, false, pageCode, EndThreadResult, mainParams));
            }
            Logger.Debugs("UpLoad End : 发送附件受限制的上传 ");
        }
        /// <summary>
        /// 清理所有保存的块的文件
        /// </summary>
        /// <param name="CacheAttachmentSafePath"></param>
        void ClearLinkBlockAttachment(string CacheAttachmentSafePath)
        {
            // Each loop only repeats the same key check, so the key is removed on the first pass;
            // an empty dictionary skips its loop.
            // Under the lock that hands queued blocks on, so no queued block starts while the
            // threads are stopped and the queue is cleared.
            lock (CacheOneAttachementDic)
            {
                for (int i = AttachmentThreadDic.Count - 1; i >= 0; i--)
                {
                    if (AttachmentThreadDic.Keys.Contains(CacheAttachmentSafePath))
                    {
                        // The file's other block threads are stopped, as the cancel path does,
                        // so none goes on uploading untracked once the thread list is cleared.
                        foreach (BlockThreadAttachment blockThreadAttachment in AttachmentThreadDic[CacheAttachmentSafePath].ThreadBlockAttachmentList.Where(x => x.BlockThread != Thread.CurrentThread))
                        {
                            // Abort does not wait; unlike the cancel path there is no Join here,
                            // so an aborted thread may still be unwinding when its entry is
                            // cleared.
                            blockThreadAttachment.BlockThread.Abort();
                        }
                        AttachmentThreadDic[CacheAttachmentSafePath].ThreadBlockAttachmentList.Clear();
                        AttachmentThreadDic.Remove(CacheAttachmentSafePath);
                    }
                }

                for (int i = CacheOneAttachementDic.Count - 1; i >= 0; i--)
                {
                    if (CacheOneAttachementDic.Keys.Contains(CacheAttachmentSafePath))
                    {
                        CacheOneAttachementDic[CacheAttachmentSafePath].CacheBlockAttachmentList.Clear();
                        CacheOneAttachementDic.Remove(CacheAttachmentSafePath);
                    }
                }
            }

            // The per-block states go last; after this, a repeat upload with the same path starts
            // counting finished blocks from zero.
            for (int i = OneAttachmentDic.Count - 1; i >= 0; i--)
            {
                if (OneAttachmentDic.Keys.Contains(CacheAttachmentSafePath))
                {
                    OneAttachmentDic[CacheAttachmentSafePath].BlockAttachmentList.Clear();
                    OneAttachmentDic.Remove(CacheAttachmentSafePath);
                }
            }
        }
        #region 查找块信息
        /// <summary>
        /// 根据整个文件缓存路径查找多块线程对应的附件信息
        /// </summary>
        OneAttachment FindOneAttachmentDicByCacheSafePath(string attachmentCacheSafePath)
        {
            OneAttachment oneAttachment;
            // Returns null instead of throwing when the path has no entry, and callers use that
            // null to decide whether to create one.
            return OneAttachmentDic.TryGetValue(attachmentCacheSafePath, out oneAttachment) ? oneAttachment : null;
        }

        /// <summary>
        /// 根据块缓存路径查找附件块信息
        /// </summary>
        BlockAttachment FindOneAttachmentBySingleCacheSafePath(string singleAttachmentCacheSafePath, OneAttachment oneAttachment)
        {
            // oneAttachment must be non-null; Find returns the first block with this path, or
            // null.
            return oneAttachment.BlockAttachmentList.Find(x => x.SingleAttachmentCacheSafePath == singleAttachmentCacheSafePath);
        }

        /// <summary>
        /// 根据整个文件缓存路径查找附件的线程信息
        /// </summary>
        OneThreadAttachment FindAttachmentThreadDicByAllCacheSafePath(string attachmentCacheSafePath)
        {
            OneThreadAttachment oneThreadAttachment;
            // Null when no thread was registered for the file or its entries were already cleared.
            return AttachmentThreadDic.TryGetValue(attachmentCacheSafePath, out oneThreadAttachment) ? oneThreadAttachment : null;
        }

        /// <summary>
        /// 根据块缓存路径查找块的线程信息
        /// </summary>
        BlockThreadAttachment FindOneThreadAttachmentBySingleCacheSafePath(string singleAttachmentCacheSafePath, OneThreadAttachment oneThreadAttachment)
        {
            // The record passed in must be non-null; a null result means this block has no thread
            // yet.
            return oneThreadAttachment.ThreadBlockAttachmentList.Find(x => x.SingleAttachmentCacheSafePath == singleAttachmentCacheSafePath);
        }

        /// <summary>
        /// 根据整个文件缓存路径查找等待中的块
        /// </summary>
        CacheOneAttachment FindCacheOneAttachementDicByCacheSafePath(string attachmentCacheSafePath)
        {
            CacheOneAttachment cacheOneAttachment;
            // Null means no block of this file is waiting; both callers read it under the
            // CacheOneAttachementDic lock.
            return CacheOneAttachementDic.TryGetValue(attachmentCacheSafePath, out cacheOneAttachment) ? cacheOneAttachment : null;
        }

        /// <summary>
        /// 根据块缓存路径查找等待中的块信息
        /// </summary>
        CacheBlockAttachment FindCacheOneAttachmentBySingleCacheSafePath(string singleAttachmentCacheSafePath, CacheOneAttachment cacheOneAttachment)
        {
            // Finds a queued block by its path, so the same block is not queued twice.
            return cacheOneAttachment.CacheBlockAttachmentList.Find(x => x.SingleAttachmentCacheSafePath == singleAttachmentCacheSafePath);
        }
        #endregion

        /// <summary>
        /// 上传一块：失败返回 FALL；本块存好而文件还有块未完返回 AWAIT；完成最后一块的线程提交整个文件，成功返回 SUCESS
        /// </summary>
        private string PutFileThread(string attachmentCacheSafePath, string attachmentCachePath, Dictionary<string, UploadFileJson> singleUploadFileJsonDic, string saveToSkyPath, string attachmentDisplayName, object mailitemObj, object attachmentObj, long attachmentSize, ref ErrorCode errorCode, Action<ParamBase> progressAction = null)
        {
            Logger.Debugs("PutFileThread Begin : 网盘上传附件块 " + attachmentCachePath);
            try
            {
                // The content host is fetched for each block, and an empty answer fails the block
                // before any file is read.
                string content_host_address = this.GetHostContentAddress();
                if (content_host_address == "")
                {
                    errorCode = ErrorCode.FAIL;
                    Logger.Debugs(" GetHostContentAddress: hostcontent is null");
                    return States.FALL.ToString();
                }
                // HOST_CONTENT is shared by all threads, so each block overwrites it with the
                // address it has just fetched.
                HOST_CONTENT = content_host_address;

                // The whole block is read into memory; its SHA-256 is stored as Needed_block and
                // later goes into the commit list.
                byte[] buffer = File.ReadAllBytes(attachmentCachePath);
                // Finds the block's key by rebuilding Path.Combine(CachePath, key) for each key.
                // First throws if none matches, and the catch turns that into FALL.
                string singleAttachmentCacheSafePath = singleUploadFileJsonDic.Keys.First(key => Path.Combine(CachePath, key) == attachmentCachePath);
                UploadFileJson uploadFileJson = singleUploadFileJsonDic[singleAttachmentCacheSafePath];
                uploadFileJson.Needed_block = toSha256(buffer);
                uploadFileJson.AttachmentDisplayName = attachmentDisplayName;
                uploadFileJson.SaveToSkyPath = saveToSkyPath;
                uploadFileJson.AttachmentSize = attachmentSize;
                uploadFileJson.BeginTime = DateTime.Now;
                uploadFileJson.BeforeTime = DateTime.Now;

                // GetFileHashCode sets CurrentStates. NOEXIST leads to uploading the bytes, FALL
                // ends the block, and any other state counts the block as stored without sending
                // data.
                this.GetFileHashCode(uploadFileJson, ref errorCode, 10);
                if (uploadFileJson.CurrentStates == States.NOEXIST)
                {
                    // CurrentStates is checked again after the upload, so a failed upload is
                    // caught by the test below.
                    UploadFileHashCode(uploadFileJson, buffer, attachmentDisplayName, mailitemObj, attachmentObj, ref errorCode, progressAction, 100);
                }
                if (uploadFileJson.CurrentStates == States.FALL)
                {
                    Logger.Debugs("PutFileThread Run : 上传块失败");
                    return States.FALL.ToString();
                }

                // 块的完成数与附件总块数比较：块还在陆续加入字典，字典当前的大小不可用
                lock (OneAttachmentDic)
                {
                    OneAttachment oneAttachment = FindOneAttachmentDicByCacheSafePath(attachmentCacheSafePath);
                    BlockAttachment blockAttachment = FindOneAttachmentBySingleCacheSafePath(singleAttachmentCacheSafePath, oneAttachment);
                    // Marking and counting happen under one lock, so the thread that marks the
                    // last missing block is the one that goes on to commit.
                    blockAttachment.UploadState = States.SUCESS;
                    blockAttachment.UploadIdList.Add(uploadFileJson.Upload_id);
                    // Worked case: with five blocks, three marked SUCESS including this one gives
                    // 3 < 5 and AWAIT; when the fifth is marked, 5 < 5 is false and this thread
                    // commits.
                    if (oneAttachment.BlockAttachmentList.Count(x => x.UploadState == States.SUCESS) < FindAttachmentThreadDicByAllCacheSafePath(attachmentCacheSafePath).AttachmentCount)
                    {
                        Logger.Debugs("PutFileThread End : 块上传成功，等待其他块");
                        return States.AWAIT.ToString();
                    }
                }

                // 字典的插入顺序即块的顺序
                UploadFileJson commitFileJson = new UploadFileJson()
                {
                    Needed_block_list = singleUploadFileJsonDic.Values.Select(x => x.Needed_block).ToList(),
                    AttachmentSize = attachmentSize,
                    SaveToSkyPath = saveToSkyPath,
                    AttachmentDisplayName = attachmentDisplayName
                };
                Logger.Debugs("PutFileThread Run : 全部块上传成功，开始提交所有的HashCode");
                // Commits the ordered hash list as one file under saveToSkyPath and the display
                // name; the commit's CurrentStates decides the result.
                this.CommitFileHashCode(commitFileJson, ref errorCode, 100);
                Logger.Debugs("PutFileThread End : 提交 " + commitFileJson.CurrentStates);
                // Any commit state other than SUCESS is reported as FALL, so callers only ever see
                // AWAIT, FALL or SUCESS.
                return commitFileJson.CurrentStates == States.SUCESS ? States.SUCESS.ToString() : States.FALL.ToString();
            }
            catch (Exception ex)
            {
                // Any exception, file read errors included, fails the block with FAIL; the caller
                // then clears the file's entries and calls failAction.
                errorCode = ErrorCode.FAIL;
                Logger.Debugs("PutFileThread Ex...");
                Logger.Debugs(ex);
                return States.FALL.ToString();
            }
        }
        #endregion
    }
}
