/*
 * Checks that the CLDPrivilege helpers read rights out of LD_PRIVILEGE flag values. A single right
 * needs only its own bit, a composite right such as sync needs every bit of its mask, and move and
 * copy look at two values at once.
 */
using ServerHelper.Enum;
using Xunit;

namespace ServerHelper.Tests
{
    public class CLDPrivilegeTests
    {
        [Fact]
        public void RightsFollowTheBitsOfLD_PRIVILEGE()
        {
            // The single rights: each needs its own bit and nothing more.
            var uploadOnly = LD_PRIVILEGE.LP_UPLOAD;
            // An upload-only value grants upload but neither preview nor download, so a check
            // passes only when its own bit is set.
            Assert.True(CLDPrivilege.CanUpload(uploadOnly));
            Assert.False(CLDPrivilege.CanPreview(uploadOnly));
            Assert.False(CLDPrivilege.CanDownload(uploadOnly));
            Assert.True(CLDPrivilege.CanPreview(LD_PRIVILEGE.LP_PREVIEW));
            Assert.True(CLDPrivilege.CanDownload(LD_PRIVILEGE.LP_DOWNLOAD));
            Assert.True(CLDPrivilege.CanCreateUploadLink(LD_PRIVILEGE.LP_UPLOAD_LINK));
            Assert.True(CLDPrivilege.CanCreateDownloadLink(LD_PRIVILEGE.LP_DOWNLOAD_LINK));
            Assert.True(CLDPrivilege.CanCreateFolder(LD_PRIVILEGE.LP_NEW));
            Assert.True(CLDPrivilege.CanDelete(LD_PRIVILEGE.LP_DELETE));
            Assert.True(CLDPrivilege.CanRename(LD_PRIVILEGE.LP_RENAME));
            // Clearing just LP_RENAME from LP_ALL_PRIV is enough to deny rename, so a value with
            // every other bit set still fails.
            Assert.False(CLDPrivilege.CanRename(LD_PRIVILEGE.LP_ALL_PRIV & ~LD_PRIVILEGE.LP_RENAME));
            // LP_SYNC_UPLOAD is two bits (upload and new): one of them is not enough.
            Assert.False(CLDPrivilege.CanSync_Upload(LD_PRIVILEGE.LP_UPLOAD));
            Assert.True(CLDPrivilege.CanSync_Upload(LD_PRIVILEGE.LP_UPLOAD | LD_PRIVILEGE.LP_NEW));
            Assert.True(CLDPrivilege.CanSync_Download(LD_PRIVILEGE.LP_DOWNLOAD));
            // HasPriv with a two-bit mask is true only when all of the mask's bits are set;
            // LP_MOVE alone lacks LP_COPY and fails.
            Assert.True(CLDPrivilege.HasPriv(LD_PRIVILEGE.LP_ALL_PRIV, LD_PRIVILEGE.LP_MOVE | LD_PRIVILEGE.LP_COPY));
            Assert.False(CLDPrivilege.HasPriv(LD_PRIVILEGE.LP_MOVE, LD_PRIVILEGE.LP_MOVE | LD_PRIVILEGE.LP_COPY));

            // LP_SYNC_PRIV is every right but preview and the two link rights.
            Assert.True(CLDPrivilege.CanSync(LD_PRIVILEGE.LP_SYNC_PRIV));
            Assert.True(CLDPrivilege.CanSync(LD_PRIVILEGE.LP_ALL_PRIV));
            // Removing one bit, LP_DELETE, from LP_SYNC_PRIV makes CanSync false, so sync checks
            // the whole mask and not any part of it.
            Assert.False(CLDPrivilege.CanSync(LD_PRIVILEGE.LP_SYNC_PRIV & ~LD_PRIVILEGE.LP_DELETE));
            Assert.False(CLDPrivilege.CanPreview(LD_PRIVILEGE.LP_SYNC_PRIV));
            Assert.False(CLDPrivilege.CanCreateDownloadLink(LD_PRIVILEGE.LP_SYNC_PRIV));

            // Move and copy need the right on both sides.
            Assert.True(CLDPrivilege.CanMove(LD_PRIVILEGE.LP_MOVE, LD_PRIVILEGE.LP_MOVE));
            // The false result holds whichever of the two arguments lacks LP_MOVE, so both
            // positions are checked.
            Assert.False(CLDPrivilege.CanMove(LD_PRIVILEGE.LP_MOVE, LD_PRIVILEGE.LP_COPY));
            Assert.False(CLDPrivilege.CanMove(LD_PRIVILEGE.LP_COPY, LD_PRIVILEGE.LP_MOVE));
            Assert.True(CLDPrivilege.CanCopy(LD_PRIVILEGE.LP_COPY, LD_PRIVILEGE.LP_ALL_PRIV));
            // LP_ALL_PRIV on the first side is not enough: the second side holds only LP_MOVE, so
            // copy is refused.
            Assert.False(CLDPrivilege.CanCopy(LD_PRIVILEGE.LP_ALL_PRIV, LD_PRIVILEGE.LP_MOVE));
        }
    }
}
