/*
 * Tracks one file upload. Upload_id and Needed_block are the only members marked DataMember, so
 * they alone come from or go to JSON; the block list, sizes, times, state, display name and target
 * folder are local bookkeeping that a serializer honoring DataContract ignores. GetFileHashCode
 * and UploadFileHashCode both take an instance of this type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ServerHelper.JsonModel
{
    [DataContract]
    public class UploadFileJson
    {
        #region private
        private string _upload_id;
        private string _needed_block;
        /// <summary>
        /// Starts as an empty list rather than null, so callers can Add without a check; the public
        /// setter can still replace it with null.
        /// </summary>
        private List<string> needed_block_list = new List<string>();
        private long _AttachmentSize;
        private long _uploadFileSize;
        /// <summary>
        /// Both times are DateTime.MinValue until assigned.
        /// </summary>
        private DateTime _beginTime;
        private DateTime _BeforeTime;
        /// <summary>
        /// A new instance starts in States.SUCESS until the upload code changes it.
        /// </summary>
        private States _currentStates = States.SUCESS;
        private string _AttachmentDisplayName;
        private string _SaveToSkyPath;
        #endregion
        /// <summary>
        /// 上传返回的upload_id
        /// </summary>
        [DataMember(Name = "upload_id")]
        public string Upload_id
        {
            get { return _upload_id; }
            set { _upload_id = value; }
        }
        /// <summary>
        /// 上传的块
        /// </summary>
        [DataMember(Name = "needed_block")]
        public string Needed_block
        {
            get { return _needed_block; }
            set { _needed_block = value; }
        }
        /// <summary>
        /// 上传的块
        /// </summary>

        public List<string> Needed_block_list
        {
            get { return needed_block_list; }
            set { needed_block_list = value; }
        }

        /// <summary>
        /// 上传文件的大小
        /// </summary>
        public long AttachmentSize
        {
            get { return _AttachmentSize; }
            set { _AttachmentSize = value; }
        }

        /// <summary>
        /// Stored separately from AttachmentSize; nothing here links the two values, so each has to
        /// be set by its caller.
        /// </summary>
        public long UploadFileSize
        {
            get { return _uploadFileSize; }
            set { _uploadFileSize = value; }
        }
        /// <summary>
        /// 上传文件的开始时间
        /// </summary>
        public DateTime BeginTime
        {
            get { return _beginTime; }
            set { _beginTime = value; }
        }
        /// <summary>
        /// 上传文件的上一次通知时间
        /// </summary>
        public DateTime BeforeTime
        {
            get { return _BeforeTime; }
            set { _BeforeTime = value; }
        }
        /// <summary>
        /// 记录上传文件的状态
        /// </summary>
        public States CurrentStates
        {
            get { return _currentStates; }
            set { _currentStates = value; }
        }

        public string AttachmentDisplayName
        {
            get { return _AttachmentDisplayName; }
            set { _AttachmentDisplayName = value; }
        }
        /// <summary>
        ///  保存到网盘的目录
        /// </summary>
        public string SaveToSkyPath
        {
            get { return _SaveToSkyPath; }
            set { _SaveToSkyPath = value; }
        }

    }
}
