/*
 * Registers the program as the opener of its file types for the current user only
 * (HKEY_CURRENT_USER\Software\Classes), so no administrator rights are needed. Each extension
 * points to a ProjectEstimator.<ext> class whose open command starts this executable with the
 * file as its first argument, which MainView opens on start.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PECommon.Services
{
    public static class FileAssociationService
    {
        /// <summary>Разширенията на програмата и описанието на всяко.</summary>
        private static readonly string[,] Extensions =
        {
            { ".pe7", "Количествено-стойностна сметка" },
            { ".pe5", "Количествено-стойностна сметка (стар формат)" },
            { ".pe4", "Количествено-стойностна сметка (PE4)" },
            { ".efo", "Количествено-стойностна сметка (EFO)" },
            { ".pegantt", "График" },
            { ".xdb", "База с анализи" },
            { ".peq", "Количества" },
            { ".act", "Актове" },
            { ".detail", "Детайл" },
            { ".pex", "Скрипт" },
        };

        public static void AssociateForCurrentUser()
        {
            string executable = Environment.ProcessPath;
            string command = "\"" + executable + "\" \"%1\"";

            for (int i = 0; i < Extensions.GetLength(0); i++)
            {
                string extension = Extensions[i, 0];
                string progId = "ProjectEstimator" + extension;

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progId))
                {
                    key.SetValue(string.Empty, Extensions[i, 1]);
                    using (RegistryKey icon = key.CreateSubKey("DefaultIcon"))
                        icon.SetValue(string.Empty, "\"" + executable + "\",0");
                    using (RegistryKey open = key.CreateSubKey(@"shell\open\command"))
                        open.SetValue(string.Empty, command);
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension))
                    key.SetValue(string.Empty, progId);
            }

            // Tells the shell that the associations changed, so the icons and "Open" follow at once.
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
    }
}
