/*
 * Turns a path string into its lower-case extension, including the leading dot; e.g. "Notes.TXT"
 * gives ".txt".
 */
using System;
using System.IO;
using System.Windows.Data;

namespace PETheme.Controls
{
    /// <summary>
    /// Converts a value to lower case returning the file extension portion of a path.
    /// </summary>
    public class FileExtensionConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value to lower case returning the file extension portion of a path.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string path = value as string;

            // Null, non-string and empty values yield an empty string. So does a path without an
            // extension, for which Path.GetExtension returns an empty string.
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            try
            {
                // ToLowerInvariant makes the result independent of the user's culture.
                return Path.GetExtension(path).ToLowerInvariant();
            }
            catch (ArgumentException)
            {
                // paths with invalid characters have no extension
                return string.Empty;
            }
        }

        /// <summary>Not required.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
