/*
 * Opens one script in its own window. The script path is the first command-line argument that is
 * not blank and does not start with "--"; if there is none, a file dialog asks for it. Open reads
 * the whole file, wraps it in a PluginInfo, and shows it in a ScriptHostWindow that becomes the
 * main window. A watcher's Changed events refresh that window. Unhandled UI-thread exceptions are
 * logged and shown, and the process keeps running.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using PECore;
using SysaRio;
using SysaRioView;
using PETheme.Controls;

namespace SysaRioRunner
{
    /// <summary>Стартира самостоятелен прозорец за скрипт.</summary>
    public partial class App : Application
    {
        /// <summary>
        /// Exists only while the window is open: created in Open, then disposed and cleared in the
        /// window's Closed handler.
        /// </summary>
        private PluginFileWatcher _watcher;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherUnhandledException += OnDispatcherUnhandledException;

            // For the arguments "--debug a.pex" the path is "a.pex"; flags are skipped, not
            // interpreted.
            var path = e.Args != null
                ? e.Args.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x) && !x.StartsWith("--", StringComparison.Ordinal))
                : null;

            if (string.IsNullOrEmpty(path))
            {
                path = AskForFile();
            }

            // Shutdown must be called here because no window has been shown, so nothing else would
            // end the application.
            if (string.IsNullOrEmpty(path) || !Open(path))
            {
                Shutdown();
            }
        }

        /// <summary>Показва избор на .pex файл.</summary>
        private static string AskForFile()
        {
            var dlg = new OpenFileDialog
            {
                Title = "ПЕ Скрипт - отвори скрипт",
                Filter = "Скриптове на ПЕ Скрипт (*.pex)|*.pex|Всички файлове (*.*)|*.*",
                CheckFileExists = true
            };
            var start = StartFolder();
            if (start != null) dlg.InitialDirectory = start;
            return dlg.ShowDialog() == true ? dlg.FileName : null;
        }

        /// <summary>Лични скриптове или примерите. Грешка в този извод не бива да пречи
        /// на отварянето.</summary>
        private static string StartFolder()
        {
            try
            {
                var personal = PluginCatalog.DefaultPersonalFolder;
                // The personal folder is chosen only if it holds at least one .pex file in any
                // subfolder. Otherwise the samples folder is used, and null leaves the dialog's
                // default directory.
                if (Directory.Exists(personal)
                        && Directory.EnumerateFiles(personal, "*.pex", SearchOption.AllDirectories).Any())
                    return personal;

                var samples = PluginCatalog.DefaultSamplesFolder;
                return Directory.Exists(samples) ? samples : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <remarks>
        /// Файлът се чете в споделен режим, за да може да се отвори и докато
        /// друга програма го държи отворен.
        /// </remarks>
        private bool Open(string path)
        {
            string source;
            PluginInfo info;
            try
            {
                // A relative argument is resolved against the current directory, and any exception
                // from an invalid path is reported through the same alert as a read error.
                path = Path.GetFullPath(path);
                source = ReadShared(path);
            }
            catch (Exception ex)
            {
                MessageDialog.Alert("Файлът не може да бъде прочетен:\n" + path + "\n\n" + ex.Message,
                    "ПЕ Скрипт");
                return false;
            }
            info = new PluginInfo(path, false, source);

            var win = new ScriptHostWindow(info, (ScriptContext)null, true);
            MainWindow = win;
            // Set after MainWindow is assigned, so closing the script window ends the application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            _watcher = new PluginFileWatcher(info);
            // The update is posted through the window's dispatcher, so UpdatePlugin runs on the
            // window's thread whichever thread raises Changed.
            _watcher.Changed += (sender, args) =>
                win.Dispatcher.BeginInvoke(new Action(() => win.UpdatePlugin(args.Plugin)));
            win.Closed += (s, closedArgs) => { _watcher.Dispose(); _watcher = null; };
            win.Show();
            return true;
        }

        /// <summary>Чете файла така, че да се отвори дори докато друга програма
        /// пише в него (FileShare.ReadWrite) или го изтрива.</summary>
        private static string ReadShared(string path)
        {
            // The reader uses a byte-order mark if one is present and falls back to UTF-8
            // otherwise.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                       FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(fs, Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application alive. The logging call is
            // wrapped so that a failure there cannot prevent the alert.
            e.Handled = true;
            try { ErrorTrace.Info("ПЕ Скрипт (самостоятелен): " + e.Exception); } catch (Exception) { }
            MessageDialog.Alert("Неочаквана грешка:\n" + e.Exception.Message, "ПЕ Скрипт");
        }
    }
}
