/*
 * Connects the construction-schedule document to the main window and to its «ГРАФИК» script
 * source. ScheduleDocument creates one ScheduleDocumentHost on first use and caches no file state
 * of its own. It reads the changed flag and path live from the host's StandaloneScheduleHost.
 * Document.StateChanged makes ScheduleDocument refresh the title and raise StateChanged. The host
 * separately reports schedule changes, replacements and activity selection to the window's script
 * source. Close leaves the mode, unloads the document and tells the window the script source has
 * closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using PECore;
using PECommon.Services;
using PEModel;
using PESchedulingView;
using SysaRioView;
using PEHelp;
using PERibbon = PETheme.Controls.RibbonTab;

namespace ProjectEstimator.MainView
{
    /// <summary>
    /// The construction-schedule (<c>.pegantt</c>) secondary document. It holds no host
    /// until the first open, create, build-from-data or recovery.
    /// </summary>
    internal sealed class ScheduleDocument : IScheduleDocument
    {
        readonly MainView _window;

        /// <summary>
        /// Created by GetHost on first use and kept after Close.
        /// </summary>
        ScheduleDocumentHost _host;
        bool _isActive;

        /// <summary>The loaded workspace, or <c>null</c> before the first open.</summary>
        internal ScheduleDocumentHost Host => _host;

        public ScheduleDocument(MainView window)
        {
            _window = window;
        }

        public string Extension => "pegantt";

        public string FileFilter => "Графици (*.pegantt)|*.pegantt";

        public string DocumentName => "график";

        public string NewDocumentHeader => "Нов график";

        public bool IsActive => _isActive;

        /// <summary>
        /// Read live from the host; false while inactive or before any host exists.
        /// </summary>
        public bool IsChanged => _isActive && _host != null && _host.Document.IsChanged;

        public string FilePath => _host == null ? string.Empty : _host.Document.FilePath;

        /// <summary>
        /// Example: a path ending in «Обект.pegantt» gives «Обект»; a schedule with no path gives
        /// «График».
        /// </summary>
        public string SuggestedFileName =>
            !string.IsNullOrEmpty(FilePath) ? Path.GetFileNameWithoutExtension(FilePath) : "График";

        public event EventHandler StateChanged;

        /// <summary>
        /// Every exception is caught: the outer message is logged, the innermost is shown, and the
        /// document stays inactive.
        /// </summary>
        public bool Open(string path)
        {
            try
            {
                GetHost().Document.Open(path);
            }
            catch (Exception exception)
            {
                ErrorTrace.Info($"График: отказано отваряне - {path}: {exception.Message}");

                DialogService.Alert(
                    $"Файлът не може да бъде отворен като график:\n{path}\n\n{ReadableMessage(exception)}",
                    "Отваряне на график", 400);

                return false;
            }

            Activate();

            return true;
        }

        /// <summary>
        /// Not wrapped: a host exception propagates and skips Activate; when the call returns, the
        /// result is always true.
        /// </summary>
        public bool CreateNew()
        {
            GetHost().Document.CreateNew();

            Activate();

            return true;
        }

        /// <summary>
        /// Builds the schedule from an existing SchedulingModel and activates it; exceptions
        /// propagate as in CreateNew.
        /// </summary>
        public bool CreateFrom(SchedulingModel scheduling)
        {
            GetHost().Document.CreateFrom(scheduling);

            Activate();

            return true;
        }

        public byte[] GetBytesForSaving() => _host?.Document.GetBytesForSaving();

        public bool IsChangedOnDisk(string path) =>
            _host != null && _host.Document.IsChangedOnDisk(path);

        /// <summary>
        /// Returns null for every path.
        /// </summary>
        public string ValidateSaveTarget(string path) => null;

        public void CommitSaved(string path, byte[] savedContent) =>
            _host?.Document.CommitSaved(path, savedContent);

        /// <summary>
        /// Only an active schedule offers autosave content.
        /// </summary>
        public byte[] GetBytesForAutoSave() =>
            _isActive ? _host?.Document.GetBytesForAutoSave() : null;

        /// <summary>
        /// Every exception yields false, with the innermost message logged and no dialog shown.
        /// </summary>
        public bool Recover(byte[] content, string originalPath)
        {
            try
            {
                GetHost().Document.Recover(content, originalPath);
            }
            catch (Exception exception)
            {
                ErrorTrace.Info($"График: възстановяването не успя - {ReadableMessage(exception)}");

                return false;
            }

            Activate();

            return true;
        }

        public void Close()
        {
            if (!_isActive)
                return;

            _isActive = false;

            if (_host != null)
            {
                _window.LeaveSecondaryMode(_host.Mode);
                _host.Document.Unload();
            }

            // Sent on every close of an active schedule.
            _window.OnScriptSourceClosed("ГРАФИК");

            RaiseStateChanged();
        }

        /// <summary>
        /// Does nothing before the first host exists.
        /// </summary>
        public void SetLicense(bool isLicenseActive)
        {
            _host?.SetEnabled(isLicenseActive);
        }

        /// <summary>
        /// Called only after GetHost; the flag is set first because PublishTitle returns early
        /// while inactive.
        /// </summary>
        void Activate()
        {
            _isActive = true;
            _window.EnterSecondaryMode(_host.Mode);
            PublishTitle();
            RaiseStateChanged();
        }

        /// <summary>
        /// Handles the host document's StateChanged.
        /// </summary>
        void OnDocumentStateChanged(object sender, EventArgs e)
        {
            PublishTitle();
            RaiseStateChanged();
        }

        void PublishTitle()
        {
            // Only an open schedule sets the window title.
            if (!_isActive || _host == null)
                return;

            var name = string.IsNullOrEmpty(_host.Document.FilePath)
                ? "[нов график]"
                : Path.GetFileName(_host.Document.FilePath);

            _window.SetSecondaryTitle(_host.Mode, name + (_host.Document.IsChanged ? "*" : string.Empty));
        }

        void RaiseStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Returns the innermost exception's message. Example: an exception wrapping one whose
        /// message is «Невалиден файл» returns «Невалиден файл»; with no inner exception the outer
        /// message is kept.
        /// </summary>
        static string ReadableMessage(Exception exception)
        {
            var message = exception.Message;

            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                message = inner.Message;

            return message;
        }

        ScheduleDocumentHost GetHost()
        {
            if (_host == null)
            {
                _host = new ScheduleDocumentHost(_window);

                // Subscribed once, when the host is created, so repeated opens add no duplicate
                // handlers.
                _host.Document.StateChanged += OnDocumentStateChanged;
            }

            return _host;
        }
    }

    /// <summary>
    /// The loaded <c>.pegantt</c> workspace: its document host, view model, view and ribbon
    /// tabs, with undo/redo routed to the document host. Changes of the schedule and of the
    /// selected activity are reported to the window's «ГРАФИК» script source.
    /// </summary>
    internal sealed class ScheduleDocumentHost
    {
        readonly SchedulingViewModel _viewModel;
        readonly SchedulingView _view;
        readonly ScheduleTabView _scheduleTab;
        readonly ScheduleCalculationsTabView _calculationsTab;
        readonly ScheduleViewTabView _viewTab;
        readonly ScriptsRibbonTab _scriptsTab;
        readonly ScheduleHelpTabView _helpTab;

        /// <summary>
        /// Holds the schedule content, file state and undo/redo; the view model and status view are
        /// built on it.
        /// </summary>
        public StandaloneScheduleHost Document { get; }

        public SecondaryMode Mode { get; }

        internal SchedulingViewModel ViewModel => _viewModel;

        public ScheduleDocumentHost(MainView window)
        {
            Document = new StandaloneScheduleHost();
            _viewModel = new SchedulingViewModel(Document);
            _view = new SchedulingView { DataContext = _viewModel };
            _scheduleTab = new ScheduleTabView { DataContext = _viewModel };
            _calculationsTab = new ScheduleCalculationsTabView { DataContext = _viewModel };
            _viewTab = new ScheduleViewTabView { DataContext = _viewModel };
            // The scripts tab comes from the window for the «ГРАФИК» source; the help tab binds to
            // the window's help view model, not the schedule's.
            _scriptsTab = window.CreateScriptsTab("ГРАФИК");
            _helpTab = new ScheduleHelpTabView { DataContext = window.HelpTabViewModel };

            // Three triggers tell the window the script data changed: any document state change, a
            // replaced schedule, and a new selected activity.
            Document.StateChanged += (sender, e) => window.OnScriptDataChanged("ГРАФИК");

            Document.SchedulingReplaced += (sender, e) => window.OnScriptDataChanged("ГРАФИК");

            _viewModel.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(SchedulingViewModel.SelectedActivity))
                    window.OnScriptDataChanged("ГРАФИК");
            };

            var status = new ScheduleStatusView
            {
                DataContext = _viewModel,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
            };

            // Ctrl+Z and Ctrl+Y come from CreateInputBindings and run the same undo and redo
            // commands exposed here.
            Mode = new SecondaryMode
            {
                View = _view,
                Tabs = new PERibbon[] { _scheduleTab, _calculationsTab, _viewTab, _scriptsTab, _helpTab },
                StatusView = status,
                UndoCommand = Document.UndoCommand,
                RedoCommand = Document.RedoCommand,
                InputBindings = CreateInputBindings(),
                SetLicense = SetEnabled
            };
        }

        /// <summary>
        /// The help tab and status view are not touched, so they stay enabled when the licence is
        /// inactive.
        /// </summary>
        public void SetEnabled(bool isEnabled)
        {
            _view.IsEnabled = isEnabled;
            _scheduleTab.IsEnabled = isEnabled;
            _calculationsTab.IsEnabled = isEnabled;
            _viewTab.IsEnabled = isEnabled;
            _scriptsTab.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Ctrl+Z and Ctrl+Y run the document's undo and redo commands.
        /// </summary>
        List<InputBinding> CreateInputBindings()
        {
            return new List<InputBinding>
            {
                new KeyBinding(Document.UndoCommand, new KeyGesture(Key.Z, ModifierKeys.Control)),
                new KeyBinding(Document.RedoCommand, new KeyGesture(Key.Y, ModifierKeys.Control))
            };
        }
    }
}
