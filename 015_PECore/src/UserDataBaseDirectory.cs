/*
 * Locates the user's database folder under the roaming application data folder, which can be
 * checked for and created. It also locates the content folder beside the executable, and IsLocked
 * tells whether a path falls inside that folder.
 */
using System;
using System.IO;
namespace PECore
{
    public static class UserDataBaseDirectory
    {
        public static string Path
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ProjectEstimator", "DataBase");
            }
        }

        /// <summary>
        /// The content that ships with the application.
        /// </summary>
        public static string LockedContentPath
        {
            get
            {
                return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
            }
        }

        public static bool Exists
        {
            get { return Directory.Exists(Path); }
        }

        public static void Create()
        {
            // CreateDirectory also makes missing parent folders and does nothing if the folder
            // already exists.
            var directory = Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Whether the path lies inside the content that ships with the application.
        /// </summary>
        public static bool IsLocked(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            try
            {
                var full = System.IO.Path.GetFullPath(path);
                // The trailing separator keeps a sibling such as "Content2" from counting as
                // inside "Content".
                var locked = System.IO.Path.GetFullPath(LockedContentPath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;

                // Case is ignored, so paths that differ only in letter case count as inside.
                return full.StartsWith(locked, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A path that GetFullPath rejects, such as one with invalid characters, counts as
                // not locked.
                return false;
            }
        }
    }
}
