/*
 * Answers permission questions against LD_PRIVILEGE bit masks: each method ANDs the mask held by
 * an item with one flag and reports whether every bit of that flag is present. The move and copy
 * checks require their flag on both the source and the destination.
 */
namespace ServerHelper.Enum
{
    public class CLDPrivilege
    {
        /// <summary>
        /// Also works for multi-bit flags: with priv LP_SYNC_UPLOAD (0x22) and dstPriv 0x02, the
        /// AND gives 0x02, not 0x22, so the result is false; when priv is 0 the result is always
        /// true.
        /// </summary>
        public static bool HasPriv(LD_PRIVILEGE dstPriv, LD_PRIVILEGE priv)
        {
            return (dstPriv & priv) == priv;
        }

        public static bool CanPreview(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_PREVIEW) == LD_PRIVILEGE.LP_PREVIEW;
        }

        public static bool CanUpload(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_UPLOAD) == LD_PRIVILEGE.LP_UPLOAD;
        }

        /// <summary>
        /// LP_SYNC_DOWNLOAD and LP_DOWNLOAD share the value 0x0004, so this test and
        /// CanSync_Download give the same answer for any mask.
        /// </summary>
        public static bool CanDownload(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_SYNC_DOWNLOAD) == LD_PRIVILEGE.LP_SYNC_DOWNLOAD;
        }

        public static bool CanCreateUploadLink(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_UPLOAD_LINK) == LD_PRIVILEGE.LP_UPLOAD_LINK;
        }

        public static bool CanCreateDownloadLink(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_DOWNLOAD_LINK) == LD_PRIVILEGE.LP_DOWNLOAD_LINK;
        }

        public static bool CanCreateFolder(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_NEW) == LD_PRIVILEGE.LP_NEW;
        }

        public static bool CanDelete(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_DELETE) == LD_PRIVILEGE.LP_DELETE;
        }

        public static bool CanRename(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_RENAME) == LD_PRIVILEGE.LP_RENAME;
        }

        public static bool CanMove(LD_PRIVILEGE srcPriv, LD_PRIVILEGE dstPriv)
        {
            return (srcPriv & LD_PRIVILEGE.LP_MOVE) == LD_PRIVILEGE.LP_MOVE && (dstPriv & LD_PRIVILEGE.LP_MOVE) == LD_PRIVILEGE.LP_MOVE;
        }

        public static bool CanCopy(LD_PRIVILEGE srcPriv, LD_PRIVILEGE dstPriv)
        {
            return (srcPriv & LD_PRIVILEGE.LP_COPY) == LD_PRIVILEGE.LP_COPY && (dstPriv & LD_PRIVILEGE.LP_COPY) == LD_PRIVILEGE.LP_COPY;
        }

        /// <summary>
        /// LP_SYNC_PRIV is 0x3E6, so this is true only when upload, download, new, delete, rename,
        /// move and copy are all granted; the preview and link bits are ignored.
        /// </summary>
        public static bool CanSync(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_SYNC_PRIV) == LD_PRIVILEGE.LP_SYNC_PRIV;
        }

        public static bool CanSync_Download(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_SYNC_DOWNLOAD) == LD_PRIVILEGE.LP_SYNC_DOWNLOAD;
        }

        /// <summary>
        /// Needs both LP_UPLOAD and LP_NEW, because LP_SYNC_UPLOAD is 0x02 | 0x20.
        /// </summary>
        public static bool CanSync_Upload(LD_PRIVILEGE dstPriv)
        {
            return (dstPriv & LD_PRIVILEGE.LP_SYNC_UPLOAD) == LD_PRIVILEGE.LP_SYNC_UPLOAD;
        }
    }


}
