/*
 * Connects the construction-detail document to the main window. DetailDocument is what the window
 * calls to open, create, recover, save and close. DetailHost owns one DetailDocumentHost plus the
 * workspace, ribbon and status view, all built on one shared DetailViewModel. The host is created
 * by the first open, create or recovery and kept after Close. State travels from
 * DetailDocumentHost.StateChanged through DetailHost.PublishState into
 * DetailDocument.OnHostStateChanged, which caches it, sets the window title while active and
 * raises StateChanged.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using PECore;
using PECommon.Services;
using PEDetailView;
using PERibbon = PETheme.Controls.RibbonTab;
using System.Windows;

namespace ProjectEstimator.MainView
{
    /// <summary>
    /// The construction-detail (<c>.detail</c>) secondary document. Its workspace, ribbon,
    /// save path and autosave live in the document's host, created on the first open,
    /// create or recovery.
    /// </summary>
    internal sealed class DetailDocument : ISecondaryDocument
    {
        /// <summary>
        /// Used for SuggestedFileName whenever the host supplies a null or blank name.
        /// </summary>
        const string DefaultName = "Детайл";

        readonly MainView _window;
        DetailHost _host;
        bool _isActive;
        bool _isChanged;
        string _filePath = string.Empty;
        string _suggestedFileName = DefaultName;

        public DetailDocument(MainView window)
        {
            _window = window;
        }

        public string Extension => "detail";

        public string FileFilter => "Строителни детайли (*.detail)|*.detail";

        public string DocumentName => "детайл";

        public string NewDocumentHeader => "Нов детайл";

        public bool IsActive => _isActive;

        /// <summary>
        /// A closed document never reports unsaved changes, even if the cached flag is still true.
        /// </summary>
        public bool IsChanged => _isActive && _isChanged;

        public string FilePath => _filePath;

        public string SuggestedFileName => _suggestedFileName;

        public event EventHandler StateChanged;

        public bool Open(string path)
        {
            // Assigned only inside the lambda, so an incomplete host call leaves it false and
            // skips activation.
            var opened = false;

            TryExecute.ThisCriticalCode("Отваряне на детайл", () =>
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

            TryExecute.ThisCriticalCode("Нов детайл", () =>
            {
                Host().CreateNew();
                created = true;
            });

            if (created)
                Activate();

            return created;
        }

        /// <summary>
        /// With no host yet, saving yields null and the on-disk check reports false.
        /// </summary>
        public byte[] GetBytesForSaving() => _host?.GetBytesForSaving();

        public bool IsChangedOnDisk(string path) => _host != null && _host.IsChangedOnDisk(path);

        /// <summary>
        /// Returns null for every path.
        /// </summary>
        public string ValidateSaveTarget(string path) => null;

        public void CommitSaved(string path, byte[] savedContent) => _host?.CommitSaved(path, savedContent);

        /// <summary>
        /// Only an active document offers autosave content; after Close this is null.
        /// </summary>
        public byte[] GetBytesForAutoSave() => _isActive ? _host?.GetBytesForAutoSave() : null;

        public bool Recover(byte[] content, string originalPath)
        {
            var recovered = false;

            // A false result from the host leaves the document inactive.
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

            // Cleared first, so state changes raised during unloading no longer touch the window
            // title.
            _isActive = false;

            if (_host != null)
            {
                // The host is kept, so a later open reuses the same workspace and ribbon.
                _window.LeaveSecondaryMode(_host.Mode);
                _host.Unload();
            }

            RaiseStateChanged();
        }

        /// <summary>
        /// Called only after Host() has created _host. The flag must be true before PublishState,
        /// since OnHostStateChanged sets the title only while active.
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
            // Example: an unsaved detail with a blank title arrives as null and is stored as
            // «Детайл».
            _suggestedFileName = string.IsNullOrWhiteSpace(suggestedFileName) ? DefaultName : suggestedFileName;

            if (_isActive && _host != null)
            {
                // Example: a path ending in «Възел.detail» with unsaved edits gives
                // «Възел.detail*»; with no path the title is «[нов детайл]*».
                var name = string.IsNullOrEmpty(_filePath) ? "[нов детайл]" : Path.GetFileName(_filePath);

                _window.SetSecondaryTitle(_host.Mode, name + (_isChanged ? "*" : string.Empty));
            }

            // Raised even while inactive, so listeners still see the cached state change.
            RaiseStateChanged();
        }

        void RaiseStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);
         
        [MethodImpl(MethodImplOptions.NoInlining)]
        DetailHost Host()
        {
            if (_host == null)
                _host = new DetailHost(this, _window);

            return _host;
        }
    }

    /// <summary>
    /// The loaded <c>.detail</c> workspace: its document host, view model, workspace and
    /// ribbon, with undo/redo, saving and recovery routed to the document host.
    /// </summary>
    internal sealed class DetailHost
    {
        readonly DetailDocument _document;
        /// <summary>
        /// Holds the content, undo/redo and file state; the other members delegate to it or to
        /// views built on _viewModel.
        /// </summary>
        readonly DetailDocumentHost _documentHost;
        readonly DetailViewModel _viewModel;
        readonly DetailWorkspace _view;
        readonly DetailRibbon _ribbon;

        public SecondaryMode Mode { get; }

        public DetailHost(DetailDocument document, MainView window)
        {
            _document = document;

            _documentHost = new DetailDocumentHost();
            // Every document-host change is forwarded through PublishState to DetailDocument.
            _documentHost.StateChanged += (sender, e) => PublishState();

            // The same view model is passed to the workspace, the ribbon and the status view.
            _viewModel = new DetailViewModel(_documentHost);
            _view = new DetailWorkspace(_viewModel);
            _ribbon = new DetailRibbon(_viewModel);

            var status = new DetailStatusView(_viewModel)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // The two tabs come from the ribbon object; SetEnabled is handed to the window for
            // licence changes.
            Mode = new SecondaryMode
            {
                View = _view,
                Tabs = new PERibbon[] { _ribbon.HomeTab, _ribbon.DrawTab },
                StatusView = status,
                UndoCommand = _documentHost.UndoCommand,
                RedoCommand = _documentHost.RedoCommand,
                InputBindings = CreateInputBindings(),
                SetLicense = SetEnabled
            };
        }

        /// <summary>
        /// Returns true only if the file opened. A content error is logged and shown, a read error
        /// is only shown, and any other exception reaches the caller.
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
                ErrorTrace.Info($"Детайл: отказано отваряне - {path}: {documentException.Message}");

                DialogService.Alert(
                    $"Файлът не може да бъде отворен като детайл:\n{path}\n\n{documentException.Message}",
                    "Отваряне на детайл", 400);
            }
            catch (IOException fileException)
            {
                DialogService.Alert(
                    $"Файлът не може да бъде прочетен:\n{path}\n\n{fileException.Message}",
                    "Отваряне на детайл", 400);
            }

            return false;
        }

        /// <summary>
        /// No exception handling here; DetailDocument.CreateNew wraps the call.
        /// </summary>
        public void CreateNew() => _documentHost.CreateNew();

        public byte[] GetBytesForSaving() => _documentHost.GetBytesForSaving();

        public byte[] GetBytesForAutoSave() => _documentHost.GetBytesForAutoSave();

        /// <summary>
        /// Only a content error is handled: it is logged, no dialog is shown and false is returned.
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
                ErrorTrace.Info($"Детайл: възстановяването не успя - {documentException.Message}");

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
            _ribbon.HomeTab.IsEnabled = isEnabled;
            _ribbon.DrawTab.IsEnabled = isEnabled;
        }

        /// <summary>
        /// A saved file suggests its name without extension; an unsaved one suggests its title, or
        /// null when the title is blank, which DetailDocument turns into «Детайл». There is no
        /// site-based fallback.
        /// </summary>
        public void PublishState()
        {
            var title = _documentHost.Document.Title;

            _document.OnHostStateChanged(
                _documentHost.IsChanged,
                _documentHost.FilePath,
                string.IsNullOrEmpty(_documentHost.FilePath)
                    ? (string.IsNullOrWhiteSpace(title) ? null : title)
                    : Path.GetFileNameWithoutExtension(_documentHost.FilePath));
        }

        /// <summary>
        /// Ctrl+Z and Ctrl+Y run the document host's undo and redo commands.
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
