/*
 * Finds the visible DialogWindow instances of the running application and lets callers list,
 * activate or close them. GetWindows takes a fresh snapshot on every call and turns each visible
 * window into a record with its name, a display header and closures bound to that window. The
 * public methods all work from that snapshot, so they see the windows as they are at the moment of
 * the call. They find nothing when there is no Application.Current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PECore;
using PETheme.Controls;

namespace PECommon.Services
{
    /// <summary>
    /// Works with all open <seealso cref="DialogWindow"/> windows in the application.
    /// Used to find and activate the required window.
    /// </summary>
    public static class OpenWindowsService
    {
        /// <summary>
        /// Snapshot entry; Activate and Close act on the window that was captured when the entry
        /// was built.
        /// </summary>
        private class OpenWindow
        {
            public string Name;
            public string Header;
            public Action Activate;
            public Action Close;
        }

        private static List<OpenWindow> GetWindows()
        {
            var windows = new List<OpenWindow>();
            if (Application.Current != null)
            {
                // Only DialogWindow instances are considered, and other window types are skipped.
                var openedWindows = Application.Current.Windows.OfType<DialogWindow>().ToList();
                foreach (var activeWindow in openedWindows)
                {
                    var window = activeWindow;

                    // Hidden windows are left out, so they cannot be listed, activated or closed
                    // through this service.
                    if (window.IsVisible)
                    {
                        // Name and Header are never null. Header uses the text of the DialogWindow
                        // Header, falling back to Title and then to an empty string, so the
                        // Contains calls in the Activate methods never receive null.
                        windows.Add(new OpenWindow()
                        {
                            Name = window.Name ?? String.Empty,
                            Header = window.Header == null ? window.Title ?? string.Empty : window.Header.ToString(),
                            Activate = () =>
                            {
                                // A minimized window is restored first so that activation brings
                                // it into view.
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            },
                            Close = () =>
                            {
                                // An InvalidOperationException from Close is ignored, so one
                                // window that cannot close does not stop CloseAllWindows from
                                // closing the rest.
                                try
                                {
                                    window.Close();
                                }
                                catch (InvalidOperationException) { }
                            }
                        });
                    }
                }
            }
            return windows;
        }

        /// <summary>
        /// Returns all open <see cref="DialogWindow"/> windows.
        /// </summary>
        public static ObservableCollection<OpenWindowViewModel> GetOpenWindows()
        {
            var openWindows = new ObservableCollection<OpenWindowViewModel>();
            foreach (var window in GetWindows())
            {
                // Only name and header are copied, so the returned models do not follow later
                // changes to the windows.
                openWindows.Add(new OpenWindowViewModel(window.Name, window.Header));
            }
            return openWindows;
        }

        /// <summary>
        /// Finds and activates all windows whose header contains the provided text.
        /// </summary>
        public static bool ActivateByHeader(string header)
        {
            bool found = false;
            foreach (var window in GetWindows())
            {
                // Case-sensitive ordinal substring match: every matching window is activated, and
                // an empty header matches all of them.
                if (window.Header.Contains(header))
                {
                    window.Activate();
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Finds and activates all windows whose name contains the provided text.
        /// </summary>
        public static bool ActivateByName(string name)
        {
            bool found = false;
            foreach (var window in GetWindows())
            {
                // Same matching as ActivateByHeader, applied to the window Name, which is empty
                // when no name was set.
                if (window.Name.Contains(name))
                {
                    window.Activate();
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Closes all open DialogWindow windows.
        /// </summary>
        public static void CloseAllWindows()
        {
            foreach (var window in GetWindows())
            {
                window.Close();
            }
        }


    }

    /// <summary>
    /// Represents an opened window in the application.
    /// </summary>
    public class OpenWindowViewModel : ViewModelBase
    {
        private string _name;
        /// <summary>
        /// Gets or sets the name of the opened window.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _header;
        /// <summary>
        /// Gets or sets the header of the opened window.
        /// </summary>
        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        public OpenWindowViewModel() { }

        public OpenWindowViewModel(string name, string header)
        {
            Name = name;
            Header = header;
        }

    }
}
