/*
 * Runs the .peq drawing-based quantities document as a separate mode of the main window.
 * QuantitiesDocument answers the window's new, open, save, autosave and recovery calls by
 * delegating to one QuantitiesHost, which it creates lazily. The host owns the document host, the
 * view model, the view and six ribbon tabs. State flows upward: every document-host change calls
 * PublishState, which feeds OnHostStateChanged; that method caches the flag, path and name,
 * updates the title and raises StateChanged. Edits, replacements and selection changes tell the
 * window that the "КОЛИЧЕСТВА" script data changed. Close leaves the mode and unloads the
 * document.
 */
namespace ProjectEstimator.MainView
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using PECommon.Services;
    using PECore;
    using PEHelp;
    using EldaDorView;
    using SysaRioView;
    using PETheme.Controls;

    /// <summary>
    /// Документът „Количествени сметки“ (.peq) като отделен режим на главния
    /// прозорец: Нов, Отвори, Запази и автоматичното запазване минават през
    /// <see cref="ISecondaryDocument"/>, както при другите отделни режими.
    /// </summary>
    internal sealed class QuantitiesDocument : ISecondaryDocument
    {
        private readonly MainView _window;
        private QuantitiesHost _host;
        private bool _isActive;
        /// <summary>
        /// These three fields are copies written only by OnHostStateChanged; nothing else updates
        /// them.
        /// </summary>
        private bool _isChanged;
        private string _filePath = string.Empty;
        private string _suggestedFileName = "Количества";

        public QuantitiesDocument(MainView window)
        {
            _window = window;
        }

        public event EventHandler StateChanged;

        public string Extension => "peq";

        public string FileFilter => "Количества от чертежи (*.peq)|*.peq";

        public string DocumentName => "количества";

        public string NewDocumentHeader => "Нови к-ва";

        public bool IsActive => _isActive;

        public bool IsChanged => _isActive && _isChanged;

        public string FilePath => _filePath;

        public string SuggestedFileName => _suggestedFileName;

        /// <summary>
        /// Моделът на изгледа на режима, или null, докато режимът не е създаден.
        /// </summary>
        internal QuantitiesViewModel ViewModel => _host == null ? null : _host.ViewModel;

        public bool Open(string path)
        {
            bool opened = false;
            // If the call throws, opened is never set, so the mode is not entered and false is
            // returned.
            TryExecute.ThisCriticalCode("Отваряне на количества", () => opened = GetHost().Open(path));
            if (opened)
            {
                Activate();
            }

            return opened;
        }

        public bool CreateNew()
        {
            bool created = false;
            TryExecute.ThisCriticalCode("Нови количества", () =>
                                                               {
                                                                   // created is set only after CreateNew returns, so a
                                                                   // throwing call leaves the mode unentered.
                                                                   GetHost().CreateNew();
                                                                   created = true;
                                                               });
            if (created)
            {
                Activate();
            }

            return created;
        }

        public byte[] GetBytesForSaving()
        {
            return _host == null ? null : _host.GetBytesForSaving();
        }

        public bool IsChangedOnDisk(string path)
        {
            return _host != null && _host.IsChangedOnDisk(path);
        }

        public string ValidateSaveTarget(string path)
        {
            return null;
        }

        public void CommitSaved(string path, byte[] savedContent)
        {
            if (_host != null)
            {
                _host.CommitSaved(path, savedContent);
            }
        }

        public byte[] GetBytesForAutoSave()
        {
            // Autosave produces bytes only while the mode is active and a host exists; otherwise
            // it returns null.
            return _isActive && _host != null ? _host.GetBytesForAutoSave() : null;
        }

        public bool Recover(byte[] content, string originalPath)
        {
            bool recovered = false;
            TryExecute.ThisCode(() =>
                                    {
                                        // recovered stays false when the call throws or the host
                                        // rejects the content as invalid, and the mode is then not
                                        // entered.
                                        recovered = GetHost().Recover(content, originalPath);
                                    });
            if (recovered)
            {
                Activate();
            }

            return recovered;
        }

        public void Close()
        {
            if (!_isActive)
            {
                return;
            }

            _isActive = false;
            if (_host != null)
            {
                // Режимът излиза от прозореца, а документът се освобождава.
                _window.LeaveSecondaryMode(_host.Mode);
                // Unlike the scripts mode, the document is released here. The host and its views
                // are kept, so a reopen needs a fresh Open or CreateNew.
                _host.Unload();
            }

            // Sent even when no host was ever created; it uses the same place key as the
            // data-changed notices.
            _window.OnScriptSourceClosed("КОЛИЧЕСТВА");
            RaiseStateChanged();
        }

        public void SetLicense(bool isLicenseActive)
        {
            if (_host != null)
            {
                _host.SetEnabled(isLicenseActive);
            }
        }

        private void Activate()
        {
            _isActive = true;
            _window.EnterSecondaryMode(_host.Mode);

            // Runs after _isActive is set, so the callback into OnHostStateChanged also writes the
            // window title.
            _host.PublishState();
            RaiseStateChanged();
        }

        /// <summary>
        /// A null path is stored as empty, and a blank suggestion falls back to "Количества".
        /// </summary>
        internal void OnHostStateChanged(bool isChanged, string filePath, string suggestedFileName)
        {
            _isChanged = isChanged;
            _filePath = filePath ?? string.Empty;
            _suggestedFileName = string.IsNullOrWhiteSpace(suggestedFileName)
                                    ? "Количества"
                                    : suggestedFileName;

            if (_isActive && _host != null)
            {
                // Само името на файла и знак за промяна.
                string name = string.IsNullOrEmpty(_filePath)
                                 ? "[нови количества]"
                                 : System.IO.Path.GetFileName(_filePath);
                // Example: an edited "Etaj2.peq" gets the title "Etaj2.peq*"; an unsaved new
                // document shows "[нови количества]".
                _window.SetSecondaryTitle(_host.Mode, name + (_isChanged ? "*" : string.Empty));
            }

            RaiseStateChanged();
        }

        private void RaiseStateChanged()
        {
            EventHandler handler = StateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Режимът се създава лениво, при първото отваряне на документ.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private QuantitiesHost GetHost()
        {
            if (_host == null)
            {
                // Built once, so later Open or CreateNew calls after a Close reuse the same views
                // and tabs.
                _host = new QuantitiesHost(this, _window);
            }

            return _host;
        }
    }

    /// <summary>
    /// Зрителят и лентите на режима „Количествени сметки“: Чертане, Страници,
    /// Изглед, Извеждане, Скриптове и Помощ, заедно с документа .peq.
    /// </summary>
    internal sealed class QuantitiesHost
    {
        private readonly QuantitiesDocument _document;
        private readonly QuantitiesDocumentHost _documentHost;
        private readonly QuantitiesViewModel _viewModel;
        private readonly QuantitiesView _view;
        private readonly QuantitiesDrawingTabView _drawingTab;
        private readonly QuantitiesPagesTabView _pagesTab;
        private readonly QuantitiesViewTabView _viewTab;
        private readonly QuantitiesExportTabView _exportTab;
        private readonly ScriptsRibbonTab _scriptsTab;
        private readonly QuantitiesHelpTabView _helpTab;

        internal QuantitiesViewModel ViewModel { get { return _viewModel; } }

        public SecondaryMode Mode { get; private set; }

        public QuantitiesHost(QuantitiesDocument document, MainView window)
        {
            _document = document;

            _documentHost = new QuantitiesDocumentHost();
            // Every document-host state change is passed up to QuantitiesDocument through
            // PublishState.
            _documentHost.StateChanged += (sender, e) => PublishState();

            _viewModel = new QuantitiesViewModel(_documentHost)
                             {
                                 Dialogs = new QuantitiesWindowDialogs(),

                                 // Прехвърлянето в сметката е дело на главния прозорец.
                                 TransferToEstimate = window.TransferFromQuantities
                             };

            _view = new QuantitiesView { DataContext = _viewModel };
            _drawingTab = new QuantitiesDrawingTabView { DataContext = _viewModel };
            _pagesTab = new QuantitiesPagesTabView { DataContext = _viewModel };
            _viewTab = new QuantitiesViewTabView { DataContext = _viewModel };
            _exportTab = new QuantitiesExportTabView { DataContext = _viewModel };
            // The scripts tab is created by the window for the "КОЛИЧЕСТВА" place. The help tab
            // binds to the window's help model, not to this view model.
            _scriptsTab = window.CreateScriptsTab("КОЛИЧЕСТВА");
            _helpTab = new QuantitiesHelpTabView { DataContext = window.HelpTabViewModel };

            // Промяна или подмяна на документа опреснява данните за скриптовете.
            _documentHost.DocumentEdited += (sender, e) => window.OnScriptDataChanged("КОЛИЧЕСТВА");
            _documentHost.DocumentReplaced += (sender, e) => window.OnScriptDataChanged("КОЛИЧЕСТВА");

            // Смяната на избраните маркировки също опреснява данните.
            _viewModel.Model.PropertyChanged += (sender, e) =>
                                                    {
                                                        // Only the SelectedMarkups property matters here;
                                                        // other model changes do not trigger a script-data
                                                        // refresh.
                                                        if (e.PropertyName == "SelectedMarkups")
                                                        {
                                                            window.OnScriptDataChanged("КОЛИЧЕСТВА");
                                                        }
                                                    };

            var status = new QuantitiesStatusView { DataContext = _viewModel, HorizontalAlignment = HorizontalAlignment.Stretch };

            Mode = new SecondaryMode
                       {
                           View = _view,
                           Tabs = new RibbonTab[] { _drawingTab, _pagesTab, _viewTab, _exportTab, _scriptsTab, _helpTab },
                           StatusView = status,
                           UndoCommand = _documentHost.UndoCommand,
                           RedoCommand = _documentHost.RedoCommand,
                           InputBindings = CreateInputBindings(),
                           SetLicense = SetEnabled
                       };
        }

        /// <summary>
        /// Returns false after an alert for invalid content or a read error; invalid content is
        /// also logged. Other exceptions reach the TryExecute wrapper in QuantitiesDocument.Open. A
        /// converted file still opens and returns true.
        /// </summary>
        public bool Open(string path)
        {
            try
            {
                _documentHost.Open(path);
                if (_documentHost.IsConvertedFromPrototype)
                {
                    DialogService.Alert(
                        string.Format(
                            "Файлът „{0}“ е от прототипа PE Quantities и е преобразуван в новия формат."
                            + "\n\nОригиналът не се променя - при запис изберете име за новия файл.",
                            Path.GetFileName(path)),
                        "Отваряне на количества",
                        400);
                }

                return true;
            }
            catch (InvalidDataException ex)
            {
                PECore.ErrorTrace.Info(string.Format("Количества: отказано отваряне - {0}: {1}", path, ex.Message));
                DialogService.Alert(
                    string.Format("Файлът не може да бъде отворен като количества:\n{0}\n\n{1}", path, ex.Message),
                    "Отваряне на количества",
                    400);
                return false;
            }
            catch (IOException ex)
            {
                DialogService.Alert(
                    string.Format("Файлът не може да бъде прочетен:\n{0}\n\n{1}", path, ex.Message),
                    "Отваряне на количества",
                    400);
                return false;
            }
        }

        public void CreateNew()
        {
            _documentHost.CreateNew();
        }

        public byte[] GetBytesForSaving()
        {
            // Незаписаното от панела се пренася в документа преди записа.
            _viewModel.PrepareForSaving();
            // The serialization runs after PrepareForSaving, so the bytes include what the panel
            // had not yet written into the document.
            return _documentHost.GetBytesForSaving();
        }

        public byte[] GetBytesForAutoSave()
        {
            return _documentHost.GetBytesForAutoSave();
        }

        public bool Recover(byte[] content, string originalPath)
        {
            try
            {
                // Only InvalidDataException is turned into false; it is logged and no dialog is
                // shown.
                _documentHost.Recover(content, originalPath);
                return true;
            }
            catch (InvalidDataException ex)
            {
                PECore.ErrorTrace.Info(string.Format("Количества: възстановяването не успя - {0}", ex.Message));
                return false;
            }
        }

        public bool IsChangedOnDisk(string path)
        {
            return _documentHost.IsChangedOnDisk(path);
        }

        public void CommitSaved(string path, byte[] savedContent)
        {
            _documentHost.CommitSaved(path, savedContent);
        }

        /// <summary>
        /// Освобождава документа при затваряне на режима.
        /// </summary>
        public void Unload()
        {
            _documentHost.Unload();
        }

        public void SetEnabled(bool isEnabled)
        {
            // The help tab is not touched here, so it keeps its current enabled state.
            _view.IsEnabled = isEnabled;
            _drawingTab.IsEnabled = isEnabled;
            _pagesTab.IsEnabled = isEnabled;
            _viewTab.IsEnabled = isEnabled;
            _exportTab.IsEnabled = isEnabled;
            _scriptsTab.IsEnabled = isEnabled;
        }

        public void PublishState()
        {
            // A document without a path suggests its Title; one with a path suggests its file name
            // without extension, so "D:\Obekt\Etaj2.peq" gives "Etaj2".
            string title = _documentHost.Document.Title;
            _document.OnHostStateChanged(
                _documentHost.IsChanged,
                _documentHost.FilePath,
                string.IsNullOrEmpty(_documentHost.FilePath) ? title : Path.GetFileNameWithoutExtension(_documentHost.FilePath));
        }

        private List<System.Windows.Input.InputBinding> CreateInputBindings()
        {
            // Only undo and redo are bound; this mode has no run shortcut.
            return new List<System.Windows.Input.InputBinding>
                       {
                           new System.Windows.Input.KeyBinding(
                               _documentHost.UndoCommand,
                               new System.Windows.Input.KeyGesture(
                                   System.Windows.Input.Key.Z,
                                   System.Windows.Input.ModifierKeys.Control)),
                           new System.Windows.Input.KeyBinding(
                               _documentHost.RedoCommand,
                               new System.Windows.Input.KeyGesture(
                                   System.Windows.Input.Key.Y,
                                   System.Windows.Input.ModifierKeys.Control))
                       };
        }
    }
}
