/*
 * Holds the one material library shared by all detail pages, stored as an XML file under the
 * user's roaming application-data folder. The library is read on first access and kept for the
 * rest of the process, and Save writes that same instance back to the same path.
 */
using System;
using System.IO;
using PEDetail;

namespace PEDetailView
{
    /// <summary>
    /// The user's material library, one file shared by the pages.
    /// </summary>
    public static class DetailMaterialStore
    {
        /// <summary>Way to the material library file in the user's application folder.</summary>
        public static string FilePath
        {
            get
            {
                // Built on every call, so the path follows the current user's application-data
                // folder.
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ProjectEstimator",
                    "Detail",
                    "Materials.xml");
            }
        }

        private static DetailMaterialLibrary _library;

        /// <summary>Material library shared by the pages; loaded once and reused afterwards.</summary>
        public static DetailMaterialLibrary Library
        {
            // Loads the file on first use and returns the cached instance after that, so edits
            // made through one page are seen by all of them.
            get { return _library ?? (_library = DetailMaterialLibrary.Load(FilePath)); }
        }

        /// <summary>Saves the library and returns a message when that is not possible.</summary>
        public static string Save()
        {
            try
            {
                Library.Save(FilePath);
                // Null means success; callers show any non-null string as the error.
                return null;
            }
            catch (IOException x)
            {
                // Only file-system and permission failures become messages; any other exception
                // propagates to the caller.
                return x.Message;
            }
            catch (UnauthorizedAccessException x)
            {
                return x.Message;
            }
        }
    }
}
