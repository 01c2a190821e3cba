/*
 * Permission flags with one bit each, from 0x0001 to 0x0200; LP_ALL_PRIV (0x3FF) covers all ten
 * bits.
 */
namespace ServerHelper.Enum
{
    public enum LD_PRIVILEGE
    {
        LP_ALL_PRIV = 0x3FF,
        /// <summary>
        /// Forward references to later members are legal here; the value works out to 0x3E6, which
        /// is every right except preview and the two link bits.
        /// </summary>
        LP_SYNC_PRIV = LP_ALL_PRIV & ~(LP_PREVIEW | LP_UPLOAD_LINK | LP_DOWNLOAD_LINK),
        LP_SYNC_DOWNLOAD = 0x0004,
        LP_SYNC_UPLOAD = 0x0022,

        LP_PREVIEW = 0x0001,
        LP_UPLOAD = 0x0002,
        LP_DOWNLOAD = 0x0004,
        LP_UPLOAD_LINK = 0x0008,
        LP_DOWNLOAD_LINK = 0x0010,
        LP_NEW = 0x0020,
        LP_DELETE = 0x0040,
        LP_RENAME = 0x0080,
        LP_MOVE = 0x0100,
        LP_COPY = 0x0200,
    };

}
