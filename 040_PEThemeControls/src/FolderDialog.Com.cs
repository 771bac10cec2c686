/*
 * The COM class behind FolderDialog: creating it makes the shell's file-open dialog object
 * (CLSID_FileOpenDialog), which Pick casts to its dialog interface.
 */
using System.Runtime.InteropServices;

namespace PETheme.Controls
{
    public static partial class FolderDialog
    {
        [ComImport, Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
        private class FileOpenDialogRCW
        {
        }
    }
}
