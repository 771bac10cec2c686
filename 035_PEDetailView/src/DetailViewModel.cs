/*
 * Sits between the editor control, the document host and the dialogs, and turns ribbon and
 * context-menu commands into document changes. The constructor wires the editor's callbacks and
 * events to this class and reloads whenever the host replaces its document. Most commands follow
 * the same order: check the input, ask through a dialog, change the document through DetailRules,
 * then call Edited. Edited refreshes the editor, marks the host edited and raises Changed for the
 * surrounding UI. The current material, block and layer are held as ids in the editor's settings
 * and are reset when they no longer point at an existing item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PEActs;
using PEDetail;

namespace PEDetailView
{
    // Всичко извън чертането: инструменти, команди от лентата, материали,
    // файл и статус.
    public sealed class DetailViewModel
    {
        /// <summary>
        /// Scale denominators offered in the view context menu, each shown as 1:n.
        /// </summary>
        public static readonly double[] Scales = { 1, 2, 5, 10, 20, 25, 50, 100 };

        private readonly DetailDocumentHost _host;
        private readonly DetailEditor _editor;

        public DetailViewModel(DetailDocumentHost host)
        {
            _host = host;
            _editor = new DetailEditor();
            _editor.AskText = DetailDialogs.AskText;
            _editor.FragmentRequested = CreateFragment;
            _editor.ItemActivated = OnItemActivated;
            _editor.ViewMenu = BuildViewMenu;
            _editor.ViewDeleteRequested = DeleteView;
            // Edits made inside the editor mark the host edited and notify listeners, but skip the
            // Refresh that Edited adds.
            _editor.Edited += delegate { _host.MarkEdited(); RaiseChanged(); };
            _editor.SelectionChanged += delegate { RaiseChanged(); };
            _editor.ToolChanged += delegate { RaiseChanged(); };
            _editor.ActiveViewChanged += delegate { RaiseChanged(); };
            _editor.StatusChanged += delegate { if (StatusChanged != null) StatusChanged(this, EventArgs.Empty); };
            // Subscribed before the first LoadDocument, so later replacements also reach the
            // editor.
            _host.DocumentReplaced += delegate { LoadDocument(); };
            LoadDocument();
        }

        public DetailEditor Editor { get { return _editor; } }
        public DetailDocumentHost Host { get { return _host; } }
        public DetailDocumentModel Document { get { return _host.Document; } }
        public DetailDrawSettings Settings { get { return _editor.Settings; } }
        public string StatusText { get { return _editor.StatusText ?? string.Empty; } }
        public event EventHandler Changed;
        public event EventHandler StatusChanged;
        public Action<bool> SelectDrawTab { get; set; }

        private void RaiseChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        private void LoadDocument()
        {
            _editor.SetDocument(_host.Document, _host.IsHistoryStep);
            // A material or block id from the previous document may not exist in this one, so it
            // falls back to the first entry, or to empty when the list is empty.
            if (_host.Document.FindMaterial(Settings.Material) == null)
                Settings.Material = _host.Document.Materials.Count > 0 ? _host.Document.Materials[0].Id : string.Empty;
            if (_host.Document.FindBlock(Settings.Block) == null)
                Settings.Block = _host.Document.Blocks.Count > 0 ? _host.Document.Blocks[0].Id : string.Empty;
            DetailMaterial current = _host.Document.FindMaterial(Settings.Material);
            // Thickness follows the current material only when that material sets a positive
            // value; otherwise the last thickness stays.
            if (current != null && current.Thickness > 0) Settings.Thickness = current.Thickness;
            RaiseChanged();
        }

        /// <summary>
        /// Entry point for changes made outside the editor; the editor is refreshed first, so
        /// Changed listeners read its updated state.
        /// </summary>
        public void Edited()
        {
            _editor.Refresh();
            _host.MarkEdited();
            RaiseChanged();
        }

        // ---- Инструменти ----

        public DetailTool Tool
        {
            get { return _editor.Tool; }
            // Refocuses the editor so keyboard input goes to the new tool.
            set { _editor.Tool = value; _editor.Focus(); }
        }

        public void SetMaterial(string id)
        {
            DetailMaterial material = Document.FindMaterial(id);
            // An unknown id clears the current material instead of keeping the old one.
            Settings.Material = material == null ? string.Empty : material.Id;
            if (material != null && material.Thickness > 0) Settings.Thickness = material.Thickness;
            RaiseChanged();
        }

        public void SetBlock(string id)
        {
            // An unknown block id changes nothing, and a known one also switches to the Insert
            // tool.
            if (Document.FindBlock(id) == null) return;
            Settings.Block = id;
            Tool = DetailTool.Insert;
            RaiseChanged();
        }

        public void SettingsChanged()
        {
            // A settings change only redraws, and the document is not marked edited.
            _editor.InvalidateVisual();
            RaiseChanged();
        }

        public bool IsSnapEnabled { get { return _editor.IsSnapEnabled; } set { _editor.IsSnapEnabled = value; SettingsChanged(); } }
        public bool IsOrthoEnabled { get { return _editor.IsOrthoEnabled; } set { _editor.IsOrthoEnabled = value; SettingsChanged(); } }
        public bool IsGridVisible { get { return _editor.IsGridVisible; } set { _editor.IsGridVisible = value; SettingsChanged(); } }

        // ---- Чертеж: лист и изгледи ----

        public void EditSheet()
        {
            // Saved before the dialog can change the sheet, to tell a size change apart from other
            // edits.
            double width = Document.Sheet.Width;
            double height = Document.Sheet.Height;
            if (!DetailDialogs.EditSheet(Document)) return;
            // Размерът на листа не е сменен: легендата и изгледът на екрана остават.
            if (width == Document.Sheet.Width && height == Document.Sheet.Height)
            {
                Edited();
                return;
            }
            // A new size moves the legend before the refresh, and the zoom runs after the refresh
            // so it fits the new frame.
            DetailRules.PlaceLegend(Document);
            Edited();
            _editor.ZoomToFit();
        }

        // Свободно място под последния изглед, за автоматично поставяне.
        private SketchPoint FreePlace()
        {
            // Starting value, used as it is when no view has content.
            double top = 30;
            foreach (DetailView view in Document.Views)
            {
                if (view.Paper) continue;
                DetailTransform transform = DetailTransform.ForView(view);
                // Takes the largest Y among view origins and shape points, with each point mapped
                // to sheet coordinates through its view's transform.
                top = Math.Max(top, view.Y);
                foreach (DetailShape shape in view.Shapes)
                    foreach (SketchPoint point in shape.Points) top = Math.Max(top, transform.Apply(point).Y);
            }
            SketchBounds frame = DetailRenderer.FrameBounds(Document.Sheet);
            // Placed 20 to the right of the frame's left edge and 26 below that Y, but no lower
            // than 40 above the frame bottom. Example: a largest Y of 180 gives 206, and with a
            // frame bottom of 200 it is capped at 160.
            return new SketchPoint(frame.Left + 20, Math.Min(top + 26, frame.Bottom - 40));
        }

        public void AddView()
        {
            SketchPoint place = FreePlace();
            // A new view takes the active view's scale, unless that view is paper or missing, in
            // which case it uses 5.
            DetailView added = DetailRules.AddView(
                Document, "ИЗГЛЕД", _editor.ActiveView != null && !_editor.ActiveView.Paper ? _editor.ActiveView.Scale : 5,
                place.X, place.Y);
            // The view is already in the document while the dialog is open, so cancelling removes
            // it directly, without Edited, and the host is not marked edited.
            if (!DetailDialogs.EditView(Document, added))
            {
                Document.Views.Remove(added);
                return;
            }
            Edited();
            _editor.ActiveView = added;
        }

        /// <summary>
        /// A selected view takes priority over the active one.
        /// </summary>
        private DetailView TargetView { get { return _editor.SelectedView ?? _editor.ActiveView; } }

        public void EditView() { EditView(TargetView); }

        public void EditView(DetailView view)
        {
            if (view == null || view.Paper) return;
            // Scale and frame are read before the dialog can change them.
            double old = view.Scale;
            SketchBounds place = _editor.ViewFrameOf(view);
            if (!DetailDialogs.EditView(Document, view)) return;
            // When the dialog changed the scale, the old scale is restored so that SetViewScale
            // starts from it and resizes against the frame captured before the dialog.
            if (Math.Abs(old - view.Scale) > 1e-9)
            {
                double scale = view.Scale;
                view.Scale = old;
                DetailRules.SetViewScale(view, scale, place);
            }
            Edited();
        }

        public void DeleteView() { DeleteView(TargetView); }

        public void DeleteView(DetailView view)
        {
            if (view == null || view.Paper) return;
            // Counts the views whose Source is this view's id, and the confirmation text tells the
            // user they stay as empty views.
            int inside = Document.Views.Count(other => other.Source == view.Id);
            if (!DetailDialogs.Confirm(
                "Изгледът „" + view.Name + "“ ще бъде изтрит заедно с " + view.Shapes.Count + " елемента." +
                (inside > 0 ? "\nФрагментите от него (" + inside + ") остават като празни изгледи." : string.Empty),
                "Изтриване на изглед")) return;
            DetailRules.RemoveView(Document, view);
            // Clears the view selection so it does not point at the removed view.
            _editor.SelectView(null);
            Edited();
        }

        public void DuplicateView(DetailView view)
        {
            if (view == null || view.Paper) return;
            DetailView copy = DetailRules.DuplicateView(Document, view);
            Edited();
            _editor.SelectView(copy);
        }

        public void SetViewScale(DetailView view, double scale)
        {
            // Rejects zero, negative and NaN scales.
            if (view == null || view.Paper || !(scale > 0)) return;
            DetailRules.SetViewScale(view, scale, _editor.ViewFrameOf(view));
            Edited();
        }

        // Рамката отново следва съдържанието на изгледа.
        public void ResetViewFrame(DetailView view)
        {
            // A view without a frame already follows its content, so nothing is done.
            if (view == null || !view.HasFrame) return;
            DetailRules.ClearViewFrame(view);
            Edited();
        }

        public void ToggleViewTitle(DetailView view)
        {
            if (view == null || view.Paper) return;
            view.ShowTitle = !view.ShowTitle;
            Edited();
        }

        private ContextMenu BuildViewMenu(DetailView view)
        {
            ContextMenu menu = new ContextMenu { MinWidth = 240 };
            // Builds an item, wires its click, appends it and returns it so the caller can set
            // IsEnabled.
            Func<string, Action, MenuItem> add = delegate(string header, Action action)
            {
                MenuItem item = new MenuItem { Header = header };
                item.Click += delegate { action(); };
                menu.Items.Add(item);
                return item;
            };
            add("Свойства…", delegate { EditView(view); });
            MenuItem scale = new MenuItem { Header = "Мащаб" };
            foreach (double value in Scales)
            {
                // Each scale item closes over its own copy of the value.
                double captured = value;
                // Checked when the view's scale matches within 1e-9, which avoids comparing
                // doubles exactly.
                MenuItem menuItem = new MenuItem { Header = "М 1:" + DetailDialogs.Number(captured), IsChecked = Math.Abs(view.Scale - captured) < 1e-9 };
                menuItem.Click += delegate { SetViewScale(view, captured); };
                scale.Items.Add(menuItem);
            }
            menu.Items.Add(scale);
            add(view.ShowTitle ? "Скрий заглавието" : "Покажи заглавието", delegate { ToggleViewTitle(view); });
            add("Дублирай", delegate { DuplicateView(view); });
            // Fragments get no content-size item, and for other views the item is disabled unless
            // the view has a frame.
            if (!view.IsFragment)
                add("Размер по съдържанието", delegate { ResetViewFrame(view); }).IsEnabled = view.HasFrame;
            add("Покажи на цял екран", delegate
            {
                SetActiveView(view);
                _editor.ZoomToView();
            });
            menu.Items.Add(new Separator());
            add("Изтрий", delegate { DeleteView(view); });
            return menu;
        }

        public void SetActiveView(DetailView view)
        {
            // Null is ignored, so the current active view stays.
            if (view != null) _editor.ActiveView = view;
        }

        // Фрагмент: част от изглед, показана в друг мащаб.
        private void CreateFragment(DetailView source, SketchPoint first, SketchPoint second)
        {
            // A fragment needs a source view with a scale, so a missing or paper view only shows a
            // message.
            if (source == null || source.Paper)
            {
                DetailDialogs.Alert("Фрагмент се взима от изглед с мащаб - изберете изгледа и посочете участъка в него.", "Фрагмент");
                return;
            }
            // Suggests a scale about 2.5 times larger than the source, but never beyond 1:1.
            // Example: a 1:10 source gives 10 / 2.5 = 4, and a 1:2 source gives 0.8, which rounds
            // to 1.
            string suggestion = DetailDialogs.Number(Math.Max(1, Math.Round(source.Scale / 2.5)));
            string answer = DetailDialogs.Prompt("Мащаб на фрагмента 1 :", "Фрагмент", suggestion);
            // Null means the prompt was cancelled, so no message is shown.
            if (answer == null) return;
            double scale;
            // An answer that can't be parsed, or that is zero or negative, shows a hint and adds
            // nothing.
            if (!DetailDialogs.TryNumber(answer, out scale) || scale <= 0)
            {
                DetailDialogs.Alert("Мащабът е число - например 2 за М 1:2.", "Фрагмент");
                return;
            }
            SketchPoint place = FreePlace();
            // The fragment goes to the same free spot that a new view would take.
            DetailView fragment = DetailRules.AddFragment(Document, source, first, second, scale, place.X, place.Y);
            Edited();
            _editor.ActiveView = fragment;
        }

        private void OnItemActivated(DetailSceneKind kind, DetailView view)
        {
            switch (kind)
            {
                // EditView() finds its view through TargetView, so a selected view is edited ahead
                // of the one just made active.
                case DetailSceneKind.ViewTitle: SetActiveView(view); EditView(); break;
                case DetailSceneKind.Legend: EditMaterials(); break;
                case DetailSceneKind.TitleBlock: EditSheet(); break;
            }
        }

        // ---- Материали ----

        public void EditMaterials()
        {
            // The dialog may have removed the current material, which then falls back to the first
            // material or to empty.
            if (!DetailDialogs.EditMaterials(Document)) return;
            if (Document.FindMaterial(Settings.Material) == null)
                Settings.Material = Document.Materials.Count > 0 ? Document.Materials[0].Id : string.Empty;
            Edited();
        }

        // Добавя избраните материали в чертежа и връща първия.
        public string AddFromLibrary()
        {
            // Existing ids go to the picker, and a null or empty result means nothing was picked.
            List<DetailMaterial> picked = DetailDialogs.PickFromLibrary(Document.Materials.Select(m => m.Id).ToList());
            if (picked == null || picked.Count == 0) return null;
            foreach (DetailMaterial material in picked)
                if (Document.FindMaterial(material.Id) == null) Document.Materials.Add(DetailMaterialLibrary.ForDocument(material));
            // The first picked material becomes current even when it was already in the document.
            SetMaterial(picked[0].Id);
            Edited();
            return picked[0].Id;
        }

        public void ToggleNumber(string id)
        {
            DetailMaterial material = Document.FindMaterial(id);
            if (material == null) return;
            // A positive number means the material is numbered, so toggling sets it to 0 or gives
            // it the next number from DetailRules.
            material.Number = material.Number > 0 ? 0 : DetailRules.NextNumber(Document);
            Edited();
        }

        public void Renumber()
        {
            DetailRules.Renumber(Document);
            Edited();
        }

        public void ToggleLegend()
        {
            Document.Legend.Visible = !Document.Legend.Visible;
            Edited();
        }

        // ---- Слоеве ----

        public void SetLayerVisible(DetailLayer layer, bool visible)
        {
            layer.Visible = visible;
            Edited();
        }

        public void SetLayerLocked(DetailLayer layer, bool locked)
        {
            layer.Locked = locked;
            Edited();
        }

        public void AddLayer()
        {
            // The suggested name uses one more than the layer count and passes through
            // UniqueLayerName; a blank or cancelled name adds nothing, and the new layer becomes
            // current.
            string name = DetailDialogs.Prompt("Име на слоя:", "Нов слой", DetailRules.UniqueLayerName(Document, "Слой " + (Document.Layers.Count + 1), null));
            if (string.IsNullOrWhiteSpace(name)) return;
            Settings.Layer = DetailRules.AddLayer(Document, name).Id;
            Edited();
        }

        public void RenameLayer(DetailLayer layer)
        {
            string name = DetailDialogs.Prompt("Име на слоя:", "Преименуване на слой", layer.Name);
            // A cancelled prompt or an unchanged trimmed name does nothing, and RenameLayer
            // returning false also skips Edited.
            if (name == null || name.Trim() == layer.Name) return;
            if (!DetailRules.RenameLayer(Document, layer, name)) return;
            Edited();
        }

        public void DeleteLayer(DetailLayer layer)
        {
            // At least one layer must remain.
            if (Document.Layers.Count < 2) { DetailDialogs.Alert("Чертежът трябва да има поне един слой.", "Изтриване на слой"); return; }
            int shapes = DetailRules.ShapesOnLayer(Document, layer).Count;
            // Shapes move to the first other layer in list order, so deleting the first layer
            // sends them to the second and deleting any other sends them to the first.
            DetailLayer target = Document.Layers.First(other => !ReferenceEquals(other, layer));
            // The user is asked only when the layer has shapes.
            if (shapes > 0 && !DetailDialogs.Confirm(
                "Слоят „" + layer.Name + "“ има " + shapes + " елемента. Те ще бъдат преместени в слоя „" + target.Name + "“." +
                "\n\nАко искате да изтриете и елементите, изберете ги с „Избери елементите“ и ги изтрийте преди слоя.",
                "Изтриване на слой")) return;
            DetailRules.RemoveLayer(Document, layer, target);
            // Clears the current layer if it was the one deleted.
            if (Settings.Layer == layer.Id) Settings.Layer = string.Empty;
            Edited();
        }

        public void MoveLayer(DetailLayer layer, int delta)
        {
            // Nothing is marked edited when DetailRules refuses the move, and a negative delta
            // moves the layer up, as the menu uses it.
            if (!DetailRules.MoveLayer(Document, layer, delta)) return;
            Edited();
        }

        // ---- Текущ слой ----

        public DetailLayer CurrentLayer
        {
            get
            {
                // An empty setting and a stale id both give null.
                if (string.IsNullOrEmpty(Settings.Layer)) return null;
                return Document.Layers.FirstOrDefault(layer => layer.Id == Settings.Layer);
            }
        }

        public void SetCurrentLayer(DetailLayer layer)
        {
            // Choosing the current layer again clears the setting, and only Changed is raised
            // because the document itself does not change.
            Settings.Layer = layer == null || Settings.Layer == layer.Id ? string.Empty : layer.Id;
            RaiseChanged();
        }

        // ---- Избор и работа по слоеве ----

        public void SelectLayerShapes(DetailLayer layer)
        {
            // Clears any view selection before selecting the layer's shapes.
            _editor.SelectView(null);
            _editor.Select(DetailRules.ShapesOnLayer(Document, layer));
            _editor.Focus();
        }

        public void MoveSelectionToLayer(DetailLayer layer)
        {
            // An empty selection shows a hint instead of applying the change.
            if (_editor.Selection.Count == 0) { DetailDialogs.Alert("Изберете елементите, които да отидат в слоя „" + layer.Name + "“.", "Преместване в слой"); return; }
            _editor.ApplyToSelection(delegate(DetailShape shape) { shape.Layer = layer.Id; });
        }

        public void IsolateLayer(DetailLayer layer)
        {
            DetailRules.IsolateLayer(Document, layer);
            Edited();
        }

        public void ShowAllLayers()
        {
            DetailRules.ShowAllLayers(Document);
            Edited();
        }

        public void SetLayerPrint(DetailLayer layer, bool print)
        {
            layer.Print = print;
            Edited();
        }

        public void EditLayers()
        {
            if (!DetailDialogs.EditLayers(Document)) return;
            // The dialog may delete the current layer, and a stale id is then cleared.
            if (CurrentLayer == null) Settings.Layer = string.Empty;
            Edited();
        }

        public ContextMenu BuildLayerMenu(DetailLayer layer)
        {
            ContextMenu menu = new ContextMenu { MinWidth = 250 };
            // The index decides whether Up and Down are enabled: Up is off for the first layer and
            // Down for the last.
            int index = Document.Layers.IndexOf(layer);
            Func<string, Action, MenuItem> add = delegate(string header, Action action)
            {
                MenuItem item = new MenuItem { Header = header };
                item.Click += delegate { action(); };
                menu.Items.Add(item);
                return item;
            };
            add(Settings.Layer == layer.Id ? "Не е текущ (според вида на елемента)" : "Направи текущ", delegate { SetCurrentLayer(layer); });
            add("Преименувай…", delegate { RenameLayer(layer); });
            menu.Items.Add(new Separator());
            add("Избери елементите", delegate { SelectLayerShapes(layer); }).IsEnabled = DetailRules.ShapesOnLayer(Document, layer).Count > 0;
            add("Премести избраното тук", delegate { MoveSelectionToLayer(layer); }).IsEnabled = _editor.Selection.Count > 0;
            menu.Items.Add(new Separator());
            add("Покажи само този", delegate { IsolateLayer(layer); });
            add("Покажи всички", delegate { ShowAllLayers(); });
            add(layer.Print ? "Не печатай (само на екрана)" : "Печатай", delegate { SetLayerPrint(layer, !layer.Print); });
            menu.Items.Add(new Separator());
            add("Нагоре", delegate { MoveLayer(layer, -1); }).IsEnabled = index > 0;
            add("Надолу", delegate { MoveLayer(layer, 1); }).IsEnabled = index < Document.Layers.Count - 1;
            menu.Items.Add(new Separator());
            // Delete is off when only one layer exists, which matches the check in DeleteLayer.
            add("Изтрий", delegate { DeleteLayer(layer); }).IsEnabled = Document.Layers.Count > 1;
            return menu;
        }

        // ---- Избрани елементи ----

        public System.Collections.Generic.IList<DetailShape> Selection { get { return _editor.Selection; } }

        public void Apply(Action<DetailShape> change)
        {
            // An empty selection does nothing.
            if (_editor.Selection.Count == 0) return;
            _editor.ApplyToSelection(change);
        }

        public void StackOn()
        {
            // A false result from the editor shows the user a hint.
            if (!_editor.StackOnSelection())
                DetailDialogs.Alert("Изберете слой - новият ляга върху него с текущия материал и дебелина.", "Слой отгоре");
        }

        public void MakeBlock()
        {
            // Only geometry shapes go into the block.
            List<DetailShape> shapes = _editor.Selection.Where(s => s.IsGeometry).ToList();
            if (shapes.Count == 0) { DetailDialogs.Alert("Изберете чертожните елементи, които да станат блок.", "Нов блок"); return; }
            string name = DetailDialogs.Prompt("Име на блока:", "Нов блок", "Блок " + (Document.Blocks.Count + 1));
            if (string.IsNullOrWhiteSpace(name)) return;
            // The bounds cover every polyline point of those shapes.
            SketchBounds bounds = SketchBounds.Empty;
            foreach (DetailShape shape in shapes)
                foreach (List<SketchPoint> line in DetailGeometry.Polylines(Document, shape))
                    foreach (SketchPoint point in line) bounds.Include(point);
            // The block origin is the left-bottom corner of those bounds.
            SketchPoint origin = new SketchPoint(bounds.Left, bounds.Bottom);
            DetailBlock block = DetailRules.CreateBlock(Document, name.Trim(), shapes, origin);
            // The new block becomes the current one for insertion.
            Settings.Block = block.Id;
            Edited();
        }

        public void ExportPdf()
        {
            // The suggested name is the saved file's name, otherwise the document title, otherwise
            // a fixed default.
            string suggestion = string.IsNullOrEmpty(_host.FilePath) ? (string.IsNullOrWhiteSpace(Document.Title) ? "Детайл" : Document.Title) : Path.GetFileNameWithoutExtension(_host.FilePath);
            string path = DetailDialogs.AskExportPath("Експорт в PDF", "PDF документ (*.pdf)|*.pdf", ".pdf", suggestion);
            if (path == null) return;
            // Only IO and access errors are caught and reported, and the exported file is opened
            // only after a successful save.
            try
            {
                DetailPdfExport.Save(path, Document, PEExport.Pdf.PdfFonts.Regular, PEExport.Pdf.PdfFonts.Bold);
            }
            catch (IOException error) { DetailDialogs.Alert("Файлът не може да бъде записан:\n" + path + "\n\n" + error.Message, "Експорт в PDF"); return; }
            catch (UnauthorizedAccessException error) { DetailDialogs.Alert("Файлът не може да бъде записан:\n" + path + "\n\n" + error.Message, "Експорт в PDF"); return; }
            DetailDialogs.OpenExportedFile(path);
        }
    }
}
