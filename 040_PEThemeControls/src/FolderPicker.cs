/*
 * Folder choice over the main window: the system folder dialog of FolderDialog with a title and
 * an optional starting folder.
 */
namespace PETheme.Controls
{
    public static class FolderPicker
    {
        /// <summary>Пътят на избраната папка или null при отказ.</summary>
        public static string Pick(string title, string initialDirectory = null)
        {
            return FolderDialog.Pick(title, initialDirectory, null);
        }
    }
}
