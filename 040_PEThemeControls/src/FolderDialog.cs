/*
 * Shows the system shell file-open dialog in folder-picking mode and returns the chosen file
 * system path, or null when the user cancels. The COM interfaces are declared here by hand. Pick
 * uses them in a fixed order: it reads and extends the options, sets the title and starting
 * folder, shows the dialog over an owner window, then reads the path of the result item. The
 * dialog object is released in every case, including when an exception is thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PETheme.Controls
{
    /// <summary>
    /// Избор на папка през системния диалог IFileOpenDialog.
    /// Връща null при отказ; без собственик се ползва главният прозорец на приложението.
    /// </summary>
    public static partial class FolderDialog
    {
        // Стойности от Windows Shell API
        private const uint FOS_PICKFOLDERS = 0x0020;
        private const uint FOS_FORCEFILESYSTEM = 0x0040;
        private const uint FOS_PATHMUSTEXIST = 0x0800;
        private const uint SIGDN_FILESYSPATH = 0x80058000;

        /// <summary>
        /// Methods must stay in native vtable order, because COM calls go by slot position; only
        /// Show keeps its HRESULT, and every other method turns a failure into a COMException.
        /// </summary>
        [ComImport, Guid("42F85136-DB7E-439C-85F1-E4075D135FC8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            [PreserveSig] int Show(IntPtr owner);
            void SetFileTypes(uint count, IntPtr filterSpec);
            void SetFileTypeIndex(uint index);
            void GetFileTypeIndex(out uint index);
            void Advise(IntPtr events, out uint cookie);
            void Unadvise(uint cookie);
            void SetOptions(uint options);
            void GetOptions(out uint options);
            void SetDefaultFolder(IShellItem folder);
            void SetFolder(IShellItem folder);
            void GetFolder(out IShellItem folder);
            void GetCurrentSelection(out IShellItem item);
            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);
            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string name);
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);
            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
            void GetResult(out IShellItem item);
        }

        /// <summary>
        /// Only GetDisplayName is called; the other methods are declared to keep the slots in
        /// order.
        /// </summary>
        [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr bindContext, ref Guid handlerId, ref Guid interfaceId, out IntPtr result);
            void GetParent(out IShellItem parent);
            void GetDisplayName(uint nameType, [MarshalAs(UnmanagedType.LPWStr)] out string name);
            void GetAttributes(uint mask, out uint attributes);
            void Compare(IShellItem other, uint hint, out int order);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string path, IntPtr bindContext,
            ref Guid interfaceId, [MarshalAs(UnmanagedType.Interface)] out IShellItem shellItem);

        /// <summary>Пътят на избраната папка или null при отказ.</summary>
        public static string Pick(string title, string initialDirectory, Window owner)
        {
            var dlg = (IFileOpenDialog)new FileOpenDialogRCW();
            try
            {
                uint opts;
                // The current options are read first and the new flags ORed in, so the dialog
                // keeps its default options.
                dlg.GetOptions(out opts);
                dlg.SetOptions(opts | FOS_PICKFOLDERS | FOS_FORCEFILESYSTEM | FOS_PATHMUSTEXIST);
                if (!string.IsNullOrEmpty(title))
                    dlg.SetTitle(title);

                if (!string.IsNullOrEmpty(initialDirectory))
                {
                    IShellItem folder;
                    var guid = typeof(IShellItem).GUID;
                    // A zero HRESULT means success; a path that cannot be parsed, such as one that
                    // no longer exists, is skipped and the dialog opens at its own default folder.
                    if (SHCreateItemFromParsingName(initialDirectory, IntPtr.Zero, ref guid, out folder) == 0)
                        dlg.SetFolder(folder);
                }

                if (owner == null && Application.Current != null)
                    owner = Application.Current.MainWindow;
                // With no owner at all the dialog gets a zero handle and is shown without a parent
                // window.
                var ownerHandle = owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;

                // Cancel and any other failure from Show both come back as a nonzero HRESULT, so
                // both yield null.
                if (dlg.Show(ownerHandle) != 0)
                    return null;

                IShellItem result;
                dlg.GetResult(out result);
                string path;
                result.GetDisplayName(SIGDN_FILESYSPATH, out path);
                return path;
            }
            finally
            {
                // Runs on every path, including the early null return and any COMException.
                Marshal.ReleaseComObject(dlg);
            }
        }
    }
}
