/*
 * Offers a found update and, once the user agrees, downloads the installer into the temp folder
 * with a WebClient and shows progress. It then checks the file against the expected SHA-256 from
 * UpdateInfo, starts the installer and closes the main window. The _isDownloading flag links the
 * Escape handler, the Closed handler and the completion path: while a download runs, Escape does
 * nothing and closing the dialog cancels the transfer. Any failure goes through ShowProblem, which
 * returns the dialog to its starting state so the user can try again.
 */
using PEAccessService;
using PECore;
using PECommon.Services;
using PETheme.Controls;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;

namespace PESettingsView
{
    /// <summary>
    /// Дава на потребителя нова версия (с прозорец „Нова версия“), когато тя е намерена. Ако я инсталира, свали,
    /// провери и стартира инсталатора, а самата програма се затваря, за да се обнови.
    /// </summary>
    public partial class UpdateView : DialogWindow
    {
        /// <summary>
        /// Holds the version, URL, notes and expected hash of the offered build; it is set once in
        /// the constructor.
        /// </summary>
        private readonly UpdateInfo _updateInfo;
        /// <summary>
        /// A new client is created for each install attempt and kept so that the Closed handler can
        /// cancel a running transfer.
        /// </summary>
        private WebClient _webClient;
        private string _downloadPath;
        /// <summary>
        /// True from the Install click until the download completes or fails; it is also cleared in
        /// ShowProblem.
        /// </summary>
        private bool _isDownloading;
        /// <summary>
        /// Written by the verification delegate and read in the continuation passed with it to
        /// TryExecute.ThisCode.
        /// </summary>
        private bool _fileIsValid;

        public UpdateView(UpdateInfo updateInfo, string currentVersion)
        {
            InitializeComponent();
            _updateInfo = updateInfo;

            CurrentVersionText.Text = currentVersion;
            NewVersionText.Text = updateInfo.Version;
            // A null or empty note falls back to a generic line, so the notes area always has
            // text.
            NotesText.Text = string.IsNullOrEmpty(updateInfo.Notes) ? "Подобрения и поправки." : updateInfo.Notes;

            PreviewKeyDown += (object sender, KeyEventArgs e) => { if (e.Key == Key.Escape && !_isDownloading) Close(); };
            Closed += (object sender, WindowClosedEventArgs e) =>
            {
                // After this cancel, the completion handler sees Cancelled and returns without
                // verifying or installing anything.
                if (_webClient != null && _isDownloading)
                    TryExecute.ThisCode(() => _webClient.CancelAsync());
            };
        }

        private void OnLaterClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnInstallClick(object sender, RoutedEventArgs e)
        {
            // Both buttons are disabled so a second download cannot start; ShowProblem turns them
            // back on.
            _isDownloading = true;
            InstallButton.IsEnabled = false;
            LaterButton.IsEnabled = false;
            ProgressPanel.Visibility = Visibility.Visible;
            ProgressText.Text = "Свързване...";

            // The file name carries the offered version; for example, version 7.3.05 downloads to
            // %TEMP%\PE7-Setup-7.3.05.msi.
            _downloadPath = Path.Combine(Path.GetTempPath(), $"PE7-Setup-{_updateInfo.Version}.msi");

            _webClient = new WebClient();
            _webClient.DownloadProgressChanged += OnDownloadProgress;
            _webClient.DownloadFileCompleted += OnDownloadCompleted;
            TryExecute.ThisCode(() => _webClient.DownloadFileAsync(new Uri(_updateInfo.Url), _downloadPath));
        }

        private void OnDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            // Byte counts are divided by 1048576 (1024×1024) and shown with at most one decimal;
            // for example, 1572864 received of 10485760 reads "1.5 MB от 10 MB".
            DownloadProgress.Value = e.ProgressPercentage;
            ProgressText.Text = $"Изтегляне: {e.ProgressPercentage}% " +
                                $"({e.BytesReceived / 1048576.0:0.#} MB от {e.TotalBytesToReceive / 1048576.0:0.#} MB)";
        }

        private void OnDownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // The flag is cleared first so that Escape works again after any outcome. The only
            // CancelAsync call is in the Closed handler, so a cancelled download means the dialog
            // is already gone and nothing more is shown.
            _isDownloading = false;
            if (e.Cancelled) return;

            if (e.Error != null)
            {
                ShowProblem("Изтеглянето не успя. Проверете връзката с интернет и опитайте отново по-късно.");
                return;
            }

            ProgressText.Text = "Проверка на файла...";
            // UpdateService.VerifyFile compares the file with _updateInfo.Sha256. On a mismatch
            // the file is deleted from the temp folder and the installer is not run.
            TryExecute.ThisCode(() => _fileIsValid = UpdateService.VerifyFile(_downloadPath, _updateInfo.Sha256), null, () =>
            {
                if (!_fileIsValid)
                {
                    TryExecute.ThisCode(() => File.Delete(_downloadPath));
                    ShowProblem("Изтегленият файл е повреден и няма да бъде инсталиран. Опитайте отново по-късно.");
                    return;
                }

                // The installer is started, and then this dialog and the main window are closed,
                // so the program shuts down while the installer runs.
                ProgressText.Text = "Стартиране на инсталатора...";
                TryExecute.ThisCode(() => Process.Start(new ProcessStartInfo(_downloadPath) { UseShellExecute = true }));

                Close();
                if (Application.Current.MainWindow != null)
                    Application.Current.MainWindow.Close();
            });
        }

        private void ShowProblem(string message)
        {
            // Restores the state before the download (buttons enabled, progress hidden) so Install
            // can be pressed again, then shows the message in an alert 400 wide.
            _isDownloading = false;
            InstallButton.IsEnabled = true;
            LaterButton.IsEnabled = true;
            ProgressPanel.Visibility = Visibility.Collapsed;
            DialogService.Alert(message, "Нова версия", 400);
        }
    }
}
