/*
 * Asks for the path of a file to write through the system save dialog.
 */
using Microsoft.Win32;

namespace PECommon.Services
{
    public static class FileDialogService
    {
        /// <summary>
        /// Връща избрания път или null при отказ. The file name offered is suggestedName, or
        /// defaultName when there is no suggestion.
        /// </summary>
        public static string AskForSavePath(string title, string filter, string defaultExt, string suggestedName, string defaultName)
        {
            var dialog = new SaveFileDialog
            {
                Title = title,
                Filter = filter,
                DefaultExt = defaultExt,
                AddExtension = true,
                FileName = string.IsNullOrWhiteSpace(suggestedName) ? defaultName : suggestedName
            };

            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
