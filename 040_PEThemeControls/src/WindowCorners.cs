/*
 * Requests rounded corners for a WPF window through DWM's window attribute call, and ignores a
 * missing library or entry point.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PETheme.Controls
{
    // Asks DWM for rounded window corners where the attribute is supported.

    public static class WindowCorners
    {
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWCP_ROUND = 2;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>Call once the handle exists (OnSourceInitialized). No-op if attribute doesn't exist (old Windows).</summary>
        public static void RequestRound(Window window)
        {
            // Only missing-library and missing-entry-point errors are caught; other exceptions
            // propagate.
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero) return;
                int pref = DWMWCP_ROUND;
                // The returned result is ignored, so a system that rejects the attribute leaves
                // the corners as they were.
                DwmSetWindowAttribute(hwnd, DWMWA_WINDOW_CORNER_PREFERENCE, ref pref, sizeof(int));
            }
            catch (DllNotFoundException) { }        // dwmapi not present
            catch (EntryPointNotFoundException) { } // Windows 10/etc.: the call does nothing, no harm
        }
    }
}
