/*
 * Declares eight identifiers with implicit values zero through seven, so reordering members
 * changes their numbers.
 */
namespace ServerHelper.Enum
{
    public enum PageCode
    {
        ThisAddIn,
        EvritraMailRibbon,
        EvritraConfigureForm,
        EvritraExplorerForm,
        EvritraReadMailRibbon,
        NewFolderForm,
        AutoTransferMail,
        UpdataExe,
    }
}
