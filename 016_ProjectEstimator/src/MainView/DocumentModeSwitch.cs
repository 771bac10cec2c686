/*
 * Connects the construction-acts document to the main window. ActsDocument is the side the window
 * calls to open, create, recover, save and close. ActsHost builds the workspace, ribbon tabs,
 * status view and key bindings around one ActsDocumentHost. The host is created on the first
 * successful-or-not host call and kept after Close, so later opens reuse the same views. State
 * flows back from ActsDocumentHost.StateChanged through ActsHost.PublishState into
 * ActsDocument.OnHostStateChanged, which caches it, sets the window title while active and raises
 * StateChanged.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using PECore;
using PECommon.Services;
using PEActsView;
using PERibbon = PETheme.Controls.RibbonTab;

namespace ProjectEstimator.MainView
{
    /// <summary>
    /// The construction-acts (<c>.act</c>) secondary document. Its workspace, ribbon, save
    /// path and autosave live in the document's host, created on the first open, create or
    /// recovery.
    /// </summary>
    internal sealed class ActsDocument : ISecondaryDocument
    {
        /// <summary>
        /// Used for SuggestedFileName whenever the host supplies a null or blank name.
        /// </summary>
        const string DefaultName = "Актове";

        readonly MainView _window;
        ActsHost _host;
        bool _isActive;
        bool _isChanged;
        string _filePath = string.Empty;
        string _suggestedFileName = DefaultName;

        public ActsDocument(MainView window)
        {
            _window = window;
        }

        public string Extension => "act";

        public string FileFilter => "Актове по Наредба № 3 (*.act)|*.act";

        public string DocumentName => "актове";

        public string NewDocumentHeader => "Нови актове";

        public bool IsActive => _isActive;

        /// <summary>
        /// A closed document never reports unsaved changes, even if the cached flag from its last
        /// state is still true.
        /// </summary>
        public bool IsChanged => _isActive && _isChanged;

        public string FilePath => _filePath;

        public string SuggestedFileName => _suggestedFileName;

        public event EventHandler StateChanged;

        public bool Open(string path)
        {
            // Assigned only inside the lambda, so if the host call does not complete the flag
            // stays false and the window mode is not entered.
            var opened = false;

            TryExecute.ThisCriticalCode("Отваряне на актове", () =>
            {
                opened = Host().Open(path);
            });

            if (opened)
                Activate();

            return opened;
        }

        public bool CreateNew()
        {
            // Set only after the host's CreateNew has returned.
            var created = false;

            TryExecute.ThisCriticalCode("Нови актове", () =>
            {
                Host().CreateNew();
                created = true;
            });

            if (created)
                Activate();

            return created;
        }

        /// <summary>
        /// Before the first open, create or recovery there is no host, so saving yields null and
        /// the on-disk check reports false.
        /// </summary>
        public byte[] GetBytesForSaving() => _host?.GetBytesForSaving();

        public bool IsChangedOnDisk(string path) => _host != null && _host.IsChangedOnDisk(path);

        /// <summary>
        /// Returns null for every path.
        /// </summary>
        public string ValidateSaveTarget(string path) => null;

        public void CommitSaved(string path, byte[] savedContent) => _host?.CommitSaved(path, savedContent);

        /// <summary>
        /// Only an active document offers autosave content; after Close this returns null although
        /// the host still exists.
        /// </summary>
        public byte[] GetBytesForAutoSave() => _isActive ? _host?.GetBytesForAutoSave() : null;

        public bool Recover(byte[] content, string originalPath)
        {
            var recovered = false;

            // A false result from the host, like an incomplete call, leaves the document inactive.
            TryExecute.ThisCode(() => recovered = Host().Recover(content, originalPath));

            if (recovered)
                Activate();

            return recovered;
        }

        public void Close()
        {
            // Closing an inactive document does nothing and raises no event.
            if (!_isActive)
                return;

            // Cleared first, so any state change raised while the host unloads no longer updates
            // the window title.
            _isActive = false;

            if (_host != null)
            {
                // The host is not discarded, so a later open, create or recovery reuses the same
                // workspace and tabs.
                _window.LeaveSecondaryMode(_host.Mode);
                _host.Unload();
            }

            RaiseStateChanged();
        }

        /// <summary>
        /// Called only after Host() has created _host. The flag must be set before PublishState,
        /// because OnHostStateChanged sets the title only while active.
        /// </summary>
        void Activate()
        {
            _isActive = true;
            _window.EnterSecondaryMode(_host.Mode);
            _host.PublishState();
            RaiseStateChanged();
        }

        /// <summary>
        /// Called by the host after a state change: stores the changed flag, file path and
        /// suggested file name, refreshes the window title and raises <see cref="StateChanged"/>.
        /// </summary>
        internal void OnHostStateChanged(bool isChanged, string filePath, string suggestedFileName)
        {
            _isChanged = isChanged;
            _filePath = filePath ?? string.Empty;
            // Example: an unsaved document with no title and no site yields null here, which is
            // stored as «Актове».
            _suggestedFileName = string.IsNullOrWhiteSpace(suggestedFileName) ? DefaultName : suggestedFileName;

            if (_isActive && _host != null)
            {
                // Example: a path ending in «Обект.act» with unsaved edits gives the title
                // «Обект.act*»; with no path it becomes «[нови актове]*».
                var name = string.IsNullOrEmpty(_filePath) ? "[нови актове]" : Path.GetFileName(_filePath);

                _window.SetSecondaryTitle(_host.Mode, name + (_isChanged ? "*" : string.Empty));
            }

            // Raised even while inactive, so listeners still see the cached state change.
            RaiseStateChanged();
        }

        void RaiseStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        [MethodImpl(MethodImplOptions.NoInlining)]
        ActsHost Host()
        {
            if (_host == null)
                _host = new ActsHost(this, _window);

            return _host;
        }
    }

    /// <summary>
    /// The loaded <c>.act</c> workspace: its document host, view model, views and ribbon
    /// tabs, with undo/redo, saving and recovery routed to the document host.
    /// </summary>
    internal sealed class ActsHost
    {
        readonly ActsDocument _document;
        /// <summary>
        /// Holds the content, undo/redo and file state; the other members delegate to it or to
        /// views bound to _viewModel.
        /// </summary>
        readonly ActsDocumentHost _documentHost;
        readonly ActsViewModel _viewModel;
        readonly ActsView _view;
        readonly ActsHomeTabView _homeTab;
        readonly ActsSketchTabView _sketchTab;

        public SecondaryMode Mode { get; }

        public ActsHost(ActsDocument document, MainView window)
        {
            _document = document;

            _documentHost = new ActsDocumentHost();
            // Every document-host change is forwarded through PublishState, keeping ActsDocument's
            // cached state and title in step.
            _documentHost.StateChanged += (sender, e) => PublishState();

            // One view model serves the workspace, both ribbon tabs and the status view.
            _viewModel = new ActsViewModel(_documentHost) { Dialogs = new ActsWindowDialogs() };
            _view = new ActsView { DataContext = _viewModel };
            _homeTab = new ActsHomeTabView { DataContext = _viewModel };
            _sketchTab = new ActsSketchTabView { DataContext = _viewModel };

            var status = new ActsStatusView
            {
                DataContext = _viewModel,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // Handing SetEnabled to the window lets a licence change lock the workspace and both
            // tabs.
            Mode = new SecondaryMode
            {
                View = _view,
                Tabs = new PERibbon[] { _homeTab, _sketchTab },
                StatusView = status,
                UndoCommand = _documentHost.UndoCommand,
                RedoCommand = _documentHost.RedoCommand,
                InputBindings = CreateInputBindings(),
                SetLicense = SetEnabled
            };

            // The view model asks the window to select the sketch or the home tab.
            _viewModel.SelectSketchTab = isSketch =>
                window.SelectSecondaryTab(Mode, isSketch ? (PERibbon)_sketchTab : _homeTab);
        }

        /// <summary>
        /// Returns true only if the document host opened the file. A content error is logged and
        /// shown, a read error is only shown, and any other exception reaches the caller.
        /// </summary>
        public bool Open(string path)
        {
            try
            {
                _documentHost.Open(path);

                return true;
            }
            catch (InvalidDataException documentException)
            {
                ErrorTrace.Info($"Актове: отказано отваряне - {path}: {documentException.Message}");

                DialogService.Alert(
                    $"Файлът не може да бъде отворен като актове:\n{path}\n\n{documentException.Message}",
                    "Отваряне на актове", 400);
            }
            catch (IOException fileException)
            {
                DialogService.Alert(
                    $"Файлът не може да бъде прочетен:\n{path}\n\n{fileException.Message}",
                    "Отваряне на актове", 400);
            }

            return false;
        }

        /// <summary>
        /// No exception handling here; ActsDocument.CreateNew wraps the call.
        /// </summary>
        public void CreateNew() => _documentHost.CreateNew();

        public byte[] GetBytesForSaving() => _documentHost.GetBytesForSaving();

        public byte[] GetBytesForAutoSave() => _documentHost.GetBytesForAutoSave();

        /// <summary>
        /// Only a content error is handled: it is logged, no dialog is shown and false is returned.
        /// Other exceptions reach ActsDocument.Recover.
        /// </summary>
        public bool Recover(byte[] content, string originalPath)
        {
            try
            {
                _documentHost.Recover(content, originalPath);

                return true;
            }
            catch (InvalidDataException documentException)
            {
                ErrorTrace.Info($"Актове: възстановяването не успя - {documentException.Message}");

                return false;
            }
        }

        public bool IsChangedOnDisk(string path) => _documentHost.IsChangedOnDisk(path);

        public void CommitSaved(string path, byte[] savedContent) => _documentHost.CommitSaved(path, savedContent);

        public void Unload() => _documentHost.Unload();

        /// <summary>
        /// Reached through SecondaryMode.SetLicense; the status view is not changed.
        /// </summary>
        public void SetEnabled(bool isEnabled)
        {
            _view.IsEnabled = isEnabled;
            _homeTab.IsEnabled = isEnabled;
            _sketchTab.IsEnabled = isEnabled;
        }

        /// <summary>
        /// A saved file suggests its own name without extension, so a path ending in «Обект 5.act»
        /// gives «Обект 5»; an unsaved document takes its name from SuggestedName.
        /// </summary>
        public void PublishState()
        {
            var title = _documentHost.Document.Title;

            _document.OnHostStateChanged(
                _documentHost.IsChanged,
                _documentHost.FilePath,
                string.IsNullOrEmpty(_documentHost.FilePath)
                    ? SuggestedName(title)
                    : Path.GetFileNameWithoutExtension(_documentHost.FilePath));
        }

        /// <summary>
        /// Prefers the document title. Otherwise uses the first line of the «Строеж» site value, so
        /// «Жилищна сграда\nблок 2» gives «Актове – Жилищна сграда». Returns null when both are
        /// blank.
        /// </summary>
        string SuggestedName(string title)
        {
            if (!string.IsNullOrWhiteSpace(title))
                return title;

            var site = _documentHost.Document.SiteValue("Строеж");

            // Trim also removes a carriage return left before the split point by a Windows line
            // break.
            return string.IsNullOrWhiteSpace(site)
                ? null
                : "Актове – " + site.Split('\n')[0].Trim();
        }

        /// <summary>
        /// Ctrl+Z and Ctrl+Y run the same undo and redo commands that the mode exposes to the
        /// window.
        /// </summary>
        System.Collections.Generic.List<System.Windows.Input.InputBinding> CreateInputBindings()
        {
            return new System.Collections.Generic.List<System.Windows.Input.InputBinding>
            {
                new System.Windows.Input.KeyBinding(_documentHost.UndoCommand,
                    new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Z, System.Windows.Input.ModifierKeys.Control)),
                new System.Windows.Input.KeyBinding(_documentHost.RedoCommand,
                    new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Y, System.Windows.Input.ModifierKeys.Control))
            };
        }
    }
}
