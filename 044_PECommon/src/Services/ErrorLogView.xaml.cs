/*
 * Shows the error log read through ErrorTrace in a read-only box, with buttons to copy it, open
 * its folder and clear it after confirmation. LoadLog fills the view and enables or disables Copy
 * and Clear. It runs once at construction and again after a clear. Run opens the viewer
 * non-modally, or brings forward one already found by its header.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using PECore;
using PETheme.Controls;

namespace PECommon.Services
{
    /// <summary>
    /// Reads the whole error log written by the ErrorTrace service and shows it as text.
    /// </summary>
    public partial class ErrorLogView : DialogWindow
    {
        public ErrorLogView()
        {
            InitializeComponent();
            LoadLog();

            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    Close();
                }
            };
        }

        private void LoadLog()
        {
            string content = ErrorTrace.ReadLog();

            // A null log and an empty log are treated alike: there is nothing to copy or clear, so
            // those buttons are disabled.
            if (String.IsNullOrEmpty(content))
            {
                SummaryTextBlock.Text = "Няма записани грешки.";
                LogTextBox.Text = String.Empty;
                CopyButton.IsEnabled = false;
                ClearButton.IsEnabled = false;
                return;
            }

            SummaryTextBlock.Text = string.Format("Грешките от работата на програмата. Копирайте съдържанието и го изпратете при проблем. Файл: {0}",
                ErrorTrace.LogPath);

            LogTextBox.Text = content;
            // scroll to the last and most recent error
            LogTextBox.CaretIndex = content.Length;
            LogTextBox.ScrollToEnd();

            CopyButton.IsEnabled = true;
            ClearButton.IsEnabled = true;
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            // Copies what the box shows, which is the log as of the last LoadLog.
            ClipboardServices.SetText(LogTextBox.Text);
            SummaryTextBlock.Text = "Съдържанието е копирано.";
        }

        private void OnOpenFolderClick(object sender, RoutedEventArgs e)
        {
            TryExecute.ThisCode(() =>
            {
                // The folder is taken from the log path, and nothing opens if it does not exist.
                var folder = Path.GetDirectoryName(ErrorTrace.LogPath);
                if (Directory.Exists(folder))
                {
                    // Starting a process with a folder path opens that folder in the shell's file
                    // browser.
                    Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
                }
            });
        }

        private void OnClearClick(object sender, RoutedEventArgs e)
        {
            DialogService.Confirm("Внимание !", "Записаните грешки ще бъдат изтрити. Желаете ли да продължите?", (windowSender, args) =>
            {
                // Only an explicit confirmation clears; a null or false result leaves the log
                // untouched.
                if (args.DialogResult != true) return;

                ErrorTrace.ClearLog();
                // Reloads so the text and the button states reflect the emptied log.
                LoadLog();
            }, 400);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// One window at a time - a second call brings the open window forward instead of opening a copy of it.
        /// </summary>
        public static void Run()
        {
            // Matches by header text, so this literal must stay equal to the Header set in the
            // XAML; any visible dialog whose header contains it counts as already open.
            if (OpenWindowsService.ActivateByHeader("Грешки"))
                return;

            var window = new ErrorLogView();
            if (Application.Current != null)
            {
                // Owned by the main window when an application exists; Show keeps the viewer
                // non-modal.
                window.Owner = Application.Current.MainWindow;
            }
            window.Show();
        }
    }
}
