/*
 * Hosts user scripts for the main window. Start builds a PluginCatalog over the personal, company
 * and samples folders and loads it on a thread-pool thread, then raises PluginsChanged back on the
 * owner's dispatcher. Run opens one ScriptHostWindow per script file and context key, asking first
 * for write rights when a script needs approval. It wires the window's request events to the
 * TransferRows, MoveTasks and ChangeEstimate delegates that the application supplies. Settings
 * hold enabled state, granted rights and the company folder; each change is saved at once and
 * followed by OnPluginsChanged, which refreshes open windows and notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PECore;
using SysaRio;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>
    /// <para>Домакин на скриптовете: държи каталога и прозорците на отделните скриптове и
    /// препраща заявките им към сметката и графика (промени в сметката, нови начала на задачи
    /// в графика, нови редове в сметката).</para>
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        private readonly Window _owner;
        /// <summary>
        /// Taken once in the constructor so that catalog loads and change events from other threads
        /// can return through BeginInvoke. Without an owner it is the dispatcher of the thread that
        /// constructs the host.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly string _settingsPath;

        /// <summary>
        /// Replaced, not changed in place, when the company folder changes. Background loads
        /// compare against this field to drop results from a catalog that has since been replaced.
        /// </summary>
        private PluginCatalog _catalog;
        /// <summary>
        /// Holds one window per script file and context key (see WindowKey). The lookup ignores
        /// case, so keys that differ only in case share a window.
        /// </summary>
        private readonly Dictionary<string, ScriptHostWindow> _windows =
            new Dictionary<string, ScriptHostWindow>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the hashes of scripts whose write request was refused in this session. They are
        /// never saved, so the dialog comes back after a restart. Because they are keyed by hash,
        /// edited code is asked about again.
        /// </summary>
        private readonly HashSet<string> _readOnlyHashes = new HashSet<string>(StringComparer.Ordinal);
        private bool _disposed;

        public PluginHost(Window owner, string personalFolder, string settingsPath)
            : this(owner, personalFolder, settingsPath, PluginCatalog.DefaultSamplesFolder)
        {
        }

        public PluginHost(Window owner, string personalFolder, string settingsPath, string samplesFolder)
        {
            _owner = owner;
            _dispatcher = owner != null ? owner.Dispatcher : Dispatcher.CurrentDispatcher;
            // Null arguments fall back to the default folders and settings path. Settings are read
            // here, before Start, so Settings can be used right away.
            _settingsPath = settingsPath ?? PluginSettings.DefaultPath;
            PersonalFolder = personalFolder ?? PluginCatalog.DefaultPersonalFolder;
            SamplesFolder = samplesFolder;
            Settings = PluginSettings.Load(_settingsPath);
        }

        /// <summary>Личната папка със скриптове на потребителя.</summary>
        public string PersonalFolder { get; private set; }

        /// <summary>Папката с образци до програмата.</summary>
        public string SamplesFolder { get; private set; }

        /// <summary>Има ли образци до програмата.</summary>
        public bool HasSamples
        {
            // Requires both a configured path and a folder that exists on disk at the moment of
            // the call.
            get { return !string.IsNullOrEmpty(SamplesFolder) && Directory.Exists(SamplesFolder); }
        }

        /// <summary>Настройките на скриптовете: включени/изключени, права за запис и фирмената папка.</summary>
        public PluginSettings Settings { get; private set; }

        /// <summary>Каталогът със скриптове — няма го преди <see cref="Start"/>.</summary>
        public PluginCatalog Catalog { get { return _catalog; } }

        /// <summary>Дава контекста на скрипта за дадено място; без него се ползва празен контекст.</summary>
        public Func<string, ScriptContext> ContextFor { get; set; }

        /// <summary>Диалог за избор на папка (заглавие, начална папка).</summary>
        public Func<string, string, string> PickFolder { get; set; }

        /// <summary>Прилага новите начала на задачите в графика.</summary>
        public Action<IList<ScheduleStartRequest>, ScriptContext, Window> MoveTasks { get; set; }

        /// <summary>Прилага поисканите от скрипт промени в сметката.</summary>
        public Action<IList<EstimateChangeRequest>, ScriptContext, Window> ChangeEstimate { get; set; }

        /// <summary>Достъпът до файловете за скриптовете.</summary>
        public IScriptFiles Files { get; set; }

        /// <summary>Конвертирането на файлове за скриптовете.</summary>
        public IFileConverter Converter { get; set; }

        /// <summary>Добавя поисканите от скрипт редове в сметката.</summary>
        public Action<EstimateTransfer, ScriptContext, Window> TransferRows { get; set; }

        public event EventHandler PluginsChanged;

        /// <summary>
        /// Returns a snapshot list, so callers may close windows while they iterate it.
        /// </summary>
        public IList<ScriptHostWindow> Windows
        {
            get { return _windows.Values.ToList(); }
        }

        /// <summary>Открива папките и зарежда скриптовете.</summary>
        public void Start()
        {
            CreateCatalog();
        }

        private void CreateCatalog()
        {
            // The old catalog is unsubscribed and disposed first so that its Changed events no
            // longer reach this host.
            if (_catalog != null)
            {
                _catalog.Changed -= Catalog_Changed;
                _catalog.Dispose();
            }
            var catalog = new PluginCatalog(PersonalFolder, Settings.CompanyFolder, SamplesFolder);
            _catalog = catalog;
            _catalog.Changed += Catalog_Changed;
            // The new catalog is kept in a local so the background load works on this instance
            // even if _catalog is replaced in the meantime. The first load also starts watching.
            ThreadPool.QueueUserWorkItem(delegate { Load(catalog, true); });
        }

        /// <summary>
        /// Runs on a thread-pool thread. Read errors are only logged, and PluginsChanged is still
        /// raised afterwards, so listeners see whatever the catalog holds.
        /// </summary>
        private void Load(PluginCatalog catalog, bool watch)
        {
            try
            {
                catalog.Reload();
                if (watch) catalog.Watch();
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: папките със скриптове не могат да се прочетат - " + ex.Message);
            }
            _dispatcher.BeginInvoke((Action)delegate
            {
                // Raised only if this catalog is still current; a load that finishes after
                // SetCompanyFolder has swapped catalogs is ignored.
                if (ReferenceEquals(catalog, _catalog)) OnPluginsChanged();
            });
        }

        private void Catalog_Changed(object sender, EventArgs e)
        {
            // Events from a replaced catalog or after Dispose are dropped. The rest are sent to
            // the dispatcher because the handler touches windows, which belong to that thread.
            if (_disposed || !ReferenceEquals(sender, _catalog)) return;
            _dispatcher.BeginInvoke((Action)OnPluginsChanged);
        }

        /// <summary>Препрочита папките със скриптове.</summary>
        public void Reload()
        {
            // Before Start this does the full first load, including watching. After Start it
            // rereads the existing catalog without starting another watch.
            if (_catalog == null) { CreateCatalog(); return; }
            var catalog = _catalog;
            ThreadPool.QueueUserWorkItem(delegate { Load(catalog, false); });
        }

        /// <summary>Всички скриптове в каталога.</summary>
        public IList<PluginInfo> AllPlugins
        {
            get
            {
                // Before Start both lists are empty instead of null.
                if (_catalog == null) return new List<PluginInfo>();
                return _catalog.Plugins;
            }
        }

        /// <summary>Включените скриптове за даденото място.</summary>
        public IList<PluginInfo> PluginsFor(string place)
        {
            if (_catalog == null) return new List<PluginInfo>();
            // Narrows the catalog's scripts for the place to those that Settings reports as
            // enabled; disabled scripts still appear in AllPlugins.
            return _catalog.For(place).Where(x => Settings.IsEnabled(x)).ToList();
        }

        /// <summary>Пуска скрипт за даденото място — контекстът се взима от <see cref="ContextFor"/>.</summary>
        public ScriptHostWindow Run(PluginInfo plugin, string place)
        {
            ScriptContext context = ContextFor != null ? ContextFor(place) : null;
            // The fallback context uses the place as its key, so two runs of the same script from
            // the same place without ContextFor reuse one window.
            if (context == null) context = new ScriptContext { Key = place, Place = place };
            return Run(plugin, context);
        }

        /// <summary>
        /// <para>Отваря скрипта в свой прозорец. Същия скрипт за същия проект отвежда в
        /// съществуващия; същият скрипт за друг проект отваря втори прозорец до него.</para>
        /// </summary>
        public ScriptHostWindow Run(PluginInfo plugin, ScriptContext context)
        {
            // Null input or a disposed host opens nothing and returns null.
            if (plugin == null || context == null || _disposed) return null;

            // For the same file and key, the existing window is returned with the possibly newer
            // PluginInfo pushed into it, and the write check is skipped.
            string key = WindowKey(plugin, context);
            ScriptHostWindow existing;
            if (_windows.TryGetValue(key, out existing))
            {
                existing.UpdatePlugin(plugin);
                Activate(existing);
                return existing;
            }

            bool writeDenied;
            // Write rights are settled before the window exists, so a denied script starts
            // read-only instead of being switched while it runs.
            if (!ResolveWriteRight(plugin, out writeDenied)) return null; // диалогът е затворен без избор — нищо

            var window = new ScriptHostWindow(plugin, context, false) { WriteDenied = writeDenied, Files = Files, Converter = Converter };
            // WPF rejects an Owner that has not been shown yet, so ownership is set only once the
            // main window is loaded.
            if (_owner != null && _owner.IsLoaded) window.Owner = _owner;

            // Each handler reads window.Plugin and window.Context when it fires, so transferred
            // rows carry the name and path that are current after any UpdatePlugin.
            window.EstimateRowsRequested += delegate(object sender, ScriptRunCompletedEventArgs args)
            {
                RequestTransfer(EstimateTransfer.FromScript(window.Plugin.Name, window.Plugin.FilePath,
                    args.Result.AddedRows), window.Context, window);
            };
            window.ScheduleStartsRequested += delegate(object sender, ScriptRunCompletedEventArgs args)
            {
                RequestMoveTasks(args.Result.ScheduleStarts, window.Context, window);
            };
            window.EstimateChangesRequested += delegate(object sender, ScriptRunCompletedEventArgs args)
            {
                RequestChangeEstimate(args.Result.EstimateChanges, window.Context, window);
            };

            // Positioned before the window is added to _windows, so the offset is taken from a
            // window that is already open and not from itself.
            Cascade(window);
            window.Closed += delegate
            {
                ScriptHostWindow w;
                // Removes the entry only while it still points to this window, so a closing window
                // never drops another window registered later under the same key.
                if (_windows.TryGetValue(key, out w) && ReferenceEquals(w, window)) _windows.Remove(key);
            };
            _windows[key] = window;
            window.Show();
            return window;
        }

        /// <summary>Одобрява правата на скрипт, който ги иска — отказът го пуска само за четене.</summary>
        private bool ResolveWriteRight(PluginInfo plugin, out bool writeDenied)
        {
            // Returns false only when the dialog is dismissed without a choice. Otherwise it
            // returns true, and writeDenied tells whether the window runs read-only. The cases
            // are: no approval needed or already granted, refused earlier in this session, or
            // asked now.
            writeDenied = false;
            if (!plugin.NeedsApproval || Settings.IsWriteGranted(plugin)) return true;
            if (_readOnlyHashes.Contains(plugin.Hash))
            {
                writeDenied = true; // отказано в тази сесия — само за четене
                return true;
            }

            bool? security = PluginRightsDialog.Ask(plugin, _owner);
            if (security == null) return false; // не е сега — нищо не се отваря
            // A yes is saved permanently in Settings and announced so other windows refresh. A no
            // lasts only for this session, through _readOnlyHashes.
            if (security.Value)
            {
                Settings.GrantWrite(plugin);
                SaveSettings();
                OnPluginsChanged();
            }
            else
            {
                _readOnlyHashes.Add(plugin.Hash);
                writeDenied = true;
            }
            return true;
        }

        private static string WindowKey(PluginInfo plugin, ScriptContext context)
        {
            // For example, file a.pex with key P1 gives "a.pex|P1", and a null key becomes empty,
            // giving "a.pex|".
            return plugin.FilePath + "|" + (context.Key ?? string.Empty);
        }

        private static void Activate(Window window)
        {
            // A minimized window is restored before activation so that it actually comes into
            // view.
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
        }

        /// <summary>Размества отваряния прозорец малко встрани от последния, за да не легне върху него.</summary>
        private void Cascade(Window window)
        {
            // Uses the last visible, normal-state window the dictionary enumerates; minimized or
            // maximized windows are skipped. For example, a last window at Left 100, Top 80 puts
            // the new one at 128, 108. With no such window, the new one keeps its own startup
            // location.
            Window last = _windows.Values.LastOrDefault(x => x.IsVisible && x.WindowState == WindowState.Normal);
            if (last == null) return;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = last.Left + 28;
            window.Top = last.Top + 28;
        }

        // ---- превръщане на заявка в действие ----

        /// <summary>
        /// <para>Приема готовите редове на скрипт и ги добавя в сметката през
        /// <see cref="TransferRows"/>; без него само показва съобщение.</para>
        /// </summary>
        public void RequestTransfer(EstimateTransfer transfer, ScriptContext context, Window owner)
        {
            // Nothing happens for a null or empty transfer or after Dispose, so an empty script
            // result shows no message.
            if (transfer == null || transfer.Rows.Count == 0 || _disposed) return;
            // The delegate is read once so the null check and the call use the same value. Errors
            // from the application's code are logged in full and shown briefly, and are never
            // passed back to the script window.
            Action<EstimateTransfer, ScriptContext, Window> transferRows = TransferRows;
            if (transferRows == null)
            {
                MessageDialog.Alert("Редовете се добавят в сметката от Project Estimator.", "Добавяне в сметката");
                return;
            }
            try
            {
                // Dialogs raised by the application get the script window as owner, or the main
                // window when none is given.
                transferRows(transfer, context, owner ?? _owner);
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: редовете не се добавиха в сметката - " + ex);
                MessageDialog.Alert("Редовете не се добавиха в сметката:\n" + ex.Message, "Добавяне в сметката");
            }
        }

        /// <summary>
        /// <para>Прилага новите начала на задачите в графика през <see cref="MoveTasks"/>;
        /// без него само показва съобщение.</para>
        /// </summary>
        public void RequestMoveTasks(IList<ScheduleStartRequest> requests, ScriptContext context, Window owner)
        {
            // Follows the same pattern as RequestTransfer. Null or empty lists and a disposed host
            // return silently, a missing MoveTasks only shows a message, and exceptions are logged
            // with their stack and shown with their message.
            if (requests == null || requests.Count == 0 || _disposed) return;
            Action<IList<ScheduleStartRequest>, ScriptContext, Window> moveTasks = MoveTasks;
            if (moveTasks == null)
            {
                MessageDialog.Alert("Задачите се местят в графика от Project Estimator.", "Новите начала в графика");
                return;
            }
            try
            {
                moveTasks(requests, context, owner ?? _owner);
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: началата не се приложиха в графика - " + ex);
                MessageDialog.Alert("Началата не се приложиха в графика:\n" + ex.Message, "Новите начала в графика");
            }
        }

        /// <summary>
        /// <para>Прилага поисканите промени в сметката през <see cref="ChangeEstimate"/>;
        /// без него само показва съобщение.</para>
        /// </summary>
        public void RequestChangeEstimate(IList<EstimateChangeRequest> requests, ScriptContext context, Window owner)
        {
            // Follows the same pattern for estimate changes, going through ChangeEstimate.
            if (requests == null || requests.Count == 0 || _disposed) return;
            Action<IList<EstimateChangeRequest>, ScriptContext, Window> changeEstimate = ChangeEstimate;
            if (changeEstimate == null)
            {
                MessageDialog.Alert("Сметката се променя от Project Estimator.", "Промени в сметката");
                return;
            }
            try
            {
                changeEstimate(requests, context, owner ?? _owner);
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: промените не се записаха в сметката - " + ex);
                MessageDialog.Alert("Промените не се записаха в сметката:\n" + ex.Message, "Промени в сметката");
            }
        }

        /// <summary>Съобщава на прозорците на скриптове с този ключ, че данните са променени.</summary>
        public void NotifyDataChanged(string key)
        {
            foreach (ScriptHostWindow window in _windows.Values)
            {
                // Matches the context key exactly and case-sensitively, unlike the window lookup
                // in Run; windows for other keys are not touched.
                if (string.Equals(window.Context.Key, key, StringComparison.Ordinal)) window.DataChanged();
            }
        }

        public void CloseWindows(string key)
        {
            // Iterates over a copy because each Close fires the Closed handler, which removes that
            // window from _windows.
            foreach (ScriptHostWindow window in _windows.Values.ToList())
            {
                if (string.Equals(window.Context.Key, key, StringComparison.Ordinal)) window.Close();
            }
        }

        public void CloseAllWindows()
        {
            // Uses a snapshot again, since every close removes its entry from the dictionary.
            foreach (ScriptHostWindow window in _windows.Values.ToList()) window.Close();
        }

        /// <summary>
        /// Checks every open window against the current catalog, then raises PluginsChanged. It
        /// always runs on the dispatcher thread, either called directly or through BeginInvoke.
        /// </summary>
        private void OnPluginsChanged()
        {
            if (_disposed) return;
            foreach (ScriptHostWindow window in _windows.Values.ToList())
            {
                // Lookup is by file path. A missing file leaves the window open and only sets a
                // notice.
                PluginInfo current = _catalog != null ? _catalog.Find(window.Plugin.FilePath) : null;
                if (current == null)
                {
                    window.Notice = "файлът на скрипта вече го няма";
                }
                else if (!string.Equals(current.Hash, window.Plugin.Hash, StringComparison.Ordinal))
                {
                    // Changed code is checked again: if it needs approval and Settings does not
                    // grant write to the new PluginInfo, the window turns read-only before the new
                    // plugin is swapped in.
                    bool denied = current.NeedsApproval && !Settings.IsWriteGranted(current);
                    window.WriteDenied = denied; // новият код чака решение — до отговора пуска само за четене
                    window.UpdatePlugin(current);
                    window.Notice = denied ? "новата версия чака разрешение за правата си (таб „Скриптове“ → „Мениджър“)" : null;
                }
                else if (window.Notice != null && !window.WriteDenied)
                {
                    window.Notice = null;
                }
            }
            EventHandler changed = PluginsChanged;
            if (changed != null) changed(this, EventArgs.Empty);
        }

        public void SetEnabled(PluginInfo plugin, bool enabled)
        {
            // If the script is already in the requested state, nothing is saved and no refresh
            // happens.
            if (plugin == null || Settings.IsEnabled(plugin) == enabled) return;
            Settings.SetEnabled(plugin, enabled);
            SaveSettings();
            OnPluginsChanged();
        }

        public void GrantWrite(PluginInfo plugin)
        {
            if (plugin == null) return;
            Settings.GrantWrite(plugin);
            // Dropping the session refusal stops Run from opening this code read-only later.
            _readOnlyHashes.Remove(plugin.Hash);
            SaveSettings();
            ApplyWriteRight(plugin);
            OnPluginsChanged();
        }

        public void RevokeWrite(PluginInfo plugin)
        {
            if (plugin == null) return;
            // A revoked script is not added to _readOnlyHashes, so its next new window asks again.
            // Open windows with this hash turn read-only if the script needs approval.
            Settings.RevokeWrite(plugin);
            SaveSettings();
            ApplyWriteRight(plugin);
            OnPluginsChanged();
        }

        /// <summary>Отвореният скрипт заживява с новите си права веднага — без затваряй-и-пусни.</summary>
        private void ApplyWriteRight(PluginInfo plugin)
        {
            foreach (ScriptHostWindow window in _windows.Values)
            {
                // Matches by hash, so every open window running this exact code changes, whatever
                // its key.
                if (string.Equals(window.Plugin.Hash, plugin.Hash, StringComparison.Ordinal))
                {
                    window.WriteDenied = plugin.NeedsApproval && !Settings.IsWriteGranted(plugin);
                    window.Notice = null;
                }
            }
        }

        public void SetCompanyFolder(string folder)
        {
            // Blank or whitespace input clears the company folder; other input is trimmed. Case is
            // ignored, so " Scripts " against a saved "scripts" changes nothing.
            folder = string.IsNullOrWhiteSpace(folder) ? string.Empty : folder.Trim();
            if (string.Equals(folder, Settings.CompanyFolder ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                return;
            Settings.CompanyFolder = folder;
            SaveSettings();
            // The catalog receives its folders only when it is constructed, so a new folder means
            // a new catalog and a fresh background load.
            CreateCatalog();
            OnPluginsChanged();
        }

        /// <summary>Избира фирмената папка с диалога — само ако има такъв.</summary>
        public bool ChooseCompanyFolder()
        {
            if (PickFolder == null) return false;
            // The dialog starts in the current company folder only if that folder still exists. An
            // empty or cancelled choice returns false and leaves settings unchanged.
            string start = !string.IsNullOrEmpty(Settings.CompanyFolder) && Directory.Exists(Settings.CompanyFolder)
                ? Settings.CompanyFolder : null;
            string folder = PickFolder("Фирмена папка със скриптове (.pex)", start);
            if (string.IsNullOrEmpty(folder)) return false;
            SetCompanyFolder(folder);
            return true;
        }

        private void SaveSettings()
        {
            try
            {
                // Save failures are logged and shown but not rethrown, so the change in memory
                // still applies for this session.
                Settings.Save(_settingsPath);
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: настройките на скриптовете не се записаха - " + ex.Message);
                MessageDialog.Alert("Настройките на скриптовете не могат да се запишат:\n" + _settingsPath +
                    "\n\n" + ex.Message, "Скриптове");
            }
        }

        /// <summary>Отваря личната папка — създава я първо, за да има накъде да гледа.</summary>
        public void OpenPersonalFolder()
        {
            try
            {
                // Creating a folder that already exists is harmless. Only a real creation error
                // stops here, with a message.
                Directory.CreateDirectory(PersonalFolder);
            }
            catch (Exception ex)
            {
                MessageDialog.Alert("Личната папка със скриптове не може да се създаде:\n" + PersonalFolder +
                    "\n\n" + ex.Message, "Скриптове");
                return;
            }
            OpenFolder(PersonalFolder);
        }

        public static void OpenFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                MessageDialog.Alert("Папката не съществува:\n" + folder, "Скриптове");
                return;
            }
            try
            {
                // The path is quoted so folders with spaces reach Explorer as one argument. Start
                // failures are only logged.
                Process.Start("explorer.exe", "\"" + folder + "\"");
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: папката не се отвори - " + ex.Message);
            }
        }

        public static void ShowFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                // A missing file falls back to opening its containing folder. An empty path passes
                // null and ends in OpenFolder's message.
                OpenFolder(string.IsNullOrEmpty(path) ? null : Path.GetDirectoryName(path));
                return;
            }
            try
            {
                // The /select switch opens Explorer with the file highlighted in its folder.
                Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: файлът не се показа - " + ex.Message);
            }
        }

        public void ShowManager()
        {
            var window = new PluginManagerWindow(this);
            if (_owner != null && _owner.IsLoaded) window.Owner = _owner;
            // Shown modally, so this call returns only after the manager window closes.
            window.ShowDialog();
        }

        /// <summary>Българското име на мястото за показване.</summary>
        public static string PlaceName(string place)
        {
            // Unknown places come back unchanged, and null becomes empty.
            switch (place)
            {
                case "СТАРТ": return "Старт";
                case "СМЕТКА": return "Сметка";
                case "ГРАФИК": return "График";
                case "КОЛИЧЕСТВА": return "Количества";
                case "БАЗА": return "База";
                case "ВСЯКЪДЕ": return "Навсякъде";
                default: return place ?? string.Empty;
            }
        }

        public void Dispose()
        {
            // Windows are closed first. Then the flag stops later events and requests, and the
            // catalog is unsubscribed, disposed and cleared.
            if (_disposed) return;
            CloseAllWindows();
            _disposed = true;
            if (_catalog != null)
            {
                _catalog.Changed -= Catalog_Changed;
                _catalog.Dispose();
                _catalog = null;
            }
        }
    }
}
