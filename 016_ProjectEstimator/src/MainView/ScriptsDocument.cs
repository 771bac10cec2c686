/*
 * Runs the .pex script editor as a separate mode of the main window and feeds its preview with
 * data taken from estimate, quantities, schedule or database files. ScriptPreviewData picks a data
 * file by its extension, either from the file history or from a dialog, and turns it into script
 * tables. ScriptsDocument answers the window's new, open, save, autosave and recovery calls and
 * keeps the last saved bytes so it can detect changes made on disk. It creates a single
 * ScriptsHost on first use, which wraps the ScriptIde and builds the mode. Every entry follows the
 * same order: Prepare, then the editor's Load, then Activate.
 */
namespace ProjectEstimator.MainView
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using PECommon.Services;
    using PEHelp;
    using SysaRio;
    using SysaRioTables;
    using SysaRioView;
    using PETheme.Controls;

    /// <summary>
    /// Данните за прегледа на скриптовете: избор на файл от диска (сметка,
    /// количества, график или база) и зареждането му като таблици за скрипта.
    /// </summary>
    internal sealed class ScriptPreviewData : IScriptPreviewProvider
    {
        /// <summary>
        /// Set by ScriptsHost.CapturePrevious when the mode is entered while the main window holds
        /// a supported file; otherwise it stays null.
        /// </summary>
        public PreviewChoice DefaultChoice { get; set; }

        /// <summary>
        /// Изборът на данни за прегледа според разширението на файла, или null,
        /// ако файлът липсва или видът му не се поддържа.
        /// </summary>
        public static PreviewChoice ChoiceFor(string path)
        {
            // A null, blank or missing path returns null before the extension is checked. The
            // match ignores case: for example "Obekt.PE7" becomes ".pe7" and gives the label
            // "Сметка · Obekt.PE7" with the place "СМЕТКА".
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return null;
            }

            string fileName = Path.GetFileName(path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                // The third argument is the place key. Load switches on these exact strings, and
                // CapturePrevious stores them as PreviousPlace, so the spellings must stay
                // identical in all three places.
                case ".pe7":
                    return new PreviewChoice(path, "Сметка · " + fileName, "СМЕТКА");
                case ".peq":
                    return new PreviewChoice(path, "Количества · " + fileName, "КОЛИЧЕСТВА");
                case ".pegantt":
                    return new PreviewChoice(path, "График · " + fileName, "ГРАФИК");
                case ".xdb":
                    return new PreviewChoice(path, "База · " + fileName, "БАЗА");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Walks the file history in order and keeps only entries that still exist and have a
        /// supported extension. It drops repeats and returns at most the first 12 choices.
        /// </summary>
        public IList<PreviewChoice> RecentChoices()
        {
            var choices = new System.Collections.Generic.List<PreviewChoice>();
            try
            {
                var history = PESettings.Settings.FileHistory == null
                                  ? null
                                  : PESettings.Settings.FileHistory.History;
                if (history != null)
                {
                    // ToList makes a separate list, so the loop walks that list and not the
                    // settings' own collection.
                    foreach (PESettings.FileModel entry in System.Linq.Enumerable.ToList(history))
                    {
                        // Null entries are skipped. ChoiceFor also returns null for files that
                        // have since been deleted or moved, so those drop out as well.
                        PreviewChoice choice = entry == null ? null : ChoiceFor(entry.FullPath);
                        // Repeats are detected with List.Contains, which relies on PreviewChoice's
                        // own equality.
                        if (choice != null && !choices.Contains(choice))
                        {
                            choices.Add(choice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading the settings is only logged, and the choices gathered so
                // far are still returned, which may be an empty list.
                PECore.ErrorTrace.Info("ПЕ Скрипт: последните файлове не се прочетоха - " + ex.Message);
            }

            // The limit is applied after repeats are removed, so up to 12 distinct files are
            // shown.
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(choices, 12));
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, when the file sits in the program folder, or
        /// when its extension is unsupported; the last two cases show an alert first.
        /// </summary>
        public PreviewChoice Browse(System.Windows.Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
                             {
                                 Title = "Данни за прегледа на скрипта",
                                 Filter = "Сметки, количества, графици и бази (*.pe7;*.peq;*.pegantt;*.xdb)"
                                          + "|*.pe7;*.peq;*.pegantt;*.xdb",
                                 CheckFileExists = true
                             };
            if (dialog.ShowDialog(owner) != true)
            {
                return null;
            }

            // This check comes before ChoiceFor, so a file in the program folder is refused even
            // if its extension is supported.
            if (ScriptFileReader.InProgramFolder(dialog.FileName))
            {
                PETheme.Controls.MessageDialog.Alert(
                    "Файловете в папката на програмата (базите, шаблоните, примерите) не се дават на "
                    + "скриптовете. Изберете файл на друго място.",
                    "Данни за прегледа");
                return null;
            }

            PreviewChoice choice = ChoiceFor(dialog.FileName);
            // This case is reached only when the user types a name of another kind, because the
            // dialog's filter limits the listing but not what can be typed.
            if (choice == null)
            {
                PETheme.Controls.MessageDialog.Alert(
                    "Данни може да се вземат от сметка (.pe7), количества (.peq), график (.pegantt) "
                    + "или база (.xdb).",
                    "Данни за прегледа");
            }

            return choice;
        }

        /// <summary>
        /// Starts from a Library request. A null or "none" choice, or one pointing into the program
        /// folder, builds the tables from the library alone, so a stored choice never makes a
        /// script read a program-folder file.
        /// </summary>
        public IScriptTables Load(PreviewChoice choice)
        {
            var request = new ScriptTablesRequest { Section = ScriptSection.Library };
            if (choice == null || choice.IsNone || ScriptFileReader.InProgramFolder(choice.FilePath))
            {
                return ScriptTablesBuilder.Build(request);
            }

            string filePath = choice.FilePath;
            // Each place sets the section, the loaded data and the file path. A place outside the
            // four falls through and builds a Library request. Exceptions thrown by the loaders
            // are not caught here and reach the caller.
            switch (choice.Place)
            {
                case "СМЕТКА":
                    request.Section = ScriptSection.Estimate;
                    request.Estimate = ScriptFileReader.LoadEstimate(filePath);
                    break;
                case "КОЛИЧЕСТВА":
                    request.Section = ScriptSection.Quantities;
                    request.Quantities = EldaDor.QuantitiesSerializer.Load(filePath);
                    request.QuantitiesFilePath = filePath;
                    break;
                case "ГРАФИК":
                    request.Section = ScriptSection.Schedule;
                    request.StandaloneSchedule = ScriptFileReader.LoadSchedule(filePath);
                    request.StandaloneScheduleFilePath = filePath;
                    break;
                case "БАЗА":
                    request.Section = ScriptSection.Database;
                    // The whole database file is read into memory and parsed from the bytes.
                    request.Database = VelsaVo.Editing.XdbEditorDocument.Load(File.ReadAllBytes(filePath));
                    request.DatabaseFilePath = filePath;
                    break;
            }

            return ScriptTablesBuilder.Build(request);
        }
    }

    /// <summary>
    /// Документът „Скриптове“ (.pex) като отделен режим на главния прозорец:
    /// Нов, Отвори, Запази и автоматичното запазване минават през
    /// <see cref="ISecondaryDocument"/>, както при другите отделни режими.
    /// </summary>
    internal sealed class ScriptsDocument : ISecondaryDocument
    {
        private readonly MainView _window;
        private ScriptsHost _host;
        private bool _isActive;
        /// <summary>
        /// Holds the exact bytes last read or written. IsChangedOnDisk compares against them, and
        /// null (a new or recovered script) means a change on disk is never reported.
        /// </summary>
        private byte[] _savedContent;
        /// <summary>
        /// Text handed in by NewFromText, together with its UTC time in _pendingAt. The next
        /// CreateNew uses it only while it is still fresh.
        /// </summary>
        private string _pendingText;
        private DateTime _pendingAt;

        public ScriptsDocument(MainView window)
        {
            _window = window;
        }

        public event EventHandler StateChanged;

        public string Extension
        {
            get { return "pex"; }
        }

        public string FileFilter
        {
            get { return "Скриптове на ПЕ Скрипт (*.pex)|*.pex"; }
        }

        public string DocumentName
        {
            get { return "скрипт"; }
        }

        public string NewDocumentHeader
        {
            get { return "Нов скрипт"; }
        }

        public bool IsActive
        {
            get { return _isActive; }
        }

        public bool IsChanged
        {
            // Always false while the mode is inactive, even if the editor still holds edited text.
            get { return _isActive && _host != null && _host.Ide.IsChanged; }
        }

        public string FilePath
        {
            // Before the first document the host does not exist, so this returns an empty string
            // rather than null.
            get { return _host == null ? string.Empty : _host.Ide.FilePath; }
        }

        public string SuggestedFileName
        {
            get { return _host == null ? "Скрипт" : _host.Ide.SuggestedFileName; }
        }

        public bool Open(string path)
        {
            // Четенето е преди всичко друго: заменя ли лентите, преди да е ясно дали
            // файлът се чете, оставя прозореца с нови ленти за съдържание, което той
            // не съдържа.
            string text;
            byte[] content;
            try
            {
                content = File.ReadAllBytes(path);
                text = ReadText(content);
            }
            catch (Exception ex)
            {
                DialogService.Alert(
                    string.Format("Файлът не може да бъде прочетен:\n{0}\n\n{1}", path, ex.Message),
                    "Отваряне на скрипт",
                    400);
                return false;
            }

            // Prepare runs only after the read succeeds and before Activate, so
            // CurrentDocumentPath still names the main window's own document.
            ScriptsHost host = Prepare();
            // Opening a file discards any pending sample, so a later New cannot pick it up.
            _pendingText = null;
            // The bytes are kept exactly as read, including any BOM, so IsChangedOnDisk compares
            // byte for byte.
            _savedContent = content;

            // Passing false loads the text as unchanged; Recover passes true instead.
            host.Ide.Load(text, path, false);
            Activate();
            return true;
        }

        public bool CreateNew()
        {
            ScriptsHost host = Prepare();

            // Текстът на образец се взема, ако е подаден наскоро; иначе се започва от
            // шаблон за мястото на предишния файл.
            const int MaxTemplateAgeSeconds = 120;
            string text = _pendingText;
            // Example: NewFromText at time t and CreateNew at t+119 s uses the sample. At t+120 s
            // the age equals the limit, so the sample counts as stale and a template is generated.
            if (text == null || DateTime.UtcNow - _pendingAt >= TimeSpan.FromSeconds(MaxTemplateAgeSeconds))
            {
                // With no previous supported file, PreviousPlace is null and the template targets
                // "СМЕТКА".
                text = ScriptTemplates.NewPlugin("Нов скрипт", host.PreviousPlace ?? "СМЕТКА");
            }

            // Cleared whether or not it was used, so one sample seeds at most one new script.
            _pendingText = null;

            // A new script has no saved bytes, so IsChangedOnDisk reports false until the first
            // save.
            _savedContent = null;

            host.Ide.Load(text, string.Empty, false);
            Activate();
            return true;
        }

        public byte[] GetBytesForSaving()
        {
            // The current editor text goes through Encode, so a saved file always starts with a
            // UTF-8 BOM, whatever encoding it was read with.
            return _host == null ? null : Encode(_host.Ide.Text);
        }

        public bool IsChangedOnDisk(string path)
        {
            // Недостъпен файл не се смята за променен.
            try
            {
                // Any byte difference counts as a change, even one only in the BOM or in line
                // endings. A missing file or no baseline gives false.
                return _savedContent != null
                        && File.Exists(path)
                        && !System.Linq.Enumerable.SequenceEqual(File.ReadAllBytes(path), _savedContent);
            }
            catch (IOException)
            {
                return false;
            }
        }

        public string ValidateSaveTarget(string path)
        {
            // Нищо не пречи: файлът е текст.
            return null;
        }

        public void CommitSaved(string path, byte[] savedContent)
        {
            // The bytes actually written become the new baseline for IsChangedOnDisk, and the path
            // is then handed to the editor.
            _savedContent = savedContent;
            if (_host != null)
            {
                _host.Ide.CommitSaved(path);
            }
        }

        /// <summary>
        /// IsChanged is true only when the mode is active and a host exists, so _host is non-null
        /// whenever Encode runs here.
        /// </summary>
        public byte[] GetBytesForAutoSave()
        {
            // Автоматичното запазване е само при промяна — иначе всеки отворен
            // неизползван скрипт пълни архива с копия.
            return IsChanged ? Encode(_host.Ide.Text) : null;
        }

        public bool Recover(byte[] content, string originalPath)
        {
            ScriptsHost host = Prepare();
            // Recovered text has no baseline, so the check for changes on disk stays off until it
            // is saved.
            _savedContent = null;

            // Възстановеното се зарежда като променено.
            host.Ide.Load(ReadText(content), originalPath, true);
            Activate();
            return true;
        }

        public void Close()
        {
            // Close only leaves the mode. The host and its editor stay alive, and the next Open or
            // CreateNew reuses them.
            if (!_isActive)
            {
                return;
            }

            // The flag is cleared before the window leaves the mode, so anything checked during
            // that call already sees an inactive document.
            _isActive = false;
            if (_host != null)
            {
                _window.LeaveSecondaryMode(_host.Mode);
            }

            RaiseStateChanged();
        }

        public void SetLicense(bool isLicenseActive)
        {
            // Does nothing until the host has been created.
            if (_host != null)
            {
                _host.SetEnabled(isLicenseActive);
            }
        }

        /// <summary>
        /// Отваря даден текст като нов незаписан скрипт — същата форма, в която
        /// влиза „Нов скрипт“.
        /// </summary>
        internal void NewFromText(string text)
        {
            // The sample is stored with a timestamp instead of being passed on. The New command
            // reaches CreateNew through ISecondaryDocument; if it never gets there, the text
            // simply expires after MaxTemplateAgeSeconds.
            _pendingText = text;
            _pendingAt = DateTime.UtcNow;

            // Същият вход като „Нов скрипт“ от главния прозорец: минава през
            // командата и всичките й проверки, а не през CreateNew насила.
            _window.FileSystemViewModel.NewSecondaryCommand.Execute(this);
        }

        /// <summary>
        /// Създава режима при нужда; при вход отвън запомня отворения в главния
        /// прозорец файл като данни за прегледа.
        /// </summary>
        private ScriptsHost Prepare()
        {
            ScriptsHost host = GetHost();
            if (!_isActive)
            {
                // Runs only on entry from outside, so opening or creating another script inside
                // the mode keeps the preview data captured on entry. CapturePrevious ignores
                // missing or unsupported paths.
                host.CapturePrevious(_window.CurrentDocumentPath());
            }

            return host;
        }

        private void Activate()
        {
            // The flag is read before it is set; it decides below whether the preview choices are
            // refreshed.
            bool wasActive = _isActive;
            _isActive = true;
            // Called on every activation, including when the mode is already active.
            _window.EnterSecondaryMode(_host.Mode);

            // Изборите за преглед се опресняват само при вход отвън.
            if (!wasActive)
            {
                // The refresh picks up the file history and the default that Prepare has just
                // captured.
                _host.Ide.RefreshPreviewChoices();
            }

            PublishTitle();
            RaiseStateChanged();
        }

        /// <summary>
        /// Wired to the editor's StateChanged in ScriptsHost, so the title and listeners follow
        /// edits, saves and path changes.
        /// </summary>
        internal void OnIdeStateChanged()
        {
            PublishTitle();
            RaiseStateChanged();
        }

        private void PublishTitle()
        {
            if (!_isActive || _host == null)
            {
                return;
            }

            string path = _host.Ide.FilePath;
            string name = string.IsNullOrEmpty(path) ? "[нов скрипт]" : Path.GetFileName(path);
            // Example: an edited "Kalk.pex" gets the title "Kalk.pex*"; an unsaved new script
            // shows "[нов скрипт]".
            _window.SetSecondaryTitle(_host.Mode, name + (_host.Ide.IsChanged ? "*" : string.Empty));
        }

        private void RaiseStateChanged()
        {
            EventHandler handler = StateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static string ReadText(byte[] content)
        {
            // The text is decoded as UTF-8 unless a BOM indicates another encoding. Because
            // detection is on, the BOM is removed and does not appear in the text.
            using (var reader = new StreamReader(new MemoryStream(content), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        private static byte[] Encode(string text)
        {
            // Passing true makes GetPreamble return the BOM. GetBytes never adds it, so it is
            // concatenated by hand; null text saves as the BOM alone.
            var encoding = new UTF8Encoding(true);
            byte[] preamble = encoding.GetPreamble();
            byte[] body = encoding.GetBytes(text ?? string.Empty);
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(preamble, body));
        }

        /// <summary>
        /// Режимът се създава лениво, при първото отваряне на документ.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ScriptsHost GetHost()
        {
            // Built once and kept for the life of the document, so Close and a later reopen share
            // the same editor.
            if (_host == null)
            {
                _host = new ScriptsHost(this, _window);
            }

            return _host;
        }
    }

    /// <summary>
    /// Зрителят и лентите на режима „Скриптове“ — един <see cref="ScriptIde"/>,
    /// управляван от <see cref="ScriptsDocument"/>.
    /// </summary>
    internal sealed class ScriptsHost
    {
        private readonly System.Collections.Generic.IList<RibbonTab> _tabs;
        /// <summary>
        /// The one preview provider shared with the editor; CapturePrevious writes its
        /// DefaultChoice.
        /// </summary>
        private readonly ScriptPreviewData _preview = new ScriptPreviewData();
        public ScriptsHost(ScriptsDocument document, MainView window)
        {
            Ide = new ScriptIde
                      {
                          PluginHost = window.PluginHost,
                          PreviewProvider = _preview
                      };
            Ide.StateChanged += (sender, e) => document.OnIdeStateChanged();
            // Open requests from the editor go through the main window's open command, the same
            // route the window itself uses.
            Ide.OpenRequested += (sender, e) => window.FileSystemViewModel.OpenFileCommand.Execute(e.Path);
            // New requests and sample picks from the tabs both go through NewFromText and so
            // through the window's New command.
            Ide.NewRequested += (sender, e) => document.NewFromText(e.Sample.Text);
            _tabs = ScriptIdeTabs.Create(Ide, sample => document.NewFromText(sample.Text));

            // The last tab returned by ScriptIdeTabs.Create receives the guide group, so that list
            // must not be empty.
            AddGuide(_tabs[_tabs.Count - 1]);
            // Ctrl+Z and Ctrl+Y are bound to the editor's own undo and redo commands.
            Mode = new SecondaryMode
                       {
                           View = Ide,
                           Tabs = _tabs,
                           StatusView = Ide.CreateStatusView(),
                           UndoCommand = Ide.UndoCommand,
                           RedoCommand = Ide.RedoCommand,
                           InputBindings = new System.Collections.Generic.List<System.Windows.Input.InputBinding>
                                               {
                                                   new System.Windows.Input.KeyBinding(
                                                       Ide.UndoCommand,
                                                       new System.Windows.Input.KeyGesture(
                                                           System.Windows.Input.Key.Z,
                                                           System.Windows.Input.ModifierKeys.Control)),
                                                   new System.Windows.Input.KeyBinding(
                                                       Ide.RedoCommand,
                                                       new System.Windows.Input.KeyGesture(
                                                           System.Windows.Input.Key.Y,
                                                           System.Windows.Input.ModifierKeys.Control)),

                                                   // F5 пуска скрипта.
                                                   new System.Windows.Input.KeyBinding(
                                                       Ide.RunCommand,
                                                       new System.Windows.Input.KeyGesture(
                                                           System.Windows.Input.Key.F5))
                                               },
                           SetLicense = SetEnabled
                       };
        }
        public ScriptIde Ide { get; private set; }

        public SecondaryMode Mode { get; private set; }

        /// <summary>
        /// Мястото на данните на файла, който е бил отворен преди влизането в
        /// режима „Скриптове“.
        /// </summary>
        public string PreviousPlace { get; private set; }

        /// <summary>
        /// Запомня дадения файл като данни за прегледа и мястото му като
        /// предишно място на скрипта.
        /// </summary>
        public void CapturePrevious(string path)
        {
            PreviewChoice choice = ScriptPreviewData.ChoiceFor(path);
            if (choice == null)
            {
                // A missing or unsupported file changes nothing, so the earlier default and place
                // are kept.
                return;
            }

            _preview.DefaultChoice = choice;
            PreviousPlace = choice.Place;
        }

        public void SetEnabled(bool isEnabled)
        {
            // Disables the editor and every tab, the help tab included.
            Ide.IsEnabled = isEnabled;
            foreach (RibbonTab tab in _tabs)
            {
                tab.IsEnabled = isEnabled;
            }
        }

        private static void AddGuide(RibbonTab helpTab)
        {
            // Страниците от помощта на програмата за скриптовете.
            var entries = new[]
                              {
                                  new System.Collections.Generic.KeyValuePair<string, string>(
                                      "ScriptsOverviewHelpMenuItem", "ПЕ Скрипт: скриптове"),
                                  new System.Collections.Generic.KeyValuePair<string, string>(
                                      "ScriptsModuleHelpMenuItem", "Модулът „Скриптове“"),
                                  new System.Collections.Generic.KeyValuePair<string, string>(
                                      "ScriptsLanguageHelpMenuItem", "Езикът на ПЕ Скрипт"),
                                  new System.Collections.Generic.KeyValuePair<string, string>(
                                      "ScriptsActionsHelpMenuItem", "Запис в сметката, Excel и файлове"),
                                  new System.Collections.Generic.KeyValuePair<string, string>(
                                      "QuantitiesEstimateHelpMenuItem", "Количествена сметка")
                              };

            var menu = new System.Windows.Controls.ContextMenu();
            foreach (System.Collections.Generic.KeyValuePair<string, string> entry in entries)
            {
                // Each click handler captures its own key, so every item opens its own help page.
                string key = entry.Key;
                var item = new System.Windows.Controls.MenuItem { Header = entry.Value };
                item.Click += (sender, e) => HelpService.Show(key);
                menu.Items.Add(item);
            }

            var guide = new RibbonDropDownButton { Text = "Ръководство" };
            guide.DropDownContent = menu;
            Ui.SetIcon(guide, "school");
            ScreenTip.SetTitle(guide, "Ръководство на ПЕ Скрипт");
            ScreenTip.SetDescription(
                guide,
                "Страниците в помощта на програмата: скриптовете, модулът, езикът, записът в "
                + "сметката и количествената сметка.");

            var group = new RibbonGroup { Header = "Документация" };
            group.Items.Add(guide);
            helpTab.Items.Add(group);
        }
    }
}
