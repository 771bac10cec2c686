/*
 * Keeps the acts screen in step with the document held by ActsDocumentHost, and keeps the
 * selection when the document is replaced. It mirrors Document.Acts in the list on the left and
 * routes every edit back into the act models, marking the host as edited. It also runs sketch
 * mode, in which one of the selected act's sketches is open on a SketchEditor canvas, and table
 * mode, in which all acts of one form are edited as rows. Selection changes, edits and mode
 * switches come out as events and Raise notifications for the view to redraw the preview, the
 * fields, the table and the ribbon. The _isSyncing and _isTableEditing flags hold back those side
 * effects while the list is rebuilt or while the table itself is the source of a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using PEActs;
using PECore;
using PEExport.Pdf;

namespace PEActsView
{
    /// <summary>
    /// Модел на изгледа Актове.
    /// </summary>
    public sealed class ActsViewModel : ActsObservable
    {
        /// <summary>
        /// The host supplies the document, the edited mark, the file path and the pending-snapshot
        /// flush. Its replace events drive Reload.
        /// </summary>
        private readonly ActsDocumentHost _host;
        /// <summary>
        /// Holds one item per act in the same order as Document.Acts. It is rebuilt whole or moved
        /// in step with it, and MoveAct relies on the two sharing indexes.
        /// </summary>
        private readonly ObservableCollection<ActListItem> _acts = new ObservableCollection<ActListItem>();
        /// <summary>
        /// Rebuilt by RefreshSketchChoices whenever the selected act or its shown sections change.
        /// </summary>
        private readonly ObservableCollection<SketchChoice> _sketchChoices = new ObservableCollection<SketchChoice>();
        /// <summary>
        /// Filled once in the constructor from ActForms.All and never changed afterwards.
        /// </summary>
        private readonly List<FormChoice> _forms = new List<FormChoice>();
        private ActListItem _selectedItem;
        private string _statusText = string.Empty;
        /// <summary>
        /// Created on first use of Measurer.
        /// </summary>
        private PdfTextMeasurerAdapter _measurer;
        private string _pendingSelectionId;   // ид на акта, който трябва да остане маркиран след подмяна на документа
        private bool _isSyncing;              // докато е вярно, смяната на избора не напуска скицата и не освежава изгледа

        /// <summary>
        /// This same SketchStyle instance is handed to every editor assigned to Editor. The ribbon
        /// setters and the style commands write into it, and a new selection on the canvas copies
        /// shape values back into it.
        /// </summary>
        private readonly SketchStyle _style = new SketchStyle();
        /// <summary>
        /// Assigned from outside through the Editor property. May be null, and every use checks for
        /// that except the editor commands whose predicates already require it.
        /// </summary>
        private SketchEditor _editor;
        /// <summary>
        /// Kept here so that snap, grid and ortho survive a change of editor; the Editor setter
        /// pushes them into each new one.
        /// </summary>
        private bool _isSnapEnabled = true;
        private bool _isGridVisible = true;
        /// <summary>
        /// Sketch mode is defined only by this field being non-null.
        /// </summary>
        private SketchModel _editingSketch;
        private string _editingSketchKey;     // null = скица-приложение

        private List<FormChoice> _tableForms;
        /// <summary>
        /// Outlives leaving table mode, so the same form is offered again the next time the table
        /// is opened.
        /// </summary>
        private FormChoice _tableFormChoice;
        private bool _isTableMode;
        /// <summary>
        /// While true, RaiseTableInvalidated does nothing, so a change made from the table does not
        /// make the table reload itself.
        /// </summary>
        private bool _isTableEditing;
        private bool _isOrthoEnabled;
        /// <summary>
        /// Mirrors the editor's tool. It is kept in step both ways, by the ActiveTool setter and by
        /// the editor's ToolChanged event.
        /// </summary>
        private SketchTool _activeTool;

        /// <summary>
        /// Creates the form choices, hooks the host's replace events, builds the commands and loads
        /// the list, in that order.
        /// </summary>
        public ActsViewModel(ActsDocumentHost host)
        {
            _host = host;

            foreach (ActForm form in ActForms.All)
                _forms.Add(new FormChoice { Form = form });

            // Takes the id before the document is swapped, because after the swap SelectedAct
            // still points into the old document and Reload needs the id to find the matching act
            // in the new one.
            _host.DocumentReplacing += (s, e) => _pendingSelectionId = SelectedAct != null ? SelectedAct.Id : null;
            _host.DocumentReplaced += (s, e) => Reload();

            // Both command sets must exist before the first Reload. Reload reaches
            // RaiseActCommands through OnActChanged, and that method calls the act commands
            // without checking for null.
            CreateActCommands();
            CreateSketchCommands();

            Reload();
        }

        #region Състояние

        /// <summary>Документният хост.</summary>
        public ActsDocumentHost Host
        {
            get { return _host; }
        }

        /// <summary>Документът.</summary>
        public ActsDocumentModel Document
        {
            get { return _host.Document; }
        }

        /// <summary>Списъкът отляво.</summary>
        public ObservableCollection<ActListItem> Acts
        {
            get { return _acts; }
        }

        /// <summary>Образци за нов акт.</summary>
        public IList<FormChoice> Forms
        {
            get { return _forms; }
        }

        /// <summary>Скиците на акта - заложените по образеца и приложенията; пълни се в RefreshSketchChoices.</summary>
        public ObservableCollection<SketchChoice> SketchChoices
        {
            get { return _sketchChoices; }
        }

        /// <summary>Избраният акт в списъка.</summary>
        public ActListItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                    return;

                if (!_isSyncing)
                    // към друг акт - режимът скица се напуска
                    LeaveSketchMode();

                // LeaveSketchMode has already run above, while _selectedItem still pointed at the
                // old act. It removes an empty template sketch through SelectedAct, so it has to
                // see the act that owns the sketch.
                _selectedItem = value;
                Raise("SelectedItem");
                Raise("HasAct");

                // Callers that select while _isSyncing is set do the refreshing themselves. Reload
                // calls OnActChanged after restoring the sketch, and AddTableAct raises the act
                // commands.
                if (!_isSyncing)
                    OnActChanged();
            }
        }

        public ActModel SelectedAct
        {
            get { return _selectedItem == null ? null : _selectedItem.Act; }
        }

        /// <summary>Образецът на избрания акт - или null, ако не го разпознаваме.</summary>
        public ActForm SelectedForm
        {
            // Looked up on every read from the act's Form id, so it is null for an act whose form
            // id is not in ActForms.
            get { return _selectedItem == null ? null : ActForms.Find(_selectedItem.Act.Form); }
        }

        /// <summary>Има ли избран акт - за панелите и командите.</summary>
        public bool HasAct
        {
            get { return _selectedItem != null; }
        }

        /// <summary>Редът в долната линия на прозореца.</summary>
        public string StatusText
        {
            get { return _statusText; }
            private set
            {
                if (_statusText == value)
                    return;
                _statusText = value;
                Raise("StatusText");
            }
        }

        /// <summary>Измерва текст със същите шрифтове като изходния PDF.</summary>
        public PdfTextMeasurerAdapter Measurer
        {
            // Built from the same PdfFonts that ActsPdfExport receives, so text measured on screen
            // matches the exported file.
            get { return _measurer ?? (_measurer = new PdfTextMeasurerAdapter(PdfFonts.Regular, PdfFonts.Bold)); }
        }

        /// <summary>Сменен е изборът - изгледът да освежи полетата на акта.</summary>
        public event EventHandler ActChanged;

        /// <summary>Нещо е променено - превюто да се прерисува.</summary>
        public event EventHandler PagesInvalidated;

        /// <summary>Включен е или е изключен режимът скица.</summary>
        public event EventHandler SketchModeChanged;

        /// <summary>Поискано е увеличаване или намаляване на превюто.</summary>
        public event Action<double> PagesZoomRequested;

        /// <summary>Диалозите: въпрос да/не, грешки в актовете, избор на файл, съобщение. Ако е null - без UI.</summary>
        public IActsDialogs Dialogs { get; set; }

        /// <summary>Поставен от прозореца: смяна на раздела на лентата (true = Скица, false = Начало).</summary>
        public Action<bool> SelectSketchTab { get; set; }

        #endregion

        #region Списък

        /// <summary>
        /// Rebuilds the list from Document.Acts and tries to restore both the selected act and the
        /// open sketch. The act is matched by id, preferring the id saved by DocumentReplacing, and
        /// falls back to the first act. A template sketch is matched again by its key. An
        /// attachment has an empty key, so it is matched by its position among the keyless
        /// sketches.
        /// </summary>
        private void Reload()
        {
            string selectedId = _pendingSelectionId != null ? _pendingSelectionId
                : (SelectedAct != null ? SelectedAct.Id : null);

            // скицата и номерът ѝ сред приложенията - за да се отвори наново след презареждането
            string sketchKey = IsSketchMode ? EditingSketchKey : null;
            bool sketchMode = IsSketchMode;
            // Found by reference in the act selected before the reload. Example: editing the
            // second keyless sketch gives 1, and after the reload attachments[1] of the reselected
            // act is opened if that act has at least two. A sketch that cannot be found gives -1
            // and closes sketch mode.
            int attachmentIndex = sketchMode && sketchKey == null && SelectedAct != null
                ? new List<SketchModel>(SelectedAct.Sketches.Where(x => x.Key.Length == 0)).IndexOf(EditingSketch)
                : -1;

            _pendingSelectionId = null;

            // With _isSyncing set, the SelectedItem assignment below neither leaves sketch mode
            // nor raises OnActChanged, so the sketch state captured above can still be restored.
            _isSyncing = true;
            _acts.Clear();
            foreach (ActModel act in Document.Acts)
                _acts.Add(new ActListItem(act));

            // Falls back to the first act when the old id is gone, and to null when the document
            // has no acts.
            SelectedItem = _acts.FirstOrDefault(x => x.Act.Id == selectedId) ?? _acts.FirstOrDefault();
            _isSyncing = false;

            // същата скица от същия акт, ако я има - иначе режимът скица се изключва
            SketchModel resolved = null;
            // A sketch is reopened only when the very act that was selected came back. If the list
            // fell back to another act, sketch mode ends.
            if (sketchMode && SelectedAct != null && SelectedAct.Id == selectedId)
            {
                if (sketchKey != null)
                    resolved = SelectedAct.GetSketch(sketchKey);
                else
                {
                    List<SketchModel> attachments = new List<SketchModel>(SelectedAct.Sketches.Where(x => x.Key.Length == 0));
                    if (attachmentIndex >= 0 && attachmentIndex < attachments.Count)
                        resolved = attachments[attachmentIndex];
                }
            }

            if (sketchMode && resolved != null)
            {
                // Swaps the edited sketch while keeping _editingSketchKey. SketchModeChanged is
                // not raised and the ribbon tab stays as it is.
                ReplaceEditingSketch(resolved);
            }
            else
                LeaveSketchMode();

            OnActChanged();
            UpdateStatus();
        }

        /// <summary>
        /// Refreshes everything that depends on which act is selected: sketch choices, command
        /// availability and the table, and then tells the view through ActChanged to reload the
        /// act's fields.
        /// </summary>
        private void OnActChanged()
        {
            RefreshSketchChoices();
            RaiseActCommands();
            RaiseTableInvalidated();

            EventHandler handler = ActChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used after a change to the current act's content. It marks the document, refreshes the
        /// list item's text and redraws the preview. It does not raise ActChanged, so callers that
        /// also change what is shown, such as SetSectionShown, call OnActChanged as well.
        /// </summary>
        private void OnActEdited()
        {
            _host.MarkEdited();

            if (_selectedItem != null)
                _selectedItem.Refresh();

            EventHandler handler = PagesInvalidated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// In sketch mode a non-empty editor status wins. Otherwise the line shows the act count: 0
        /// gives the starting hint, 1 gives "1 акт", 5 gives "5 акта".
        /// </summary>
        private void UpdateStatus()
        {
            if (IsSketchMode && Editor != null && !string.IsNullOrEmpty(Editor.StatusText))
            {
                StatusText = Editor.StatusText;
                return;
            }

            int count = Document.Acts.Count;
            StatusText = count == 0 ? "Няма актове - „Нов акт“ започва акт по образец на Наредба № 3"
                : count == 1 ? "1 акт" : count + " акта";
        }

        #endregion

        #region Промени по текущия акт

        /// <summary>Записва стойност на поле, писано от текстов блок или текстово поле.</summary>
        public void SetField(string key, string value)
        {
            // Without a selected act the value is dropped.
            if (SelectedAct == null)
                return;

            // CRLF line ends are stored as plain LF. When the act's SetField returns false,
            // nothing is marked as edited.
            if (!SelectedAct.SetField(key, (value ?? string.Empty).Replace("\r\n", "\n")))
                return;

            // общото поле Дата е дублирано в модела
            if (key == "Дата")
                SelectedAct.Date = (value ?? string.Empty).Trim();

            OnActEdited();
        }

        /// <summary>
        /// Numbers below 1 and unchanged numbers are ignored without a message.
        /// </summary>
        public void SetNumber(int number)
        {
            if (SelectedAct == null || number < 1 || SelectedAct.Number == number)
                return;
            SelectedAct.Number = number;
            OnActEdited();
        }

        public void SetTitle(string title)
        {
            if (SelectedAct == null || SelectedAct.Title == (title ?? string.Empty))
                return;
            SelectedAct.Title = title ?? string.Empty;
            OnActEdited();
        }

        /// <summary>
        /// The reverse of the Дата case in SetField. The trimmed date goes to Date and, when the
        /// form has a Дата field, into that field too.
        /// </summary>
        public void SetDate(string date)
        {
            date = (date ?? string.Empty).Trim();

            if (SelectedAct == null || SelectedAct.Date == date)
                return;
            SelectedAct.Date = date;

            if (SelectedForm != null && SelectedForm.Field("Дата") != null)
                SelectedAct.SetField("Дата", date);

            OnActEdited();
        }

        /// <summary>Показва или скрива раздел на акта.</summary>
        public void SetSectionShown(string sectionId, bool isShown)
        {
            // An empty section list on the act means every section of the form is shown, so the
            // full id list is the starting point. The result is kept in form order and stored as
            // an empty string when all sections are shown. Example: sections A, B and C with all
            // shown; hiding B stores "A;C", and showing B again stores "" because 3 equals 3.
            // Hiding the only shown section is refused. An id that is not in the form is dropped
            // by the filter. OnActChanged follows because the sketch choices depend on which
            // sections are shown.
            ActForm form = SelectedForm;
            if (SelectedAct == null || form == null)
                return;

            List<string> shown = SelectedAct.GetOnlySections();
            if (shown.Count == 0)
                shown = new List<string>(form.Sections.Select(x => x.Id));

            if (isShown && !shown.Contains(sectionId))
                shown.Add(sectionId);
            else if (!isShown)
                shown.Remove(sectionId);

            List<string> ordered = new List<string>(form.Sections.Select(x => x.Id).Where(shown.Contains));
            string value = ordered.Count == form.Sections.Count ? string.Empty : string.Join(";", ordered);

            // поне един раздел трябва да остане - иначе записът остава като беше
            if (ordered.Count == 0 || SelectedAct.OnlySections == value)
                return;
            SelectedAct.OnlySections = value;

            OnActEdited();
            OnActChanged();
        }

        /// <summary>Заменя редовете на една таблица на акта.</summary>
        public void SetTableRows(string key, IList<string[]> rows)
        {
            if (SelectedAct == null)
                return;

            // The table is fetched or created and its rows are replaced as a whole, with null
            // cells stored as empty text.
            ActTableModel table = SelectedAct.EnsureTable(key);
            table.Rows.Clear();

            foreach (string[] row in rows)
                table.Rows.Add(new ActTableRowModel
                {
                    Cells = new List<string>(row.Select(x => (x ?? string.Empty).Replace("\r\n", "\n")))
                });

            // празна таблица се маха от акта
            if (table.Rows.Count == 0)
                SelectedAct.Tables.Remove(table);

            OnActEdited();
        }

        /// <summary>Приложенията от текстово поле - по един ред за приложение.</summary>
        public void SetAttachments(string text)
        {
            if (SelectedAct == null)
                return;

            // One caption per line, trimmed, with blank lines dropped. Example: "a\n\n b " gives
            // ["a", "b"]. If the list matches the current captions in order, nothing changes.
            // Otherwise all attachments are replaced by new ones that carry only the caption.
            List<string> captions = new List<string>((text ?? string.Empty).Replace("\r\n", "\n").Split('\n')
                .Select(x => x.Trim()).Where(x => x.Length > 0));

            // без промяна не се вписва нищо
            if (captions.SequenceEqual(SelectedAct.Attachments.Select(x => x.Caption)))
                return;

            SelectedAct.Attachments.Clear();
            foreach (string caption in captions)
                SelectedAct.Attachments.Add(new ActAttachmentModel { Caption = caption });

            OnActEdited();
        }

        #endregion

        #region Команди - актове

        public HomeCommand<FormChoice> NewActCommand { get; private set; }
        public HomeCommand DuplicateActCommand { get; private set; }
        public HomeCommand DeleteActCommand { get; private set; }
        public HomeCommand MoveUpCommand { get; private set; }
        public HomeCommand MoveDownCommand { get; private set; }
        public HomeCommand SiteDataCommand { get; private set; }
        public HomeCommand FillFromSiteCommand { get; private set; }
        public HomeCommand CheckCommand { get; private set; }
        public HomeCommand ExportPdfCommand { get; private set; }
        public HomeCommand ExportAllPdfCommand { get; private set; }

        public HomeCommand ZoomInCommand { get; private set; }
        public HomeCommand ZoomOutCommand { get; private set; }

        private void CreateActCommands()
        {
            // A shared predicate for every act command that needs a selection. NewAct, SiteData,
            // Check and the zoom commands are always enabled.
            Func<bool> actSelected = () => SelectedAct != null;

            NewActCommand = new HomeCommand<FormChoice>(NewAct);
            DuplicateActCommand = new HomeCommand(DuplicateAct, actSelected);
            DeleteActCommand = new HomeCommand(DeleteAct, actSelected);
            // Up is enabled only below the first position and Down only above the last; both rely
            // on _acts matching Document.Acts.
            MoveUpCommand = new HomeCommand(() => MoveAct(-1), () => SelectedAct != null && _acts.IndexOf(_selectedItem) > 0);
            MoveDownCommand = new HomeCommand(() => MoveAct(1), () => SelectedAct != null && _acts.IndexOf(_selectedItem) < _acts.Count - 1);

            SiteDataCommand = new HomeCommand(EditSiteData);
            FillFromSiteCommand = new HomeCommand(FillFromSite, actSelected);
            CheckCommand = new HomeCommand(Check);

            ExportPdfCommand = new HomeCommand(() => ExportPdf(false), actSelected);
            ExportAllPdfCommand = new HomeCommand(() => ExportPdf(true), () => Document.Acts.Count > 0);

            // 1.15 and its reciprocal undo each other, so one zoom in followed by one zoom out
            // returns to the same scale.
            ZoomInCommand = new HomeCommand(() => RequestZoom(1.15));
            ZoomOutCommand = new HomeCommand(() => RequestZoom(1 / 1.15));
        }

        /// <summary>
        /// Called after selection, order or count changes. It also refreshes the sketch commands,
        /// because they depend on sketch mode, which a change of act can end.
        /// </summary>
        private void RaiseActCommands()
        {
            DuplicateActCommand.RaiseCanExecuteChanged();
            DeleteActCommand.RaiseCanExecuteChanged();
            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
            FillFromSiteCommand.RaiseCanExecuteChanged();
            ExportPdfCommand.RaiseCanExecuteChanged();
            ExportAllPdfCommand.RaiseCanExecuteChanged();
            RaiseSketchCommands();
        }

        /// <summary>
        /// In sketch mode the canvas zooms itself. Otherwise the factor goes to the preview through
        /// PagesZoomRequested.
        /// </summary>
        private void RequestZoom(double factor)
        {
            if (IsSketchMode && Editor != null)
            {
                Editor.ZoomBy(factor);
                return;
            }

            Action<double> handler = PagesZoomRequested;
            if (handler != null)
                handler(factor);
        }

        #endregion

        #region Операции с актове

        /// <summary>
        /// The new act is dated today as dd.MM.yyyy, is added at the end of the document, and is
        /// selected.
        /// </summary>
        private void NewAct(FormChoice choice)
        {
            if (choice == null)
                return;
            ActModel act = ActsRules.CreateAct(Document, choice.Form, DateTime.Today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            Document.Acts.Add(act);
            AddAndSelect(act);
        }

        private void DuplicateAct()
        {
            if (SelectedAct == null)
                return;
            // The copy is placed directly after the original in the document.
            ActModel copy = ActsRules.Duplicate(Document, SelectedAct);
            Document.Acts.Insert(Document.Acts.IndexOf(SelectedAct) + 1, copy);
            AddAndSelect(copy);
        }

        /// <summary>
        /// Rebuilds the list while _isSyncing is set, so selection changes raised during the
        /// rebuild skip leaving sketch mode and the refresh. The flag is cleared before the final
        /// selection, so that selection goes through the normal path, which leaves sketch mode and
        /// runs OnActChanged. First cannot fail because the act was just added to Document.Acts.
        /// </summary>
        private void AddAndSelect(ActModel act)
        {
            _host.MarkEdited();
            _isSyncing = true;
            _acts.Clear();
            foreach (ActModel item in Document.Acts)
                _acts.Add(new ActListItem(item));
            _isSyncing = false;

            SelectedItem = _acts.First(x => x.Act == act);
            UpdateStatus();
        }

        /// <summary>
        /// Without Dialogs the act is deleted without asking. The next selection keeps the same
        /// position, clamped to the end. Example: deleting the last of four acts (index 3) selects
        /// index 2.
        /// </summary>
        private void DeleteAct()
        {
            ActModel act = SelectedAct;
            if (act == null)
                return;
            if (Dialogs != null && !Dialogs.Confirm(string.Format("Да изтрия ли „{0}“?", _selectedItem.Title), "Изтриване на акт"))
                return;
            int index = _acts.IndexOf(_selectedItem);
            Document.Acts.Remove(act);
            _host.MarkEdited();
            _acts.RemoveAt(index);
            SelectedItem = _acts.Count == 0 ? null : _acts[Math.Min(index, _acts.Count - 1)];
            UpdateStatus();
        }

        /// <summary>
        /// Moves the act in the document and in the list. The index found in _acts is used directly
        /// on Document.Acts. Example: up from index 2 removes the act there and inserts it at 1.
        /// _acts.Move keeps the same item objects, so the selection stays on the moved act, and
        /// _isSyncing keeps that from counting as a change of act.
        /// </summary>
        private void MoveAct(int direction)
        {
            int index = _acts.IndexOf(_selectedItem);
            int target = index + direction;
            if (index < 0 || target < 0 || target >= _acts.Count)
                return;

            ActModel act = Document.Acts[index];
            Document.Acts.RemoveAt(index);
            Document.Acts.Insert(target, act);
            _host.MarkEdited();

            _isSyncing = true;
            _acts.Move(index, target);
            _isSyncing = false;
            // The Up and Down enablement depends on the new position.
            RaiseActCommands();
        }

        /// <summary>
        /// EditSiteData returns false when the dialog was dismissed without changes. Filling with
        /// false keeps values already entered in the act, and the count it returns decides whether
        /// the act's fields need reloading.
        /// </summary>
        private void EditSiteData()
        {
            if (Dialogs == null || !Dialogs.EditSiteData(Document))
                return;

            _host.MarkEdited();

            // общите полета на текущия акт се попълват, без да се презаписват попълнените
            if (SelectedAct != null && SelectedForm != null && ActsRules.FillFromSite(Document, SelectedForm, SelectedAct, false) > 0)
                OnActChanged();
        }

        private void FillFromSite()
        {
            if (SelectedAct == null || SelectedForm == null)
                return;

            // Passing true lets site data overwrite the act's fields. A count of zero means
            // nothing was filled, which is reported without marking the document.
            if (ActsRules.FillFromSite(Document, SelectedForm, SelectedAct, true) == 0)
            {
                if (Dialogs != null)
                    Dialogs.Alert("Няма какво да се попълни - полетата вече са като в „Строеж и участници“ или там няма данни за тях.", "Попълване от строежа");
                return;
            }

            _host.MarkEdited();
            OnActChanged();
        }

        private void Check()
        {
            // чакащата моментна снимка се записва преди проверката
            _host.FlushPendingSnapshot();

            // The issues are gathered even when there is no UI, but they are shown only through
            // Dialogs.
            List<ActIssue> issues = ActsRules.Check(Document);
            if (Dialogs == null)
                return;
            // Returns the id of the act the user chose to jump to, or null.
            string actId = Dialogs.ShowIssues(Document, issues);

            // от „Провери“ към грешния акт се отива с един клик
            ActListItem item = actId == null ? null : _acts.FirstOrDefault(x => x.Act.Id == actId);
            if (item != null)
                SelectedItem = item;
        }

        #endregion

        #region Експорт

        /// <summary>
        /// Exports either all acts or only the selected one. The default file name is the document
        /// file name, or "Актове" for a document never saved, and for a single act it is the act's
        /// title.
        /// </summary>
        private void ExportPdf(bool all)
        {
            if (Dialogs == null)
                return;

            List<ActModel> chosen = all ? new List<ActModel>(Document.Acts) : new List<ActModel> { SelectedAct };

            // Covers an empty document for "all" and no selection for a single act.
            if (chosen.Count == 0 || chosen[0] == null)
                return;

            string name = all
                ? (string.IsNullOrEmpty(_host.FilePath) ? "Актове" : Path.GetFileNameWithoutExtension(_host.FilePath))
                : _selectedItem.Title;

            string path = Dialogs.AskExportPath("Експорт в PDF", "PDF документ (*.pdf)|*.pdf", ".pdf", name);
            if (path == null)
                return;

            // Only IOException and UnauthorizedAccessException become a message and end the
            // export; other exceptions are passed to the caller. The file is opened only after a
            // successful save.
            try
            {
                ActsPdfExport.Save(path, Document, chosen, PdfFonts.Regular, PdfFonts.Bold, name);
            }
            catch (IOException ex)
            {
                Dialogs.Alert("Файлът не може да бъде записан:\n" + path + "\n\n" + ex.Message, "Експорт в PDF");
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                Dialogs.Alert("Файлът не може да бъде записан:\n" + path + "\n\n" + ex.Message, "Експорт в PDF");
                return;
            }

            Dialogs.OpenExportedFile(path);
        }

        #endregion

        #region Режимите на изгледа - документ, таблица и платното със скиците

        /// <summary>Платното със скиците - получава общия стил и настройките от лентата.</summary>
        public SketchEditor Editor
        {
            get { return _editor; }
            // Pushes the shared style and the ribbon settings into the new editor and subscribes
            // to its events. Assigning null only clears the field.
            set
            {
                _editor = value;
                if (_editor == null)
                    return;

                _editor.DrawStyle = _style;
                _editor.IsSnapEnabled = _isSnapEnabled;
                _editor.IsGridVisible = _isGridVisible;
                _editor.IsOrthoEnabled = _isOrthoEnabled;
                // Without Dialogs the current text comes back unchanged, and a null current text
                // is offered as empty.
                _editor.AskText = (caption, current) => Dialogs == null ? current : Dialogs.Prompt(caption, "Скица", current ?? string.Empty);
                _editor.Edited += (s, e) => OnSketchEdited();
                _editor.SelectionChanged += (s, e) => OnSketchSelectionChanged();
                _editor.StatusChanged += (s, e) => UpdateStatus();

                // Updates only _activeTool and the binding. Writing back to _editor.Tool, as the
                // ActiveTool setter does, is not needed here because the editor is already the
                // source.
                _editor.ToolChanged += (s, e) =>
                {
                    if (_activeTool == _editor.Tool)
                        return;
                    _activeTool = _editor.Tool;
                    Raise("ActiveTool");
                };
            }
        }

        /// <summary>Редактира ли се скица.</summary>
        public bool IsSketchMode
        {
            get { return _editingSketch != null; }
        }

        /// <summary>Скицата, която се редактира в този момент.</summary>
        public SketchModel EditingSketch
        {
            get { return _editingSketch; }
        }

        /// <summary>Заложена по образеца - ключ; иначе null.</summary>
        public string EditingSketchKey
        {
            get { return _editingSketchKey; }
        }

        /// <summary>Заглавието над платното: заложената или приложението.</summary>
        public string EditingSketchTitle
        {
            // For an attachment this is its caption or a default. For a template sketch it is the
            // name in the form, or the bare key when the form or the sketch is unknown.
            get
            {
                if (_editingSketch == null)
                    return string.Empty;

                if (_editingSketchKey == null)
                    return string.IsNullOrWhiteSpace(_editingSketch.Caption) ? "Скица - приложение" : _editingSketch.Caption;

                ActFormSketch sketch = SelectedForm == null ? null : SelectedForm.Sketch(_editingSketchKey);
                return sketch == null ? _editingSketchKey : sketch.Name;
            }
        }

        /// <summary>Активният инструмент на платното.</summary>
        public SketchTool ActiveTool
        {
            get { return _activeTool; }
            // Unlike ToolChanged, this path starts at the ribbon, so the value is passed on to the
            // editor.
            set
            {
                if (_activeTool == value)
                    return;
                _activeTool = value;
                if (_editor != null)
                    _editor.Tool = value;
                Raise("ActiveTool");
            }
        }

        /// <summary>Залепване към точките - при чертане.</summary>
        public bool IsSnapEnabled
        {
            get { return _isSnapEnabled; }
            set
            {
                _isSnapEnabled = value;
                if (_editor != null)
                    _editor.IsSnapEnabled = value;
                Raise("IsSnapEnabled");
            }
        }

        /// <summary>Мрежата на платното.</summary>
        public bool IsGridVisible
        {
            get { return _isGridVisible; }
            set
            {
                // Refresh is called because the grid is drawn by the canvas and would otherwise
                // stay as it was.
                _isGridVisible = value;
                if (_editor != null)
                {
                    _editor.IsGridVisible = value;
                    _editor.Refresh();
                }
                Raise("IsGridVisible");
            }
        }

        /// <summary>Ортогонално чертане.</summary>
        public bool IsOrthoEnabled
        {
            get { return _isOrthoEnabled; }
            set
            {
                _isOrthoEnabled = value;
                if (_editor != null)
                    _editor.IsOrthoEnabled = value;
                Raise("IsOrthoEnabled");
            }
        }

        /// <summary>Стрелка в началото - за стила и за избраните фигури.</summary>
        public bool StartArrow
        {
            get { return _style.StartArrow; }
            set
            {
                // Goes into the shared style for new shapes and to every selected shape whatever
                // its kind. Unlike the style commands, there is no filter on the kind of shape.
                _style.StartArrow = value;
                ApplyStyle(shape => shape.StartArrow = value);
                Raise("StartArrow");
            }
        }

        /// <summary>Стрелка в края - вж. StartArrow.</summary>
        public bool EndArrow
        {
            get { return _style.EndArrow; }
            set
            {
                _style.EndArrow = value;
                ApplyStyle(shape => shape.EndArrow = value);
                Raise("EndArrow");
            }
        }

        /// <summary>Получер текст.</summary>
        public bool IsBold
        {
            get { return _style.Bold; }
            set
            {
                _style.Bold = value;
                ApplyStyle(shape => shape.Bold = value);
                Raise("IsBold");
            }
        }

        /// <summary>Дебелината на линията и размерът на текста.</summary>
        public string StyleSummary
        {
            // Formatted with bg-BG, so weight 0.35 and size 2.5 read "0,35 mm · текст 2,5 mm".
            get { return string.Format(CultureInfo.GetCultureInfo("bg-BG"), "{0:0.##} mm · текст {1:0.#} mm", _style.Weight, _style.Size); }
        }

        public string StrokeColor
        {
            get { return _style.Stroke; }
        }

        public string FillColor
        {
            // An empty fill means none and is shown as white.
            get { return string.IsNullOrEmpty(_style.Fill) ? "#FFFFFF" : _style.Fill; }
        }

        #endregion

        #region Скиците на текущия акт - избор, преглед, режимът

        /// <summary>
        /// Lists the template sketches of the shown sections in form order, then the attachments in
        /// document order, then a final entry with neither Key nor Attachment that EditSketch
        /// treats as "add a new attachment". A template without shapes gets " (празна)". Example:
        /// section "2", name "P", not drawn gives "Раздел 2: P (празна)". A template with an empty
        /// section has no prefix.
        /// </summary>
        private void RefreshSketchChoices()
        {
            _sketchChoices.Clear();

            ActModel act = SelectedAct;
            ActForm form = SelectedForm;
            if (act == null || form == null)
                return;

            foreach (ActFormSketch sketch in form.Sketches)
            {
                if (!ActsRules.IsSectionShown(act, sketch.Section))
                    continue;
                SketchModel drawn = act.GetSketch(sketch.Key);
                _sketchChoices.Add(new SketchChoice
                {
                    Key = sketch.Key,
                    MenuHeader = (sketch.Section.Length > 0 ? "Раздел " + sketch.Section + ": " : string.Empty)
                        + sketch.Name + (drawn != null && drawn.Shapes.Count > 0 ? string.Empty : " (празна)")
                });
            }

            // приложенията се броят по реда на появата им - „скица 1“, „скица 2“
            int attachmentNumber = 0;
            foreach (SketchModel attachment in act.Sketches.Where(x => x.Key.Length == 0))
            {
                attachmentNumber++;
                _sketchChoices.Add(new SketchChoice
                {
                    Attachment = attachment,
                    MenuHeader = "Приложение: " + (string.IsNullOrWhiteSpace(attachment.Caption)
                        ? "скица " + attachmentNumber : attachment.Caption)
                });
            }

            _sketchChoices.Add(new SketchChoice { MenuHeader = "Нова скица като приложение…" });
        }

        /// <summary>Отваря заложената скица с дадения ключ за редакция.</summary>
        public void EditSketch(string key)
        {
            SketchChoice choice = _sketchChoices.FirstOrDefault(x => x.Key == key);
            if (choice != null)
                EditSketch(choice);
        }

        /// <summary>Отваря избраната скица за редакция - заложена или приложение; нова приложена се прибавя тук.</summary>
        private void EditSketch(SketchChoice choice)
        {
            ActModel act = SelectedAct;
            if (act == null || choice == null)
                return;

            SketchModel sketch;
            if (choice.Key != null)
            {
                sketch = act.GetSketch(choice.Key);
                if (sketch == null)
                {
                    sketch = new SketchModel { Key = choice.Key };
                    act.Sketches.Add(sketch);
                }
            }
            else if (choice.Attachment != null)
                sketch = choice.Attachment;
            else
            {
                sketch = new SketchModel { Caption = "Скица" };
                act.Sketches.Add(sketch);
                OnActEdited();
                RefreshSketchChoices();
            }

            _editingSketch = sketch;
            // Null for attachments. Reload and LeaveSketchMode use this to tell the two kinds
            // apart.
            _editingSketchKey = choice.Key;

            if (_editor != null)
            {
                _editor.Sketch = sketch;
                _editor.Tool = SketchTool.Select;
            }
            _activeTool = SketchTool.Select;
            Raise("ActiveTool");

            OnSketchModeChanged();
        }

        /// <summary>Заменя редактираната скица, без да напуска режима скица.</summary>
        private void ReplaceEditingSketch(SketchModel sketch)
        {
            _editingSketch = sketch;
            if (_editor != null)
                _editor.Sketch = sketch;

            Raise("EditingSketchTitle");
            RaiseSketchCommands();
        }

        /// <summary>Излиза от режима скица.</summary>
        private void LeaveSketchMode()
        {
            if (_editingSketch == null)
                return;

            // празна заложена скица не остава в акта
            ActModel act = SelectedAct;
            if (act != null && _editingSketchKey != null && _editingSketch.Shapes.Count == 0 && act.Sketches.Remove(_editingSketch))
                _host.FlushPendingSnapshot();

            _editingSketch = null;
            _editingSketchKey = null;

            if (_editor != null)
                _editor.Sketch = null;

            OnSketchModeChanged();
        }

        /// <summary>
        /// Also runs UpdateStatus, because the status line switches between the editor's text and
        /// the act count.
        /// </summary>
        private void OnSketchModeChanged()
        {
            Raise("IsSketchMode");
            Raise("EditingSketchTitle");
            RaiseSketchCommands();
            UpdateStatus();

            EventHandler handler = SketchModeChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);

            // прозорецът показва раздела „Скица“ в режима скица, иначе „Начало“
            if (SelectSketchTab != null)
                SelectSketchTab(IsSketchMode);
        }

        /// <summary>Промяна по скицата - документът се маркира като променен.</summary>
        private void OnSketchEdited()
        {
            _host.MarkEdited();
            RaiseSketchCommands();
        }

        /// <summary>Стилът и бутоните следват първата избрана фигура.</summary>
        private void OnSketchSelectionChanged()
        {
            RaiseSketchCommands();
            UpdateStatus();

            SketchShape shape = _editor == null ? null : _editor.Selection.FirstOrDefault();
            if (shape == null)
                return;

            _style.Stroke = shape.Stroke;
            _style.Weight = shape.Weight;
            _style.Dash = shape.Dash;

            if (shape.IsClosedContour)
            {
                _style.Fill = shape.Fill;
                _style.Hatch = shape.Hatch;
            }

            if (shape.HasText)
            {
                _style.Size = shape.Size;
                _style.Bold = shape.Bold;
            }

            if (shape.Kind == SketchShapeKind.Line || shape.Kind == SketchShapeKind.Polyline)
            {
                _style.StartArrow = shape.StartArrow;
                _style.EndArrow = shape.EndArrow;
            }

            RaiseStyle();
        }

        private void RaiseStyle()
        {
            Raise("StyleSummary");
            Raise("StrokeColor");
            Raise("FillColor");
            Raise("StartArrow");
            Raise("EndArrow");
            Raise("IsBold");
        }

        /// <summary>Прилага промяната на стила и към избраните фигури.</summary>
        private void ApplyStyle(Action<SketchShape> change)
        {
            if (_editor != null && _editor.HasSelection)
                _editor.ApplyToSelection(change);

            // резюмето на стила се опреснява и без избор
            Raise("StyleSummary");
        }

        #endregion

        #region Команди - скица

        public HomeCommand<SketchChoice> EditSketchCommand { get; private set; }
        public HomeCommand CloseSketchCommand { get; private set; }
        public HomeCommand RemoveSketchCommand { get; private set; }
        public HomeCommand SheetCommand { get; private set; }

        public HomeCommand<string> SetStrokeCommand { get; private set; }
        public HomeCommand<string> SetWeightCommand { get; private set; }
        public HomeCommand<string> SetDashCommand { get; private set; }
        public HomeCommand<string> SetFillCommand { get; private set; }
        public HomeCommand<string> SetHatchCommand { get; private set; }
        public HomeCommand<string> SetTextSizeCommand { get; private set; }
        public HomeCommand<string> SetGridStepCommand { get; private set; }

        public HomeCommand SketchCopyCommand { get; private set; }
        public HomeCommand SketchCutCommand { get; private set; }
        public HomeCommand SketchPasteCommand { get; private set; }
        public HomeCommand SketchDuplicateCommand { get; private set; }
        public HomeCommand SketchDeleteCommand { get; private set; }
        public HomeCommand SketchFrontCommand { get; private set; }
        public HomeCommand SketchBackCommand { get; private set; }
        public HomeCommand SketchRotateCommand { get; private set; }
        public HomeCommand SketchMirrorHorizontalCommand { get; private set; }
        public HomeCommand SketchMirrorVerticalCommand { get; private set; }
        public HomeCommand SketchEditTextCommand { get; private set; }
        public HomeCommand SketchSelectAllCommand { get; private set; }
        public HomeCommand SketchFitCommand { get; private set; }

        private void CreateSketchCommands()
        {
            Func<bool> inSketchMode = () => IsSketchMode;
            // Editor commands whose predicate is hasPick or CanPaste also require an editor.
            // SelectAll and Fit check only sketch mode.
            Func<bool> hasPick = () => IsSketchMode && _editor != null && _editor.HasSelection;

            EditSketchCommand = new HomeCommand<SketchChoice>(EditSketch);
            CloseSketchCommand = new HomeCommand(LeaveSketchMode, inSketchMode);
            RemoveSketchCommand = new HomeCommand(RemoveSketch, inSketchMode);
            SheetCommand = new HomeCommand(EditSheet, inSketchMode);

            SetStrokeCommand = new HomeCommand<string>(color =>
            {
                // An unreadable colour falls back to black.
                _style.Stroke = SketchColors.Normalize(color, "#000000");
                ApplyStyle(shape => shape.Stroke = _style.Stroke);
                Raise("StrokeColor");
            });

            SetWeightCommand = new HomeCommand<string>(weight =>
            {
                // Example: "0,5" gives 0.5, while "abc" or "-1" gives 0.35.
                _style.Weight = Number(weight, 0.35);
                ApplyStyle(shape => shape.Weight = _style.Weight);
            });

            SetDashCommand = new HomeCommand<string>(dash =>
            {
                // The parameter must be a SketchDash member name as written, since Enum.Parse here
                // is case-sensitive. Any other text throws.
                _style.Dash = (SketchDash)Enum.Parse(typeof(SketchDash), dash);
                ApplyStyle(shape => shape.Dash = _style.Dash);
            });

            SetFillCommand = new HomeCommand<string>(color =>
            {
                // An empty parameter means no fill. Only closed contours, text and callouts take
                // it.
                _style.Fill = string.IsNullOrEmpty(color) ? string.Empty : SketchColors.Normalize(color, string.Empty);
                ApplyStyle(shape =>
                {
                    if (shape.IsClosedContour || shape.Kind == SketchShapeKind.Text || shape.Kind == SketchShapeKind.Leader)
                        shape.Fill = _style.Fill;
                });
                Raise("FillColor");
            });

            SetHatchCommand = new HomeCommand<string>(hatch =>
            {
                // Parsed like the dash. Only closed contours take the hatch.
                _style.Hatch = (SketchHatch)Enum.Parse(typeof(SketchHatch), hatch);
                ApplyStyle(shape =>
                {
                    if (shape.IsClosedContour)
                        shape.Hatch = _style.Hatch;
                });
            });

            SetTextSizeCommand = new HomeCommand<string>(size =>
            {
                // Falls back to 2.5 and is applied only to shapes that have text.
                _style.Size = Number(size, 2.5);
                ApplyStyle(shape =>
                {
                    if (shape.HasText)
                        shape.Size = _style.Size;
                });
            });

            // стъпката на мрежата не е част от документа, затова нищо не се маркира като променено
            SetGridStepCommand = new HomeCommand<string>(step =>
            {
                if (_editor == null)
                    return;
                // A missing or non-positive step falls back to 5.
                _editor.GridStep = Number(step, 5);
                _editor.Refresh();
            });

            // Copy and cut refresh the commands because the paste command depends on what the
            // editor holds.
            SketchCopyCommand = new HomeCommand(() => { _editor.Copy(); RaiseSketchCommands(); }, hasPick);
            SketchCutCommand = new HomeCommand(() => { _editor.Cut(); RaiseSketchCommands(); }, hasPick);
            SketchPasteCommand = new HomeCommand(() => _editor.Paste(), () => IsSketchMode && _editor != null && _editor.CanPaste);
            SketchDuplicateCommand = new HomeCommand(() => _editor.Duplicate(), hasPick);
            SketchDeleteCommand = new HomeCommand(() => _editor.DeleteSelection(), hasPick);
            SketchFrontCommand = new HomeCommand(() => _editor.BringToFront(), hasPick);
            SketchBackCommand = new HomeCommand(() => _editor.SendToBack(), hasPick);
            SketchRotateCommand = new HomeCommand(() => _editor.RotateSelection(), hasPick);
            SketchMirrorHorizontalCommand = new HomeCommand(() => _editor.MirrorSelection(true), hasPick);
            SketchMirrorVerticalCommand = new HomeCommand(() => _editor.MirrorSelection(false), hasPick);
            // Enabled when at least one selected shape has text.
            SketchEditTextCommand = new HomeCommand(() => _editor.EditSelectedText(), () => IsSketchMode && _editor != null && _editor.Selection.Any(s => s.HasText));
            SketchSelectAllCommand = new HomeCommand(() => _editor.SelectAll(), inSketchMode);
            SketchFitCommand = new HomeCommand(() => _editor.ZoomToFit(), inSketchMode);
        }

        /// <summary>Опреснява достъпността на командите за скица.</summary>
        private void RaiseSketchCommands()
        {
            // Returns early until the sketch commands exist. They are all created together in
            // CreateSketchCommands, so checking one is enough.
            if (CloseSketchCommand == null)
                return;

            CloseSketchCommand.RaiseCanExecuteChanged();
            RemoveSketchCommand.RaiseCanExecuteChanged();
            SheetCommand.RaiseCanExecuteChanged();
            SketchCopyCommand.RaiseCanExecuteChanged();
            SketchCutCommand.RaiseCanExecuteChanged();
            SketchPasteCommand.RaiseCanExecuteChanged();
            SketchDuplicateCommand.RaiseCanExecuteChanged();
            SketchDeleteCommand.RaiseCanExecuteChanged();
            SketchFrontCommand.RaiseCanExecuteChanged();
            SketchBackCommand.RaiseCanExecuteChanged();
            SketchRotateCommand.RaiseCanExecuteChanged();
            SketchMirrorHorizontalCommand.RaiseCanExecuteChanged();
            SketchMirrorVerticalCommand.RaiseCanExecuteChanged();
            SketchEditTextCommand.RaiseCanExecuteChanged();
            SketchSelectAllCommand.RaiseCanExecuteChanged();
            SketchFitCommand.RaiseCanExecuteChanged();
        }

        /// <summary>Изтрива редактираната скица от акта - начертаната след потвърждение.</summary>
        private void RemoveSketch()
        {
            ActModel act = SelectedAct;
            SketchModel sketch = _editingSketch;
            if (act == null || sketch == null)
                return;

            if (sketch.Shapes.Count > 0 && Dialogs != null
                && !Dialogs.Confirm(string.Format("Да изтрия ли скицата „{0}“ с всичко начертано в нея?", EditingSketchTitle), "Изтриване на скица"))
                return;

            act.Sketches.Remove(sketch);
            _editingSketch = null;
            _editingSketchKey = null;

            if (_editor != null)
                _editor.Sketch = null;

            OnActEdited();
            RefreshSketchChoices();
            OnSketchModeChanged();
        }

        /// <summary>Листът на текущата скица.</summary>
        private void EditSheet()
        {
            if (_editingSketch == null || Dialogs == null)
                return;

            if (!Dialogs.EditSheet(_editingSketch, _editingSketchKey == null))
                return;

            _host.MarkEdited();

            if (_editor != null)
                _editor.ZoomToFit();

            Raise("EditingSketchTitle");
            RefreshSketchChoices();
        }

        /// <summary>Положително десетично число с точка или запетая; иначе резервната стойност.</summary>
        private static double Number(string text, double fallback)
        {
            double value;
            // A comma becomes a point before parsing with the invariant culture. Example: "1,5"
            // gives 1.5, while "0" or text gives the fallback.
            return double.TryParse((text ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0 ? value : fallback;
        }

        #endregion

        #region Таблицата

        /// <summary>Образците, чиито актове могат да се показват като таблица.</summary>
        public IList<FormChoice> TableForms
        {
            // Created once from ActsTable.TabularForms and then reused.
            get { return _tableForms ?? (_tableForms = new List<FormChoice>(ActsTable.TabularForms().Select(x => new FormChoice { Form = x })).ToList()); }
        }

        /// <summary>Показана е таблицата вместо документа.</summary>
        public bool IsTableMode
        {
            get { return _isTableMode; }
            // Entering table mode closes any open sketch. The form offered is the selected act's
            // form if it has a table, then the previous choice, then the form with id "12", then
            // the first one. TableFormChoice is set before the mode flag, so the table is bound to
            // a form when TableModeChanged fires.
            set
            {
                if (_isTableMode == value)
                    return;

                if (value)
                {
                    LeaveSketchMode();
                    FormChoice keep = SelectedForm == null ? null : TableForms.FirstOrDefault(x => x.Form.Id == SelectedForm.Id);
                    _tableFormChoice = keep ?? _tableFormChoice ?? TableForms.FirstOrDefault(x => x.Form.Id == "12") ?? TableForms.FirstOrDefault();
                    Raise("TableFormChoice");
                }

                _isTableMode = value;
                Raise("IsTableMode");
                Raise("IsDocumentMode");

                EventHandler handler = TableModeChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Показан е документът - обратното на IsTableMode.</summary>
        public bool IsDocumentMode
        {
            get { return !_isTableMode; }
            // Writing false here turns table mode on.
            set { IsTableMode = !value; }
        }

        /// <summary>Избраният образец за таблицата.</summary>
        public FormChoice TableFormChoice
        {
            get { return _tableFormChoice; }
            set
            {
                // Null is ignored, so a choice, once made, never goes back to null through this
                // setter.
                if (_tableFormChoice == value || value == null)
                    return;
                _tableFormChoice = value;
                Raise("TableFormChoice");
                RaiseTableInvalidated();
            }
        }

        /// <summary>Сменен е режимът документ/таблица.</summary>
        public event EventHandler TableModeChanged;

        /// <summary>Нещо се е променило - таблицата се опреснява.</summary>
        public event EventHandler TableInvalidated;

        /// <summary>Образецът на таблицата - или null.</summary>
        public ActForm TableForm
        {
            get { return _tableFormChoice == null ? null : _tableFormChoice.Form; }
        }

        private void RaiseTableInvalidated()
        {
            if (_isTableEditing)
                return;

            EventHandler handler = TableInvalidated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>Актовете по образеца на таблицата, в реда на документа.</summary>
        public List<ActModel> TableActs()
        {
            // Acts are matched by Form id. With no form chosen the list is empty.
            ActForm form = TableForm;
            return form == null ? new List<ActModel>() : Document.Acts.Where(x => x.Form == form.Id).ToList();
        }

        /// <summary>Нов акт по образеца на таблицата - след последния акт от същия образец.</summary>
        public ActModel AddTableAct()
        {
            ActForm form = TableForm;
            if (form == null)
                return null;

            ActModel act = ActsRules.CreateAct(Document, form, DateTime.Today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            int last = Document.Acts.FindLastIndex(x => x.Form == form.Id);
            Document.Acts.Insert(last < 0 ? Document.Acts.Count : last + 1, act);

            _host.MarkEdited();
            _isTableEditing = true;
            _isSyncing = true;

            try
            {
                ActModel selected = SelectedAct;
                _acts.Clear();
                foreach (ActModel item in Document.Acts)
                    _acts.Add(new ActListItem(item));
                SelectedItem = _acts.FirstOrDefault(x => x.Act == selected) ?? _acts.FirstOrDefault();
            }
            finally
            {
                _isSyncing = false;
                _isTableEditing = false;
            }

            RaiseActCommands();
            UpdateStatus();
            return act;
        }

        /// <summary>Нов ред в акт от таблицата.</summary>
        public int AddTableRow(ActModel act)
        {
            ActForm form = TableForm;
            if (act == null || form == null)
                return -1;

            // A negative result means no row was added, and the document is then left unmarked.
            int created = ActsTable.AddRow(act, form);
            if (created >= 0)
                _host.MarkEdited();
            return created;
        }

        /// <summary>Изтрива редове от таблицата.</summary>
        public void RemoveTableRows(IList<KeyValuePair<ActModel, int>> rows)
        {
            ActForm form = TableForm;
            if (form == null || rows == null || rows.Count == 0)
                return;

            bool removed = false;

            // по низходящ индекс - изтритото не мести местата на останалите
            foreach (KeyValuePair<ActModel, int> row in rows.OrderByDescending(x => x.Value))
                removed |= ActsTable.RemoveRow(row.Key, form, row.Value);

            if (removed)
                _host.MarkEdited();
        }

        /// <summary>Записва клетка, редактирана в таблицата.</summary>
        public void SetTableCell(ActModel act, ActTableColumn column, int rowIndex, string value)
        {
            ActForm form = TableForm;
            if (act == null || form == null || !ActsTable.SetCell(act, form, column, rowIndex, value))
                return;

            // The list item's text is refreshed, since an edited cell may be shown in the list on
            // the left.
            _host.MarkEdited();

            ActListItem item = _acts.FirstOrDefault(x => x.Act == act);
            if (item != null)
                item.Refresh();
        }

        /// <summary>Стойността на едно общо поле на актовете.</summary>
        public string GetCommon(ActFormField field)
        {
            return ActsTable.GetCommon(Document, field);
        }

        /// <summary>Записва едно общо поле на актовете от образеца на таблицата.</summary>
        public void SetCommon(ActFormField field, string value)
        {
            // Saved only when a table form is chosen and ActsTable.SetCommon reports a change.
            ActForm form = TableForm;
            if (form != null && ActsTable.SetCommon(Document, form, field, value))
                _host.MarkEdited();
        }

        /// <summary>Избор на акт от таблицата - без таблицата да се опреснява.</summary>
        public void SelectFromTable(ActModel act)
        {
            ActListItem item = _acts.FirstOrDefault(x => x.Act == act);
            if (item == null || item == _selectedItem)
                return;

            _isTableEditing = true;

            try
            {
                SelectedItem = item;
            }
            finally
            {
                _isTableEditing = false;
            }
        }

        /// <summary>Изтрива избраните в таблицата актове след потвърждение.</summary>
        public void DeleteTableActs(IList<ActModel> acts)
        {
            if (acts == null || acts.Count == 0)
                return;

            // Without Dialogs the acts are deleted without asking.
            string prompt = acts.Count == 1 ? "Да изтрия ли избрания акт?" : string.Format("Да изтрия ли избраните {0} акта?", acts.Count);
            if (Dialogs != null && !Dialogs.Confirm(prompt, "Изтриване на актове"))
                return;

            foreach (ActModel act in acts)
                Document.Acts.Remove(act);

            _host.MarkEdited();
            // Reload rebuilds the list and the table. If the selected act was deleted, the first
            // remaining act is selected.
            Reload();
        }

        /// <summary>Избира акта и показва документа.</summary>
        public void OpenInDocument(ActModel act)
        {
            ActListItem item = _acts.FirstOrDefault(x => x.Act == act);
            if (item != null)
                SelectedItem = item;

            IsTableMode = false;
        }

        #endregion
    }
}
