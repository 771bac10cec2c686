/*
 * Runs the file menu for one shared EstimatingModel and any registered secondary documents. When a
 * secondary document is active, it takes the estimate's place for save, autosave and change
 * checks, and opening or creating one closes the others. New, open, import and exit all go through
 * the same unsaved-changes prompt. In that prompt, Yes saves first and continues only when the
 * save reports success through a bool callback. Opening routes by file extension either to a
 * secondary document or to an estimate loader that copies the loaded data into the shared model
 * and then clears undo history and the changed flag. Saving writes to a temp file, checks the
 * target's tail against it, and only then records the path in the model and in the recent-files
 * history kept in Settings.
 */
using PECommon.Services;
using PECore;
using PEDimesionService;
using PEModel;
using PEAccessService;
using PEImportView;
using PEImports;
using PESettings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PETheme.Controls;

namespace PEFiles
{
    public class FileSystemViewModel : ViewModelBase, IAutoSaveSource
    {
        /// <summary>
        /// Extensions a saved estimate may end in; saveAsFile passes them to
        /// FileNameHelper.ForceExtension together with the extension chosen from the dialog filter.
        /// </summary>
        private static readonly string[] EstimateExtensions = new[] { ".pe7", ".pe5" };
        /// <summary>
        /// Extensions CanOpen accepts for estimates. They are written without a leading dot, in the
        /// same form the other IsFileContinsThsiExtension calls in this class use. Secondary
        /// document extensions are checked separately through findSecondary.
        /// </summary>
        private static readonly string[] OpenedEstimateExtensions = new[] { "pe7", "pe5", "pe4", "efo" };

        /// <summary>
        /// The catch-all filter entry. getOpenFilter strips it from the end of the settings filter
        /// and appends it once as the last entry, and it is never part of the combined extension
        /// list.
        /// </summary>
        private const string NonOpenFilter = "Всички файлове (*.*)|*.*";

        /// <summary>
        /// The one estimate instance the views are bound to. It is never reassigned: opening,
        /// importing and recovering copy new content into it with EstimatingFactory.CopyTo.
        /// </summary>
        private EstimatingModel _estimatingModel;
        private DimensionService _dimensionService;

        /// <summary>
        /// Set while a file is being opened, so OpenFileExecute and OpenFile ignore new requests
        /// until the load finishes.
        /// </summary>
        private bool _isOpening;
        /// <summary>
        /// True while the exit prompt is showing, so repeated close attempts do not open a second
        /// dialog.
        /// </summary>
        private bool _isExitPending;
        /// <summary>
        /// Set once the user has saved or discarded on exit; after that UserCanExit always returns
        /// true.
        /// </summary>
        private bool _exitConfirmed;

        /// <summary>
        /// Name offered by suggestFileName for an estimate with no file path yet, taken from an
        /// imported .pe4 or .efo file. It is cleared when a new, opened or Excel-imported estimate
        /// takes over.
        /// </summary>
        private string _suggestedFileName;

        private FileModel selectedFile;
        public FileModel SelectedFile
        {
            get { return selectedFile; }
            set { SetProperty(ref selectedFile, value); }
        }

        /// <summary>
        /// Exposes the list held in Settings directly, so AddFileToHistory and RemoveFromHistory
        /// only need to raise the change notification after updating it.
        /// </summary>
        public ObservableCollection<FileModel> History
        {
            get { return Settings.FileHistory.History; }
        }

        public int HistoryLimit
        {
            get { return Settings.FileHistory.Limit; }
            set
            {
                Settings.FileHistory.Limit = value;

                // History is notified as well, so bindings re-read the list after the limit
                // changes.
                OnPropertyChanged(nameof(HistoryLimit));
                OnPropertyChanged(nameof(History));
            }
        }

        /// <summary>
        /// Pushes the path into the settings history, saves the history at once and notifies the
        /// view. It runs after every successful open and save except .efo imports.
        /// </summary>
        private void AddFileToHistory(string path)
        {
            Settings.FileHistory.Push(path);
            Settings.SaveFileHistory();
            OnPropertyChanged(nameof(History));
        }

        /// <summary>
        /// Registered secondary documents in registration order. This order decides which one
        /// activeSecondary, findSecondary and scheduleDocument return when several match.
        /// </summary>
        private readonly List<ISecondaryDocument> _secondaryDocuments = new List<ISecondaryDocument>();

        /// <summary>
        /// Ignores null and repeat registrations, so the StateChanged handler is attached only once
        /// per document. Documents are never unregistered here.
        /// </summary>
        public void RegisterSecondaryDocument(ISecondaryDocument document)
        {
            if (document == null || _secondaryDocuments.Contains(document))
                return;

            _secondaryDocuments.Add(document);
            document.StateChanged += OnSecondaryDocumentStateChanged;
        }

        /// <summary>
        /// The first registered document whose IsActive is true, or null when the estimate itself
        /// is the active document.
        /// </summary>
        private ISecondaryDocument activeSecondary
        {
            get
            {
                foreach (var document in _secondaryDocuments)
                {
                    if (document.IsActive)
                        return document;
                }
                return null;
            }
        }

        private bool isSecondaryActive
        {
            get { return activeSecondary != null; }
        }

        /// <summary>
        /// Change flag of whatever is active: the secondary document if one is active, otherwise
        /// the estimate. Every unsaved-changes prompt and SaveCanExecute rely on this.
        /// </summary>
        private bool isActiveDocumentChanged
        {
            get
            {
                var document = activeSecondary;
                return document == null ? _estimatingModel.IsModelChanged : document.IsChanged;
            }
        }

        /// <summary>
        /// First registered document implementing IScheduleDocument, whether or not it is active.
        /// Schedule import needs it and does nothing when it is null.
        /// </summary>
        private IScheduleDocument scheduleDocument
        {
            get
            {
                foreach (var document in _secondaryDocuments)
                {
                    var schedule = document as IScheduleDocument;
                    if (schedule != null)
                        return schedule;
                }
                return null;
            }
        }

        /// <summary>
        /// Mirrors the license state. OnLicenseChanged raises its change so bound views update
        /// along with the commands.
        /// </summary>
        public bool IsDefault
        {
            get { return UserHelper.IsPE4Active; }
        }

        public HomeCommand NewFileCommand { get; set; }
        public HomeCommand<ISecondaryDocument> NewSecondaryCommand { get; set; }
        public HomeCommand<string> OpenFileCommand { get; set; }

        //save file
        public HomeCommand SaveCommand { get; set; }
        public HomeCommand SaveAsCommand { get; set; }
        public HomeCommand ExitCommand { get; set; }

        public HomeCommand ImportExcelCommand { get; set; }

        public HomeCommand ImportScheduleCommand { get; set; }

        public Action CloseWindowAction { get; set; }
        public Action CloseBackstage { get; set; }

        /// <summary>
        /// Subscribes to the estimate's PropertyChanged and to the static UserHelper.LicenseChanged
        /// event, so command states follow both. New secondary and schedule import reuse
        /// NewFileCanExecute and share its license gate. Excel import has no CanExecute and stays
        /// enabled.
        /// </summary>
        public FileSystemViewModel(EstimatingModel estimatingModel, DimensionService dimensionService)
        {
            _estimatingModel = estimatingModel;
            _estimatingModel.PropertyChanged += EstimatingModelChanged;
            UserHelper.LicenseChanged += OnLicenseChanged;

            _dimensionService = dimensionService;

            NewFileCommand = new HomeCommand(NewFileExecute, NewFileCanExecute);
            NewSecondaryCommand = new HomeCommand<ISecondaryDocument>(NewSecondaryExecute, a => NewFileCanExecute());
            OpenFileCommand = new HomeCommand<string>(OpenFileExecute, OpenFileCanExecute);

            SaveCommand = new HomeCommand(SaveExecute, SaveCanExecute);
            SaveAsCommand = new HomeCommand(SaveAsExecute, SaveAsCanExecute);
            ExitCommand = new HomeCommand(ExitExecute, ExiteCanExecute);
            ImportExcelCommand = new HomeCommand(ImportExcelExecute);
            ImportScheduleCommand = new HomeCommand(ImportScheduleExecute, NewFileCanExecute);
        }

        /// <summary>
        /// Only IsModelChanged matters here. It drives SaveCanExecute, and once the estimate reads
        /// as unchanged any autosave copy is reported obsolete.
        /// </summary>
        private void EstimatingModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(EstimatingModel.IsModelChanged))
                return;

            RaiseAllCommands();
            raiseAutoSaveObsoleteIfClean();
        }

        private void OnLicenseChanged()
        {
            RaiseAllCommands();
            OnPropertyChanged(nameof(IsDefault));
        }

        /// <summary>
        /// Secondary documents report saves, opens and edits here, and they get the same command
        /// refresh and autosave check as the estimate.
        /// </summary>
        private void OnSecondaryDocumentStateChanged(object sender, EventArgs e)
        {
            RaiseAllCommands();
            raiseAutoSaveObsoleteIfClean();
        }

        /// <summary>
        /// Raised when the active document is found unchanged after a change notification, such as
        /// right after a save or an open, so the autosave consumer can drop its copy.
        /// </summary>
        public event EventHandler AutoSaveObsolete;

        /// <summary>
        /// Does nothing while the active document still has unsaved changes or when nobody has
        /// subscribed.
        /// </summary>
        private void raiseAutoSaveObsoleteIfClean()
        {
            if (!isActiveDocumentChanged && AutoSaveObsolete != null)
                AutoSaveObsolete(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when the active document has nothing unsaved, so no autosave is written. A
        /// secondary document supplies its bytes up front, and a null byte array also skips the
        /// autosave. The estimate instead supplies a Write delegate that serializes the live model
        /// to whatever path the caller picks. Kind is the document extension or "pe7", the value
        /// RecoverSession later uses to choose the loader.
        /// </summary>
        public AutoSaveContent GetAutoSaveContent()
        {
            var document = activeSecondary;

            if (document != null)
            {
                if (!document.IsChanged)
                    return null;

                byte[] bytes = document.GetBytesForAutoSave();
                if (bytes == null)
                    return null;

                // A never-saved secondary document gets an empty OriginalPath and its suggested
                // name as the title.
                return new AutoSaveContent
                {
                    Kind = document.Extension,
                    OriginalPath = document.FilePath ?? string.Empty,
                    Title = string.IsNullOrEmpty(document.FilePath) ? document.SuggestedFileName : Path.GetFileName(document.FilePath),
                    Bytes = bytes
                };
            }

            if (!_estimatingModel.IsModelChanged)
                return null;

            // The title falls back to a fixed placeholder when the estimate info has no title.
            return new AutoSaveContent
            {
                Kind = "pe7",
                OriginalPath = _estimatingModel.FilePath ?? string.Empty,
                Title = _estimatingModel.InfoModel != null && !string.IsNullOrEmpty(_estimatingModel.InfoModel.Title)
                    ? _estimatingModel.InfoModel.Title
                    : "(без име)",
                Write = path => XMLSerializingService.SerializeObject(_estimatingModel, path)
            };
        }

        /// <summary>
        /// Re-queries every command's CanExecute. ImportExcelCommand has no predicate and is left
        /// out.
        /// </summary>
        private void RaiseAllCommands()
        {
            NewFileCommand.RaiseCanExecuteChanged();
            NewSecondaryCommand.RaiseCanExecuteChanged();
            OpenFileCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
            SaveAsCommand.RaiseCanExecuteChanged();
            ExitCommand.RaiseCanExecuteChanged();
            ImportScheduleCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// With unsaved changes the user is asked first. Yes saves and starts a new estimate only
        /// if the save succeeded, No discards, and closing the dialog without an answer (a null
        /// DialogResult) leaves everything as it is.
        /// </summary>
        private void NewFileExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var fileExist = File.Exists(_estimatingModel.FilePath);

                // Read once into a local, so the check after the dialog call uses the state from
                // before any save made in its callback, and newFile cannot run a second time.
                var changed = isActiveDocumentChanged;

                if (changed)
                    DialogService.Confirm("Внимание !", "Във файла има незаписани промени. Желаете ли да ги запишете?", (windowSender, args) =>
                    {
                        if (args.DialogResult == true)
                        {
                            saveWithContinuation(saved => { if (saved) newFile(); });
                            return;
                        }

                        if (args.DialogResult == false)
                            newFile();
                    }, 400);

                if (!changed)
                    newFile();

            });
        }

        /// <summary>
        /// Most file commands depend only on the license state from UserHelper.IsPE4Active.
        /// </summary>
        private bool NewFileCanExecute()
        {
            if (!UserHelper.IsPE4Active)
                return false;

            return true;
        }

        /// <summary>
        /// A null or empty file name shows the open dialog; a non-empty one is treated as a path,
        /// such as a recent-files entry.
        /// </summary>
        private void OpenFileExecute(string fileName)
        {
            if (_isOpening)
                return;

            TryExecute.ThisCriticalCode("Отваряне на сметка", () =>
            {
                if (isActiveDocumentChanged)
                {
                    DialogService.Confirm("Внимание !", "Във файла има незаписани промени. Желаете ли да ги запишете?", (windowSender, args) =>
                    {
                        if (args.DialogResult == true)
                            saveWithContinuation(saved => { if (saved) OpenRouted(fileName); });
                        else if (args.DialogResult == false)
                            OpenRouted(fileName);
                    }, 400);
                    // Here the open continues only from the dialog callback, so the direct
                    // OpenRouted call below must be skipped.
                    return;
                }

                OpenRouted(fileName);
            });
        }

        private bool OpenFileCanExecute(string fileName)
        {
            if (!UserHelper.IsPE4Active)
                return false;

            return true;
        }

        private void SaveExecute()
        {
            saveWithContinuation(null);
        }

        // onCompleted: по един bool - дали файлът е записан успешно. Използва се в Exit:
        //   подвеждащо е затварянето да продължи, след като записът започне, но да е неуспешен
        private void saveWithContinuation(Action<bool> onCompleted)
        {
            // An active secondary document is saved instead of the estimate. An estimate with no
            // file on disk, such as a new or imported one with an empty FilePath, goes through the
            // save dialog.
            var document = activeSecondary;
            if (document != null)
            {
                saveSecondary(document, onCompleted);
                return;
            }

            TryExecute.ThisCriticalCode("Запис на сметка", () =>
            {
                if (File.Exists(_estimatingModel.FilePath))
                    saveFile(_estimatingModel.FilePath, onCompleted);
                else
                    saveAsFile(onCompleted);
            });
        }

        /// <summary>
        /// Save is enabled only while the active document has unsaved changes; Save As has no such
        /// condition.
        /// </summary>
        private bool SaveCanExecute()
        {
            if (!UserHelper.IsPE4Active)
                return false;

            return isActiveDocumentChanged;
        }

        /// <summary>
        /// Save As always shows a dialog: for the active secondary document if there is one,
        /// otherwise for the estimate. No continuation is passed.
        /// </summary>
        private void SaveAsExecute()
        {
            var active = activeSecondary;
            if (active != null)
            {
                TryExecute.ThisCriticalCode("Запис на " + active.DocumentName, () =>
                {
                    saveSecondaryAs(active, null);
                });
                return;
            }

            TryExecute.ThisCriticalCode("Запис на сметка", () =>
            {
                saveAsFile(null);
            });
        }

        private bool SaveAsCanExecute()
        {
            if (!UserHelper.IsPE4Active)
                return false;

            return true;
        }

        /// <summary>
        /// Does nothing until the host has set CloseWindowAction. When UserCanExit returns false,
        /// any close happens later from the dialog callback through completeExit.
        /// </summary>
        private void ExitExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (CloseWindowAction == null) return;

                if (UserCanExit())
                    CloseWindowAction();
            });
        }

        private bool ExiteCanExecute()
        {
            return true;
        }

        private void ImportExcelExecute()
        {
            TryExecute.ThisCode(() => confirmSaveThen(ImportExcel));
        }

        /// <summary>
        /// Closes every secondary document and replaces the estimate's content with a fresh one
        /// from EstimatingFactory.
        /// </summary>
        private void newFile()
        {
            closeSecondary();
            resetEstimate();
        }

        /// <summary>
        /// The fresh model's content is copied into the existing instance. Undo history is cleared
        /// and seeded with one entry. The path and suggested name are cleared, so the next Save
        /// opens the Save As dialog. RaiseAll comes last so views see the finished state.
        /// </summary>
        private void resetEstimate()
        {
            var estimate = EstimatingFactory.CreateEstimatingModel();
            EstimatingFactory.CopyTo(estimate, _estimatingModel);

            UndoRedoExtension.Clear();
            UndoRedoExtension.AddChange();
            _estimatingModel.IsModelChanged = false;
            _estimatingModel.FilePath = string.Empty;
            _suggestedFileName = null;

            _estimatingModel.RaiseAll();
        }

        /// <summary>
        /// Restores an autosaved session. Returns false for a null recovery, a missing autosave
        /// file, a kind with no matching registered document, or a load that does not reach its
        /// end; otherwise returns true.
        /// </summary>
        public bool RecoverSession(RecoveryModel recovery)
        {
            if (recovery == null || !File.Exists(recovery.AutoSavePath))
                return false;

            var recovered = false;

            // Any kind other than "pe7" belongs to a secondary document, matched by extension
            // without regard to case.
            if (recovery.Kind != "pe7")
            {
                var document = _secondaryDocuments.Find(candidate =>
                    string.Equals(candidate.Extension, recovery.Kind, StringComparison.OrdinalIgnoreCase));

                if (document == null)
                    return false;

                TryExecute.ThisCode(() =>
                {
                    var bytes = File.ReadAllBytes(recovery.AutoSavePath);

                    // When the document rejects the bytes, nothing else changes. On success the
                    // other documents are closed and the estimate behind it is reset to a blank
                    // one.
                    if (!document.Recover(bytes, recovery.OriginalPath ?? string.Empty))
                        return;

                    closeOtherSecondaries(document);
                    resetEstimate();

                    if (CloseBackstage != null)
                        CloseBackstage();

                    recovered = true;
                });

                return recovered;
            }

            TryExecute.ThisCode(() =>
            {
                var recoveredModel = XMLSerializingService.DeSerializeObject<EstimatingModel>(recovery.AutoSavePath);
                if (recoveredModel == null)
                    return;

                closeSecondary();
                EstimatingFactory.CopyTo(recoveredModel, _estimatingModel);
                _estimatingModel.FilePath = recovery.OriginalPath ?? string.Empty;
                UndoRedoExtension.Clear();
                UndoRedoExtension.AddChange();
                _estimatingModel.DeepUpdate();
                // Marked changed on purpose: the recovered content exists only in the autosave
                // copy, so Save stays enabled and exit still prompts. FilePath points at the
                // original file, so Save writes straight to it if that file still exists.
                _estimatingModel.IsModelChanged = true;
                recovered = true;
            });

            return recovered;
        }

        /// <summary>
        /// Entry point for callers outside the menu. Returns false only when another open is in
        /// progress, not whether the file was actually loaded.
        /// </summary>
        public bool OpenFile(string filePath)
        {
            if (_isOpening)
                return false;

            OpenRouted(filePath);
            return true;
        }

        private void OpenRouted(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                OpenFileFromDialog();
            else
                OpenFilePath(fileName);
        }

        /// <summary>
        /// The filter offers all estimate and secondary types. Secondary types are routed before
        /// CanOpen, and a file CanOpen rejects gets an alert without touching the current document.
        /// </summary>
        private void OpenFileFromDialog()
        {
            var openWindow = new OpenFileDialog();

            openWindow.Filter = getOpenFilter();

            if (openWindow.ShowDialog() != true)
                return;

            var selectedPath = openWindow.FileName;

            var secondary = findSecondary(selectedPath);
            if (secondary != null)
            {
                openSecondary(secondary, selectedPath);
                return;
            }

            if (!CanOpen(selectedPath))
            {
                DialogService.Alert("Програмата не отваря този вид файлове:\n" + selectedPath, "Отваряне", 400);
                return;
            }

            // An early return inside the try still resets _isOpening in finally but skips
            // FinalizeOpen, so a failed load leaves the current estimate as it was.
            _isOpening = true;
            try
            {
                if (selectedPath.IsFileContinsThsiExtension("pe7") || selectedPath.IsFileContinsThsiExtension("pe5"))
                {
                    EstimatingModel newModel = null;

                    // Deserialization runs under the wait dialog; a null result is reported by
                    // isFileLoaded.
                    AwaitDialog.Run("Моля изчакайте", "В момента файлът се зарежда:", () =>
                    {
                        newModel = XMLSerializingService.DeSerializeObject<EstimatingModel>(selectedPath);
                    });

                    if (!isFileLoaded(newModel, selectedPath))
                        return;

                    EstimatingFactory.CopyTo(newModel, _estimatingModel);
                    _estimatingModel.FilePath = selectedPath;
                    _suggestedFileName = null;
                    AddFileToHistory(_estimatingModel.FilePath);
                }
                else if (selectedPath.IsFileContinsThsiExtension("pe4"))
                {
                    // .pe4 files are converted with PE4Import.GetPE5. The path is cleared so Save
                    // asks for a new location instead of writing over the old file, and the old
                    // name becomes the suggestion. The source path still goes into the history.
                    var deserializedModel = XMLSerializingService.DeSerializeObject<PEModel4.EstimatingModel>(selectedPath);
                    if (!isFileLoaded(deserializedModel, selectedPath))
                        return;

                    EstimatingFactory.CopyTo(PE4Import.GetPE5(deserializedModel), _estimatingModel);
                    _estimatingModel.FilePath = string.Empty;
                    _suggestedFileName = Path.GetFileNameWithoutExtension(selectedPath);
                    AddFileToHistory(selectedPath);
                }
                else if (selectedPath.IsFileContinsThsiExtension("efo"))
                {
                    // .efo content is parsed with ImportContext, recalculated with DeepUpdate and
                    // copied in. Like .pe4 it gets no file path, and it is not added to the
                    // history.
                    var content = File.ReadAllText(selectedPath);
                    var context = new ImportContext(new PEImports.PEImport());

                    var model = context.Deserialize(content);

                    model.DeepUpdate();

                    EstimatingFactory.CopyTo(model, _estimatingModel);
                    _estimatingModel.FilePath = string.Empty;
                    _suggestedFileName = Path.GetFileNameWithoutExtension(selectedPath);
                }

                FinalizeOpen();
            }
            finally
            {
                _isOpening = false;
            }
        }

        /// <summary>
        /// Returns true for any non-null model. For null it logs the path with the file size, or -1
        /// if the size cannot be read, and shows an alert pointing to earlier versions and
        /// autosaves. The size is formatted with "n0", so 1234567 appears as 1,234,567 under a
        /// culture that groups with commas.
        /// </summary>
        private bool isFileLoaded(object loadedModel, string path)
        {
            if (loadedModel != null)
                return true;

            long bytes = -1;

            try
            {
                bytes = new FileInfo(path).Length;
            }
            catch
            {
            }

            ErrorTrace.Info("Отваряне: неуспех - " + path + " (" + bytes.ToString("n0") + " байта)");

            DialogService.Alert("Файлът не може да бъде прочетен:\n" + path +
                "\n\nСъдържанието му е непълно или повредено. Потърсете предишна версия на файла или автоматично запазено копие.",
                "Отваряне на сметка", 400);
            return false;
        }

        /// <summary>
        /// For a missing file it offers to remove the path from the recent-files list and stops.
        /// The .pe7/.pe5 branch clears _isOpening inside the ThisInUI callback, which is why it
        /// returns straight away; the other branches clear it in the try/finally below.
        /// </summary>
        private void OpenFilePath(string path)
        {
            if (!File.Exists(path))
            {
                DialogService.Confirm("Файлът не е намерен",
                    "Файлът вече не съществува:\n" + path + "\n\nДа го премахна ли от списъка с последни файлове?",
                    (windowSender, args) =>
                    {
                        if (args.DialogResult == true)
                            RemoveFromHistory(path);
                    }, 400);
                return;
            }

            var secondary = findSecondary(path);
            if (secondary != null)
            {
                openSecondary(secondary, path);
                return;
            }

            _isOpening = true;

            if (path.IsFileContinsThsiExtension("pe7") || path.IsFileContinsThsiExtension("pe5"))
            {
                EstimatingModel newModel = null;

                AwaitDialog.Run("Моля изчакайте", "В момента файлът се зарежда:", () =>
                {
                    newModel = XMLSerializingService.DeSerializeObject<EstimatingModel>(path);
                });

                TryExecute.ThisInUI(() =>
                {
                    try
                    {
                        if (!isFileLoaded(newModel, path))
                            return;

                        EstimatingFactory.CopyTo(newModel, _estimatingModel);
                        _estimatingModel.FilePath = path;
                        AddFileToHistory(path);
                        FinalizeOpen();
                    }
                    finally
                    {
                        _isOpening = false;
                    }
                });
                return;
            }

            // PE4/EFO импортите не са асинхронни - _isOpening се нулира в try/finally
            try
            {
                if (path.IsFileContinsThsiExtension("pe4"))
                {
                    var deserializedModel = XMLSerializingService.DeSerializeObject<PEModel4.EstimatingModel>(path);
                    if (!isFileLoaded(deserializedModel, path))
                        return;

                    EstimatingFactory.CopyTo(PE4Import.GetPE5(deserializedModel), _estimatingModel);
                    _estimatingModel.FilePath = string.Empty;
                    _suggestedFileName = Path.GetFileNameWithoutExtension(path);
                    AddFileToHistory(path);
                }
                else if (path.IsFileContinsThsiExtension("efo"))
                {
                    var content = File.ReadAllText(path);
                    var context = new ImportContext(new PEImports.PEImport());

                    var model = context.Deserialize(content);

                    model.DeepUpdate();

                    EstimatingFactory.CopyTo(model, _estimatingModel);
                    _estimatingModel.FilePath = string.Empty;
                    _suggestedFileName = Path.GetFileNameWithoutExtension(path);
                }
                else
                {
                    // Any other extension that is not a secondary document is read as an estimate
                    // and keeps its own path, so Save writes back to it.
                    var deserializedModel = XMLSerializingService.DeSerializeObject<EstimatingModel>(path);
                    if (!isFileLoaded(deserializedModel, path))
                        return;

                    EstimatingFactory.CopyTo(deserializedModel, _estimatingModel);
                    _estimatingModel.FilePath = path;
                    AddFileToHistory(path);
                }

                FinalizeOpen();
            }
            finally
            {
                _isOpening = false;
            }
        }

        /// <summary>
        /// Common tail of every estimate open. Secondary documents are closed so the estimate
        /// becomes active, undo history restarts from one entry, and the model is recalculated. The
        /// changed flag is cleared last so the freshly loaded file is not reported as modified.
        /// </summary>
        private void FinalizeOpen()
        {
            closeSecondary();

            if (CloseBackstage != null)
                CloseBackstage();

            UndoRedoExtension.Clear();
            UndoRedoExtension.AddChange();
            _estimatingModel.DeepUpdate();
            _estimatingModel.IsModelChanged = false;
        }

        /// <summary>
        /// Mirrors AddFileToHistory: updates the settings list, saves it and notifies the view.
        /// </summary>
        private void RemoveFromHistory(string path)
        {
            Settings.FileHistory.Remove(path);
            Settings.SaveFileHistory();
            OnPropertyChanged(nameof(History));
        }

        // записва *.pe5/*.pe7 през временен файл и връща записаните байтове
        private void saveFile(string targetPath, Action<bool> onCompleted)
        {
            // A .pe5 target first needs confirmation that data the old format cannot hold may be
            // dropped; on refusal the continuation gets false. The model is then downgraded with
            // PE7Downgrade.GetLegacyPE5 and written the same way as .pe7.
            if (PECore.ParsingHelper.IsFileContinsThsiExtension(targetPath, "pe5"))
            {
                confirmLegacySave(confirmed =>
                {
                    if (!confirmed)
                    {
                        ErrorTrace.Info("Запис: потребителят отказа записа в стария формат");
                        complete(onCompleted, false);
                        return;
                    }

                    TryExecute.ThisCriticalCode("Запис на сметка", () =>
                    {
                        var legacyModel = PE7Downgrade.GetLegacyPE5(_estimatingModel);

                        long bytes;

                        try
                        {
                            bytes = writeToDisk(path => XMLSerializingService.SerializeObject(legacyModel, path), targetPath);
                        }
                        catch (IOException exception)
                        {
                            offerSaveAsAfterFailure(targetPath, exception, () => saveAsFile(onCompleted), onCompleted);
                            return;
                        }
                        catch (UnauthorizedAccessException exception)
                        {
                            offerSaveAsAfterFailure(targetPath, exception, () => saveAsFile(onCompleted), onCompleted);
                            return;
                        }

                        commitSaved(targetPath, bytes, onCompleted);
                    });
                });
                return;
            }

            // IO and access errors from the write become an offer to save elsewhere. The Save As
            // path receives the same continuation, so an exit waiting on it resumes after that
            // save.
            long writtenBytes;

            try
            {
                writtenBytes = writeToDisk(path => XMLSerializingService.SerializeObject(_estimatingModel, path), targetPath);
            }
            catch (IOException exception)
            {
                offerSaveAsAfterFailure(targetPath, exception, () => saveAsFile(onCompleted), onCompleted);
                return;
            }
            catch (UnauthorizedAccessException exception)
            {
                offerSaveAsAfterFailure(targetPath, exception, () => saveAsFile(onCompleted), onCompleted);
                return;
            }

            // commitSaved runs outside the try, so its own IOException does not lead to the Save
            // As offer and goes to the caller instead.
            commitSaved(targetPath, writtenBytes, onCompleted);
        }

        /// <summary>
        /// Logs the failure and asks whether to save elsewhere. Only an explicit Yes runs saveAs;
        /// No or closing the dialog reports false to the continuation.
        /// </summary>
        private void offerSaveAsAfterFailure(string targetPath, Exception exception, Action saveAs, Action<bool> onCompleted)
        {
            ErrorTrace.Info("Запис: не успя - " + targetPath + ": " + exception.Message);

            DialogService.Confirm("Записът не успя",
                "Файлът не може да бъде записан:\n" + targetPath + "\n\n" + exception.Message +
                "\n\nВероятно е отворен в друга програма или папката е само за четене. Желаете ли да го запишете на друго място?",
                (windowSender, args) =>
                {
                    if (args.DialogResult != true)
                    {
                        complete(onCompleted, false);
                        return;
                    }

                    TryExecute.ThisCriticalCode("Запис", () => saveAs());
                }, 400);
        }

        // записва първо във временен файл в системния Temp, проверява резултата и едва след
        // това го копира върху избрания път. Връща броя записани байтове.
        private long writeToDisk(Action<string> writeAction, string targetPath)
        {
            // The temp name keeps the target file name and adds a GUID. For example, target
            // C:\Work\a.pe7 gives a.pe7 followed by 32 hex digits and .tmp in the system temp
            // folder, so two saves with the same file name do not collide.
            var tempPath = Path.Combine(Path.GetTempPath(),
                Path.GetFileName(targetPath) + "." + Guid.NewGuid().ToString("N") + ".tmp");

            try
            {
                writeAction(tempPath);

                var tempInfo = new FileInfo(tempPath);
                // A missing or empty temp file aborts before the target is touched, so an existing
                // target keeps its old content.
                if (!tempInfo.Exists || tempInfo.Length == 0)
                    throw new IOException("Файлът не беше създаден: " + targetPath);

                var writtenBytes = tempInfo.Length;

                // Copy rather than move: verifyTail still needs the temp file, and the finally
                // block deletes it in every case, ignoring delete errors.
                File.Copy(tempPath, targetPath, overwrite: true);

                verifyTail(tempPath, targetPath);

                // The returned length is the temp file size, which commitSaved compares with the
                // size reported for the target.
                return writtenBytes;
            }
            finally
            {
                try { File.Delete(tempPath); } catch { }
            }
        }

        // записва файл върху друга папка може да „мине", а да не вземе данни - проверява се
        // дали краят на записания файл съвпада с оригинала и при разминаване се подава грешка
        private void verifyTail(string sourcePath, string targetPath)
        {
            byte[] original = null, written = null;

            try
            {
                original = readTail(sourcePath, 512);
                written = readTail(targetPath, 512);
            }
            catch (Exception exception)
            {
                ErrorTrace.Info("Запис: краят на файла не можа да се провери - " + exception.Message);
                return; // проверката е допълнителна защита, невъзможността да се изпълни не спира записа
            }

            // The tails count as equal only with the same length and the same bytes. Any
            // difference throws IOException, which sends the caller into the Save As offer.
            var matches = original.Length == written.Length;

            if (matches)
                for (int index = 0; index < original.Length; index++)
                    if (original[index] != written[index])
                    {
                        matches = false;
                        break;
                    }

            if (matches)
                return;

            throw new IOException("Записаният файл е непълен: " + targetPath +
                "\n\nСметката НЕ е запазена. Ако папката се синхронизира с облак (Google Drive, OneDrive), запишете я в локална папка.");
        }

        /// <summary>
        /// Reads up to length bytes from the end of the file, opened with FileShare.ReadWrite so
        /// another process holding the file does not block the check. For a 100-byte file and
        /// length 512, tailLength is 100, the seek goes back to the start, and the whole file is
        /// returned. A short read ends the loop and leaves the rest of the buffer zero.
        /// </summary>
        private byte[] readTail(string path, int length)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var tailLength = (int)Math.Min(length, stream.Length);
                var buffer = new byte[tailLength];

                stream.Seek(-tailLength, SeekOrigin.End);

                int filled = 0;
                while (filled < tailLength)
                {
                    int read = stream.Read(buffer, filled, tailLength - filled);
                    if (read <= 0)
                        break;

                    filled += read;
                }

                return buffer;
            }
        }

        /// <summary>
        /// Checks that the target exists and is not empty. Then the model takes the new path, its
        /// changed flag is cleared and the path goes into the history. A target size that differs
        /// from the temp file size is logged but not treated as a failure.
        /// </summary>
        private void commitSaved(string targetPath, long writtenBytes, Action<bool> onCompleted)
        {
            var info = new FileInfo(targetPath);
            if (!info.Exists || info.Length == 0)
                throw new IOException("Файлът не беше създаден: " + targetPath);

            _estimatingModel.FilePath = targetPath;
            _estimatingModel.IsModelChanged = false;
            AddFileToHistory(targetPath);

            ErrorTrace.Info(info.Length == writtenBytes
                ? "Запис: готово - " + targetPath + " (" + writtenBytes.ToString("n0") + " байта)"
                : "Запис: готово - " + targetPath + " (записани " + writtenBytes.ToString("n0") + " байта, файловата система съобщава " + info.Length.ToString("n0") + ")");

            if (CloseBackstage != null)
                CloseBackstage();

            complete(onCompleted, true);
        }

        /// <summary>
        /// Null continuations are allowed, because plain Save and Save As pass none.
        /// </summary>
        private static void complete(Action<bool> onCompleted, bool result)
        {
            if (onCompleted != null)
                onCompleted(result);
        }

        /// <summary>
        /// Collects what the .pe5 format cannot keep: acts, a schedule with user data, and
        /// variants. With none of these present, onResult(true) is called at once with no dialog;
        /// otherwise only a Yes answer passes true.
        /// </summary>
        private void confirmLegacySave(Action<bool> onResult)
        {
            var legacyExtensions = new List<string>();

            if (_estimatingModel.Acting != null && _estimatingModel.Acting.Acts.Count > 0)
                legacyExtensions.Add("актовете");

            if (_estimatingModel.Scheduling != null && _estimatingModel.Scheduling.HasUserData())
                legacyExtensions.Add("графика");

            if (_estimatingModel.Variants != null && _estimatingModel.Variants.Count > 0)
                legacyExtensions.Add("вариантите");

            if (legacyExtensions.Count == 0)
            {
                onResult(true);
                return;
            }

            // Joins the names with commas and puts " и " before the last one, so three entries A,
            // B, C give "A, B и C" and two give "A и B".
            var legacyList = legacyExtensions.Count == 1
                ? legacyExtensions[0]
                : string.Join(", ", legacyExtensions.GetRange(0, legacyExtensions.Count - 1)) + " и " + legacyExtensions[legacyExtensions.Count - 1];

            DialogService.Confirm("Внимание !",
                "Старият формат (*.pe5) не съхранява " + legacyList + " - те няма да бъдат записани във файла и ще се загубят. Желаете ли да продължите?",
                (windowSender, args) => onResult(args.DialogResult == true), 400);
        }

        /// <summary>
        /// Cancelling the dialog reports false. The chosen name goes through
        /// FileNameHelper.ForceExtension with .pe5 when the second filter entry is selected and
        /// .pe7 otherwise, then to saveFile, which asks again about data loss for .pe5.
        /// </summary>
        private void saveAsFile(Action<bool> onCompleted)
        {
            var saveWindow = new SaveFileDialog
            {
                Title = "Запис на сметка",
                Filter = Settings.PEFileExstensionsFilter,
                FilterIndex = 1,
                DefaultExt = "pe7",
                AddExtension = true,
                OverwritePrompt = true,
                FileName = suggestFileName()
            };

            var initialDirectory = suggestInitialDirectory();
            if (!string.IsNullOrEmpty(initialDirectory))
                saveWindow.InitialDirectory = initialDirectory;

            if (saveWindow.ShowDialog() != true)
            {
                complete(onCompleted, false);
                return;
            }

            var targetPath = FileNameHelper.ForceExtension(saveWindow.FileName, EstimateExtensions,
                saveWindow.FilterIndex == 2 ? ".pe5" : ".pe7");

            ErrorTrace.Info("Запис: избран филтър " + saveWindow.FilterIndex + ", път " + targetPath);

            saveFile(targetPath, onCompleted);
        }

        /// <summary>
        /// Order of preference: the current file's name with .pe7 (C:\Jobs\Bridge.pe5 gives
        /// Bridge.pe7), then the name kept from a .pe4 or .efo import, then the estimate title. A
        /// title that starts with "[" after leading spaces is dropped, and null goes to
        /// SanitizeFileName with its fallback name.
        /// </summary>
        private string suggestFileName()
        {
            if (!string.IsNullOrEmpty(_estimatingModel.FilePath))
                return Path.GetFileNameWithoutExtension(_estimatingModel.FilePath) + ".pe7";

            if (!string.IsNullOrEmpty(_suggestedFileName))
                return FileNameHelper.SanitizeFileName(_suggestedFileName, "Нова сметка") + ".pe7";

            var title = _estimatingModel.InfoModel != null ? _estimatingModel.InfoModel.Title : null;
            if (!string.IsNullOrEmpty(title) && title.TrimStart().StartsWith("["))
                title = null;

            return FileNameHelper.SanitizeFileName(title, "Нова сметка") + ".pe7";
        }

        /// <summary>
        /// Uses the current file's folder if it still exists, else the first history entry whose
        /// folder exists, else the user's Documents folder.
        /// </summary>
        private string suggestInitialDirectory()
        {
            var directory = getDirectoryOf(_estimatingModel.FilePath);
            if (directory != null)
                return directory;

            if (Settings.FileHistory != null && Settings.FileHistory.History != null)
                foreach (var historyFile in Settings.FileHistory.History)
                {
                    var historyDirectory = getDirectoryOf(historyFile.FullPath);
                    if (historyDirectory != null)
                        return historyDirectory;
                }

            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Returns null for an empty path, a path Path.GetDirectoryName rejects, a path with no
        /// folder part, or a folder that no longer exists, so callers can fall back.
        /// </summary>
        private static string getDirectoryOf(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            string directory = null;

            try
            {
                directory = Path.GetDirectoryName(path);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return null;

            return directory;
        }

        /// <summary>
        /// Returns true with no prompt when nothing is unsaved or exit was already confirmed.
        /// Otherwise it shows the save prompt and returns false; the close is then finished by
        /// completeExit from the dialog answer.
        /// </summary>
        public bool UserCanExit()
        {
            if (_exitConfirmed)
                return true;

            if (!isActiveDocumentChanged)
                return true;

            // A prompt from an earlier attempt is still open, so refuse again without a second
            // dialog.
            if (_isExitPending)
                return false;

            _isExitPending = true;

            DialogService.Confirm("Внимание !", "Във файла има незаписани промени. Желаете ли да ги запишете?", (windowSender, args) =>
            {
                // Cleared before the save starts, so if the save fails or is cancelled a later
                // close attempt can prompt again.
                _isExitPending = false;

                if (args.DialogResult == true)
                    saveWithContinuation(saved => { if (saved) completeExit(); });
                else if (args.DialogResult == false)
                    completeExit();
            }, 400);

            return false;
        }

        /// <summary>
        /// Sets _exitConfirmed before CloseWindowAction, so when closing calls UserCanExit again it
        /// returns true instead of prompting.
        /// </summary>
        private void completeExit()
        {
            _exitConfirmed = true;

            if (CloseWindowAction != null)
                CloseWindowAction();
        }

        /// <summary>
        /// Builds the open-dialog filter in this order: a first entry combining every pattern, the
        /// settings filter without its trailing catch-all, one entry per secondary document, and
        /// the catch-all last. Patterns sit at the odd indexes of the '|'-split string. For
        /// example, "E|*.pe7;*.PE5" plus a secondary "S|*.xyz" yields the combined list
        /// *.pe7;*.pe5;*.xyz, lower-cased, without duplicates and without *.*.
        /// </summary>
        private string getOpenFilter()
        {
            var filter = Settings.FileExstensionsFilter;

            // The extra 1 also removes the '|' in front of the catch-all entry.
            if (filter.EndsWith("|" + NonOpenFilter))
                filter = filter.Substring(0, filter.Length - NonOpenFilter.Length - 1);

            foreach (var document in _secondaryDocuments)
                filter += "|" + document.FileFilter;

            var parts = filter.Split('|');
            var extensions = new List<string>();

            for (int index = 1; index < parts.Length; index += 2)
                foreach (var pattern in parts[index].Split(';'))
                {
                    var clean = pattern.Trim();
                    if (clean.Length > 0 && clean != "*.*" && !extensions.Contains(clean.ToLowerInvariant()))
                        extensions.Add(clean.ToLowerInvariant());
                }

            return "Всички документи на Project Estimator|" + string.Join(";", extensions) + "|" + filter + "|" + NonOpenFilter;
        }

        /// <summary>
        /// First registered document whose extension matches the path. Null sends the path on to
        /// the estimate loaders.
        /// </summary>
        private ISecondaryDocument findSecondary(string path)
        {
            foreach (var document in _secondaryDocuments)
                if (path.IsFileContinsThsiExtension(document.Extension))
                    return document;

            return null;
        }

        /// <summary>
        /// True only for an existing file whose extension belongs to a secondary document or to
        /// OpenedEstimateExtensions. OpenFilePath does not call it and reads unknown extensions as
        /// estimates.
        /// </summary>
        public bool CanOpen(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;

            if (findSecondary(path) != null)
                return true;

            foreach (var extension in OpenedEstimateExtensions)
                if (path.IsFileContinsThsiExtension(extension))
                    return true;

            return false;
        }

        /// <summary>
        /// If document.Open returns false, nothing else changes. Otherwise the other documents are
        /// closed and the estimate is reset to a blank, clean one, so prompts and saves then
        /// concern only this document. _isOpening is cleared in every case.
        /// </summary>
        private void openSecondary(ISecondaryDocument document, string path)
        {
            _isOpening = true;
            try
            {
                if (!document.Open(path))
                    return;

                closeOtherSecondaries(document);
                resetEstimate();
                AddFileToHistory(path);

                if (CloseBackstage != null)
                    CloseBackstage();
            }
            finally
            {
                _isOpening = false;
            }
        }

        /// <summary>
        /// A null parameter is ignored; otherwise the unsaved-changes prompt runs before the
        /// document is created.
        /// </summary>
        private void NewSecondaryExecute(ISecondaryDocument document)
        {
            TryExecute.ThisCode(() =>
            {
                if (document == null)
                    return;

                confirmSaveThen(() => newSecondary(document));
            });
        }

        private void newSecondary(ISecondaryDocument document)
        {
            TryExecute.ThisCode(() =>
            {
                // When CreateNew returns false, the current documents and estimate stay as they
                // are.
                if (!document.CreateNew())
                    return;

                closeOtherSecondaries(document);
                resetEstimate();

                if (CloseBackstage != null)
                    CloseBackstage();
            });
        }

        private void closeSecondary()
        {
            closeOtherSecondaries(null);
        }

        /// <summary>
        /// Closes every active document except keep; null closes all. The loop runs over a copy of
        /// the list, so it is not affected if Close changes the registrations.
        /// </summary>
        private void closeOtherSecondaries(ISecondaryDocument keep)
        {
            foreach (var document in _secondaryDocuments.ToArray())
                if (document != keep && document.IsActive)
                    document.Close();
        }

        /// <summary>
        /// Saves to the document's current path if that file exists, otherwise goes through the
        /// dialog.
        /// </summary>
        private void saveSecondary(ISecondaryDocument document, Action<bool> onCompleted)
        {
            TryExecute.ThisCriticalCode("Запис на " + document.DocumentName, () =>
            {
                if (File.Exists(document.FilePath))
                    saveSecondaryTo(document, document.FilePath, onCompleted);
                else
                    saveSecondaryAs(document, onCompleted);
            });
        }

        /// <summary>
        /// The dialog uses the document's own filter and suggested name and starts in its current
        /// folder, or in suggestInitialDirectory's choice. The result goes through
        /// FileNameHelper.EnsureExtension with the document's extension as both the allowed and the
        /// default one.
        /// </summary>
        private void saveSecondaryAs(ISecondaryDocument document, Action<bool> onCompleted)
        {
            var extension = "." + document.Extension;

            var saveWindow = new SaveFileDialog
            {
                Title = "Запис на " + document.DocumentName,
                Filter = document.FileFilter,
                FilterIndex = 1,
                DefaultExt = document.Extension,
                AddExtension = true,
                OverwritePrompt = true,
                FileName = document.SuggestedFileName
            };

            var directory = getDirectoryOf(document.FilePath) ?? suggestInitialDirectory();
            if (!string.IsNullOrEmpty(directory))
                saveWindow.InitialDirectory = directory;

            if (saveWindow.ShowDialog() != true)
            {
                complete(onCompleted, false);
                return;
            }

            var targetPath = FileNameHelper.EnsureExtension(saveWindow.FileName, new[] { extension }, extension);
            saveSecondaryTo(document, targetPath, onCompleted);
        }

        /// <summary>
        /// Three checks run before writing. A message from ValidateSaveTarget blocks the save. An
        /// IO or access error from IsChangedOnDisk leads to the Save As offer. A file changed by
        /// another program since it was opened needs a Yes before it is overwritten.
        /// </summary>
        private void saveSecondaryTo(ISecondaryDocument document, string targetPath, Action<bool> onCompleted)
        {
            var message = document.ValidateSaveTarget(targetPath);
            if (message != null)
            {
                DialogService.Alert(message, "Запис на " + document.DocumentName, 400);
                complete(onCompleted, false);
                return;
            }

            bool changedOnDisk;

            try
            {
                changedOnDisk = document.IsChangedOnDisk(targetPath);
            }
            catch (IOException exception)
            {
                offerSaveAsAfterFailure(targetPath, exception, () => saveSecondaryAs(document, onCompleted), onCompleted);
                return;
            }
            catch (UnauthorizedAccessException exception)
            {
                offerSaveAsAfterFailure(targetPath, exception, () => saveSecondaryAs(document, onCompleted), onCompleted);
                return;
            }

            if (!changedOnDisk)
            {
                writeSecondary(document, targetPath, onCompleted);
                return;
            }

            DialogService.Confirm("Внимание !",
                "Файлът е променен от друга програма, откакто е отворен тук:\n" + targetPath +
                "\n\nАко го презапишете, тези промени ще се изгубят. Да го презапиша ли?",
                (windowSender, args) =>
                {
                    if (args.DialogResult != true)
                    {
                        complete(onCompleted, false);
                        return;
                    }

                    TryExecute.ThisCriticalCode("Запис на " + document.DocumentName, () => writeSecondary(document, targetPath, onCompleted));
                }, 400);
        }

        /// <summary>
        /// The bytes are taken once, and the same array is written and then handed to CommitSaved,
        /// so the document records exactly what went to disk. A null array cancels the save with
        /// false. The first overwrite of an existing file keeps a .bak copy.
        /// </summary>
        private void writeSecondary(ISecondaryDocument document, string targetPath, Action<bool> onCompleted)
        {
            var content = document.GetBytesForSaving();

            if (content == null)
            {
                complete(onCompleted, false);
                return;
            }

            backupOnce(targetPath);

            long writtenBytes;

            try
            {
                writtenBytes = writeToDisk(path => File.WriteAllBytes(path, content), targetPath);
            }
            catch (IOException exception)
            {
                offerSaveAsAfterFailure(targetPath, exception, () => saveSecondaryAs(document, onCompleted), onCompleted);
                return;
            }
            catch (UnauthorizedAccessException exception)
            {
                offerSaveAsAfterFailure(targetPath, exception, () => saveSecondaryAs(document, onCompleted), onCompleted);
                return;
            }

            // Same final check as commitSaved; an exception here does not lead to the Save As
            // offer.
            var info = new FileInfo(targetPath);
            if (!info.Exists || info.Length == 0)
                throw new IOException("Файлът не беше създаден: " + targetPath);

            document.CommitSaved(targetPath, content);
            AddFileToHistory(targetPath);

            ErrorTrace.Info("Запис: готово - " + targetPath + " (" + writtenBytes.ToString("n0") + " байта)");

            if (CloseBackstage != null)
                CloseBackstage();

            complete(onCompleted, true);
        }

        /// <summary>
        /// Paths already backed up by this instance, compared without regard to case, so C:\A.x and
        /// c:\a.X count as one.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> _backedUpFiles = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        // при първия запис на файл първо пази .bak с оригинала
        private void backupOnce(string targetPath)
        {
            // HashSet.Add returns false for a path seen before. The path is added before the copy,
            // so a failed backup is not tried again for it. A missing target is not recorded, so
            // its first later overwrite is still backed up. The copy overwrites an older .bak.
            if (!File.Exists(targetPath) || !_backedUpFiles.Add(targetPath))
                return;

            try
            {
                File.Copy(targetPath, targetPath + ".bak", overwrite: true);
            }
            catch (Exception exception)
            {
                ErrorTrace.Info("Запис: резервното копие не успя - " + targetPath + ": " + exception.Message);
            }
        }

        /// <summary>
        /// Shows the Excel import window modally and returns whatever model it holds afterwards;
        /// null means nothing was imported.
        /// </summary>
        private EstimatingModel showImportWindow(bool forSchedule)
        {
            var window = new ImportFromExeclView(_dimensionService);

            if (forSchedule)
                window.Header = "Нов график от КСС в Excel";

            window.ShowDialog();

            return window.EstimatingModel;
        }

        /// <summary>
        /// The imported model is recalculated and copied into the estimate, and secondary documents
        /// are closed. The estimate gets no path and no suggested name, so Save asks for a
        /// location.
        /// </summary>
        private void ImportExcel()
        {
            TryExecute.ThisCode(() =>
            {
                var importedModel = showImportWindow(false);
                if (importedModel == null)
                    return;

                importedModel.DeepUpdate();
                EstimatingFactory.CopyTo(importedModel, _estimatingModel);

                closeSecondary();

                _estimatingModel.FilePath = string.Empty;
                _suggestedFileName = null;
                UndoRedoExtension.Clear();
                UndoRedoExtension.AddChange();
                _estimatingModel.DeepUpdate();

                CloseBackstage();
            });
        }

        /// <summary>
        /// Without a registered schedule document the command does nothing.
        /// </summary>
        private void ImportScheduleExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (scheduleDocument == null)
                    return;

                confirmSaveThen(importSchedule);
            });
        }

        /// <summary>
        /// The imported estimate is only the source: SchedulingFactory builds a standalone schedule
        /// from it, the schedule document takes it over, and the estimate itself is reset to a
        /// blank one.
        /// </summary>
        private void importSchedule()
        {
            TryExecute.ThisCode(() =>
            {
                var importedModel = showImportWindow(true);
                if (importedModel == null)
                    return;

                var scheduling = SchedulingFactory.CreateStandaloneFromEstimate(importedModel);

                var document = scheduleDocument;
                if (!document.CreateFrom(scheduling))
                    return;

                closeOtherSecondaries(document);
                resetEstimate();

                if (CloseBackstage != null)
                    CloseBackstage();
            });
        }

        /// <summary>
        /// Shared unsaved-changes prompt. It runs next at once when nothing is unsaved. Yes runs
        /// next only after a successful save, No runs it without saving, and a closed dialog runs
        /// nothing.
        /// </summary>
        private void confirmSaveThen(Action next)
        {
            if (!isActiveDocumentChanged)
            {
                next();
                return;
            }

            DialogService.Confirm("Внимание !", "Във файла има незаписани промени. Желаете ли да ги запишете?", (windowSender, args) =>
            {
                if (args.DialogResult == true)
                    saveWithContinuation(saved => { if (saved) next(); });
                else if (args.DialogResult == false)
                    next();
            }, 400);
        }
    }
}
