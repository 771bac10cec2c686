/*
 * Hosts the act editor: a page preview on the left of a fields panel that is rebuilt in code from
 * the selected act's form. It attaches to an ActsViewModel when the DataContext changes and
 * rebuilds the panel and preview when that model raises its events. The panel holds a header,
 * section checkboxes, a field group for each shown section and attachments. Each field key is
 * mapped to its text box, so clicks and focus link the preview and the panel in both directions.
 * In sketch mode the editor and a help text replace the preview and fields; in table mode a table
 * view covers them and refreshes are deferred. The file also declares the dialog interface the
 * view model uses.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using PEActs;
using PETheme.Controls;
using System;
using System.Windows;
using Visibility = System.Windows.Visibility;
using System.Windows.Controls;

namespace PEActsView
{
    public partial class ActsView : UserControl
    {
        /// <summary>
        /// Set only through Attach, and never reset to null afterwards.
        /// </summary>
        private ActsViewModel _viewModel;
        /// <summary>
        /// True while controls are being filled in code, so their TextChanged handlers do not write
        /// the initial values back to the view model.
        /// </summary>
        private bool _isBuilding;
        /// <summary>
        /// Set while table mode hides the document area; the refresh it stands for is done when
        /// ApplyTableMode leaves table mode.
        /// </summary>
        private bool _isDocumentStale;
        /// <summary>
        /// Maps field keys to the text boxes that edit them. Preview clicks use it to find the box
        /// to focus. It is cleared on every rebuild, so only fields currently shown can be reached.
        /// </summary>
        private readonly Dictionary<string, TextBox> _fieldBoxes = new Dictionary<string, TextBox>();

        public ActsView()
        {
            InitializeComponent();
            // A DataContext that is not an ActsViewModel becomes null, which Attach ignores.
            DataContextChanged += (sender, e) => Attach(DataContext as ActsViewModel);
            // Subscribed once here, not in Attach, so a new view model does not add a second
            // handler.
            Pages.TargetClicked += OnTargetClicked;
        }

        private void Attach(ActsViewModel viewModel)
        {
            // A null or repeated view model keeps the current one and adds no further handlers.
            if (ReferenceEquals(_viewModel, viewModel) || viewModel == null)
                return;

            _viewModel = viewModel;
            // Gives the view model the sketch editor declared in XAML, so it can work on sketches
            // directly.
            _viewModel.Editor = Editor;
            _viewModel.ActChanged += (sender, e) =>
            {
                // In table mode the document area is collapsed, so the rebuild is skipped; leaving
                // table mode rebuilds everything anyway.
                if (_viewModel.IsTableMode)
                {
                    _isDocumentStale = true;
                    return;
                }
                // Sketch mode shows help in the side panel instead of fields, so a new act must
                // not bring the fields back.
                if (_viewModel.IsSketchMode)
                    BuildSketchHelp();
                else
                    BuildFields();
                RefreshPages();
            };
            _viewModel.PagesInvalidated += (sender, e) =>
            {
                if (_viewModel.IsTableMode)
                {
                    _isDocumentStale = true;
                    return;
                }
                RefreshPages();
            };
            _viewModel.TableModeChanged += (sender, e) => ApplyTableMode();
            _viewModel.SketchModeChanged += (sender, e) => ApplyMode();
            // Zoom requests are multiplicative, like the Ctrl+wheel steps below.
            _viewModel.PagesZoomRequested += factor => Pages.Zoom *= factor;

            // Builds the first state for the attached model; ApplyMode then shows the area that
            // matches the current mode.
            BuildFields();
            RefreshPages();
            ApplyMode();
        }

        private void ApplyTableMode()
        {
            // TableHost spans columns 1 to 3, so it also covers the splitter and the fields panel.
            bool isTable = _viewModel.IsTableMode;
            // The table view is created lazily on first use and then reused each time table mode
            // is entered.
            if (isTable && TableHost.Content == null)
                TableHost.Content = new ActsTableView(_viewModel);

            TableHost.Visibility = isTable ? Visibility.Visible : Visibility.Collapsed;
            DocumentArea.Visibility = isTable ? Visibility.Collapsed : Visibility.Visible;
            FieldsSplitter.Visibility = DocumentArea.Visibility;
            FieldsBorder.Visibility = DocumentArea.Visibility;

            if (isTable)
            {
                _isDocumentStale = true;
                ((ActsTableView)TableHost.Content).Show();
                return;
            }

            // Events were ignored while the table was shown, so the fields and pages are rebuilt
            // unconditionally on return.
            _isDocumentStale = false;
            BuildFields();
            RefreshPages();
        }

        /// <summary>
        /// Lays out the selected act with its form and the shared measurer, then hands the pages to
        /// the presenter.
        /// </summary>
        private void RefreshPages()
        {
            ActModel act = _viewModel.SelectedAct;
            EmptyHint.Visibility = act == null ? Visibility.Visible : Visibility.Collapsed;
            // With no act, an empty page list clears the preview and the empty hint is shown
            // instead.
            if (act == null)
            {
                Pages.Show(new List<ActPage>(), _viewModel.Measurer);
                return;
            }
            Pages.Show(ActLayout.Build(act, _viewModel.SelectedForm, _viewModel.Measurer), _viewModel.Measurer);
        }

        private void ApplyMode()
        {
            bool isSketch = _viewModel.IsSketchMode;
            SketchHost.Visibility = isSketch ? Visibility.Visible : Visibility.Collapsed;
            PagesScroll.Visibility = isSketch ? Visibility.Collapsed : Visibility.Visible;

            if (isSketch)
            {
                BuildSketchHelp();
                // Deferred to Loaded priority so it runs after layout has measured the editor,
                // which was collapsed until now; fitting earlier would see no size.
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    Editor.ZoomToFit();
                    Editor.Focus();
                }));
                return;
            }

            BuildFields();
            RefreshPages();
        }

        /// <summary>
        /// Only Ctrl+wheel is taken over; a plain wheel still scrolls the pages.
        /// </summary>
        private void PagesScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                return;

            // Each notch scales by 1.1 or divides by it, so one step in and one step out return to
            // the same zoom, for example 1.0 to 1.1 and back to 1.0.
            Pages.Zoom *= e.Delta > 0 ? 1.1 : 1 / 1.1;
            e.Handled = true;
        }

        /// <summary>
        /// Preview targets are either "sketch:" or "table:" followed by a key, or a plain field
        /// key. For example "table:X" opens the table editor for key X.
        /// </summary>
        private void OnTargetClicked(string target)
        {
            if (_viewModel == null || _viewModel.SelectedAct == null)
                return;

            if (target.StartsWith("sketch:", StringComparison.Ordinal))
            {
                _viewModel.EditSketch(target.Substring("sketch:".Length));
                return;
            }
            if (target.StartsWith("table:", StringComparison.Ordinal))
            {
                EditTable(target.Substring("table:".Length));
                return;
            }

            // Keys without a box are ignored, such as fields of hidden sections or any field while
            // the sketch help is shown.
            if (!_fieldBoxes.TryGetValue(target, out TextBox box))
                return;

            box.BringIntoView();
            box.Focus();
            box.SelectAll();
        }

        /// <summary>
        /// The style is set as a resource reference so it follows theme changes at run time.
        /// </summary>
        private TextBlock SectionLabel(string text)
        {
            var label = new TextBlock
            {
                Text = text,
                Margin = new Thickness(0, 20, 0, 4),
                TextWrapping = TextWrapping.Wrap
            };
            label.SetResourceReference(StyleProperty, "PE.SectionLabel");
            return label;
        }

        /// <summary>
        /// Small secondary text that wraps, with its brush taken from the theme resources.
        /// </summary>
        private TextBlock Muted(string text)
        {
            var block = new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 3, 0, 0),
                FontSize = 11.5
            };
            block.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            return block;
        }

        private static TextBlock FieldLabel(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 12, 0, 4)
            };
        }

        /// <summary>
        /// Rebuilds the panel in this order: form caption, name and annex; header; section
        /// checkboxes; general fields (section ""); each shown section; attachments. Rebuilding
        /// also drops the preview highlight.
        /// </summary>
        private void BuildFields()
        {
            _isBuilding = true;
            FieldsPanel.Children.Clear();
            _fieldBoxes.Clear();
            Pages.ActiveTarget = null;

            ActModel act = _viewModel.SelectedAct;
            ActForm form = _viewModel.SelectedForm;

            // Each early return must reset _isBuilding itself, or later edits would never reach
            // the view model.
            if (act == null)
            {
                FieldsPanel.Children.Add(Muted("Изберете акт от списъка или започнете нов от лентата."));
                _isBuilding = false;
                return;
            }
            if (form == null)
            {
                FieldsPanel.Children.Add(Muted("Образец „" + act.Form + "“ не е познат на тази версия на програмата."));
                _isBuilding = false;
                return;
            }

            FieldsPanel.Children.Add(new TextBlock
            {
                Text = form.Caption,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 20,
                FontWeight = FontWeights.SemiBold
            });
            FieldsPanel.Children.Add(Muted(form.Name));
            // Appends the amendments to the annex with a space, and only when they are not empty.
            FieldsPanel.Children.Add(Muted(form.Annex + (form.Amendments.Length > 0 ? " " + form.Amendments : string.Empty)));

            BuildHeader(act, form);
            BuildSections(act, form);
            BuildFieldGroup(act, form, string.Empty, "ПОЛЕТА");
            foreach (ActFormSection section in form.Sections)
            {
                // Only sections the rules report as shown get a field group; hidden ones still
                // keep their checkbox.
                if (ActsRules.IsSectionShown(act, section.Id))
                {
                    BuildFieldGroup(act, form, section.Id,
                        "РАЗДЕЛ " + section.Id + (section.Name.Length > 0 ? " - " + section.Name.ToUpper(CultureInfo.CurrentCulture) : string.Empty));
                }
            }
            BuildAttachments(act);

            _isBuilding = false;
        }

        /// <summary>
        /// Lays out number and date side by side in a 90 / 12 / star grid, with the title below.
        /// </summary>
        private void BuildHeader(ActModel act, ActForm form)
        {
            var headerGrid = new Grid { Margin = new Thickness(0, 6, 0, 0) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var numberPanel = new StackPanel();
            var number = new TextBox { Text = act.Number.ToString(CultureInfo.InvariantCulture) };
            // The number is committed only on focus loss and only if it is a positive integer. For
            // example " 12 " sets 12, while "0" or "abc" puts back the act's number from when the
            // panel was built.
            number.LostFocus += (sender, e) =>
            {
                if (int.TryParse(number.Text.Trim(), out int value) && value > 0)
                {
                    _viewModel.SetNumber(value);
                    return;
                }
                number.Text = act.Number.ToString(CultureInfo.InvariantCulture);
            };
            numberPanel.Children.Add(FieldLabel("Номер"));
            numberPanel.Children.Add(number);

            var datePanel = new StackPanel();
            var date = new TextBox { Text = act.Date };
            Ui.SetPlaceholder(date, "дд.мм.гггг");
            // Date and title are pushed on every keystroke, with no validation here.
            date.TextChanged += (sender, e) =>
            {
                if (!_isBuilding)
                    _viewModel.SetDate(date.Text);
            };
            datePanel.Children.Add(FieldLabel("Дата"));
            datePanel.Children.Add(date);
            // When the form has a "Дата" field, this header box stands in for it: preview clicks
            // focus it, and BuildFieldGroup skips the key so no second box is made.
            if (form.Field("Дата") != null)
            {
                _fieldBoxes["Дата"] = date;
                date.GotKeyboardFocus += (sender, e) => ShowInPreview("Дата");
            }

            Grid.SetColumn(datePanel, 2);
            headerGrid.Children.Add(numberPanel);
            headerGrid.Children.Add(datePanel);
            FieldsPanel.Children.Add(headerGrid);

            var title = new TextBox { Text = act.Title };
            Ui.SetPlaceholder(title, "за списъка - например „Армировка на плоча +2,75“");
            title.TextChanged += (sender, e) =>
            {
                if (!_isBuilding)
                    _viewModel.SetTitle(title.Text);
            };
            FieldsPanel.Children.Add(FieldLabel("Наименование"));
            FieldsPanel.Children.Add(title);
        }

        private void BuildSections(ActModel act, ActForm form)
        {
            if (form.Sections.Count == 0)
                return;

            FieldsPanel.Children.Add(SectionLabel("РАЗДЕЛИ ЗА ПОПЪЛВАНЕ И ПЕЧАТ"));
            foreach (ActFormSection section in form.Sections)
            {
                string id = section.Id;
                var check = new CheckBox
                {
                    Content = new TextBlock
                    {
                        Text = id + (section.Name.Length > 0 ? " - " + section.Name : string.Empty),
                        TextWrapping = TextWrapping.Wrap
                    },
                    IsChecked = ActsRules.IsSectionShown(act, id),
                    Margin = new Thickness(0, 5, 0, 0)
                };
                // After the change the box is set to what ActsRules reports for the current act,
                // not left at the clicked value.
                check.Click += (sender, e) =>
                {
                    if (_isBuilding)
                        return;
                    _viewModel.SetSectionShown(id, check.IsChecked.GetValueOrDefault());
                    if (_viewModel.SelectedAct != null)
                        check.IsChecked = ActsRules.IsSectionShown(_viewModel.SelectedAct, id);
                };
                FieldsPanel.Children.Add(check);
            }
        }

        /// <summary>
        /// Adds a header and the controls for one section. Passing "" selects fields, tables and
        /// sketches that belong to no section. A group with none of these adds nothing, not even
        /// the header.
        /// </summary>
        private void BuildFieldGroup(ActModel act, ActForm form, string section, string header)
        {
            List<ActFormField> fields = form.Fields.Where(f => f.Section == section).ToList();
            List<ActFormTable> tables = form.Tables.Where(t => t.Section == section).ToList();
            List<ActFormSketch> sketches = form.Sketches.Where(s => s.Section == section).ToList();
            if (fields.Count == 0 && tables.Count == 0 && sketches.Count == 0)
                return;

            FieldsPanel.Children.Add(SectionLabel(header));

            foreach (ActFormField field in fields)
            {
                string key = field.Key;
                if (key == "Дата")
                    continue;

                FieldsPanel.Children.Add(FieldLabel(field.Name + (field.IsOptional ? " (по избор)" : string.Empty)));
                var box = new TextBox
                {
                    Text = act.GetField(key).Replace("\n", "\r\n"),
                    TextWrapping = TextWrapping.Wrap,
                    AcceptsReturn = field.IsLongText,
                    Tag = key
                };
                // Long text fields accept Enter and grow from 70 to 220 px before scrolling.
                if (field.IsLongText)
                {
                    box.MinHeight = 70;
                    box.VerticalContentAlignment = VerticalAlignment.Top;
                    box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    box.MaxHeight = 220;
                }
                box.TextChanged += (sender, e) =>
                {
                    if (!_isBuilding)
                        _viewModel.SetField(key, box.Text);
                };
                // Focusing a field highlights it on the preview and scrolls the preview to it.
                box.GotKeyboardFocus += (sender, e) => ShowInPreview(key);
                FieldsPanel.Children.Add(box);
                // An indexer assignment, so a key that repeats in the form maps to its last box.
                _fieldBoxes[key] = box;

                // Hint falls back to Context. It is hidden when it only repeats the placeholder,
                // for example name "Обект" with context "[Обект]" or "Строеж: [Обект]". Longer
                // hints are cut to 260 characters plus an ellipsis.
                string hint = field.Hint.Length > 0 ? field.Hint : field.Context;
                if (hint.Length > 0 && hint != "[" + field.Name + "]" && !hint.EndsWith(": [" + field.Name + "]", StringComparison.Ordinal))
                    FieldsPanel.Children.Add(Muted(hint.Length > 260 ? hint.Substring(0, 260) + "…" : hint));
            }

            foreach (ActFormTable table in tables)
            {
                string key = table.Key;
                ActTableModel model = act.GetTable(key);
                var button = new Button
                {
                    Content = string.Format("Таблица „{0}“ - {1}", table.Name, RowsText(model != null ? model.Rows.Count : 0)),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 12, 0, 0)
                };
                Ui.SetIcon(button, "table_rows");
                button.Click += (sender, e) => EditTable(key);
                FieldsPanel.Children.Add(button);
            }

            foreach (ActFormSketch sketchForm in sketches)
            {
                string key = sketchForm.Key;
                SketchModel sketch = act.GetSketch(key);
                var button = new Button
                {
                    Content = "Скица „" + sketchForm.Name + "“" + (sketch != null && sketch.Shapes.Count > 0 ? " - редактирай" : " - начертай"),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 12, 0, 0)
                };
                Ui.SetIcon(button, "design_services");
                button.Click += (sender, e) => _viewModel.EditSketch(key);
                FieldsPanel.Children.Add(button);
            }
        }

        private void BuildAttachments(ActModel act)
        {
            FieldsPanel.Children.Add(SectionLabel("ПРИЛОЖЕНИЯ"));

            // One caption per line; SetAttachments receives the whole text and does the splitting
            // itself.
            var box = new TextBox
            {
                Text = string.Join("\r\n", act.Attachments.Select(a => a.Caption)),
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 60,
                MaxHeight = 180,
                VerticalContentAlignment = VerticalAlignment.Top,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            box.TextChanged += (sender, e) =>
            {
                if (!_isBuilding)
                    _viewModel.SetAttachments(box.Text);
            };
            FieldsPanel.Children.Add(box);
            FieldsPanel.Children.Add(Muted("По едно приложение на ред - описват се в края на акта. Скиците като приложения се добавят от „Скици“ в лентата и излизат на отделни страници."));

            // Only sketch choices with an attachment get a button here; they run the same command
            // the view model exposes.
            foreach (SketchChoice choice in _viewModel.SketchChoices.Where(c => c.Attachment != null))
            {
                SketchChoice captured = choice;
                var button = new Button
                {
                    Content = choice.MenuHeader,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                Ui.SetIcon(button, "design_services");
                button.Click += (sender, e) => _viewModel.EditSketchCommand.Execute(captured);
                FieldsPanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Picks the Bulgarian wording for the row count: 1 is singular, 0 reads as empty, and any
        /// other count, e.g. 5, gives "5 реда".
        /// </summary>
        private static string RowsText(int count)
        {
            switch (count)
            {
                case 1:
                    return "1 ред";
                case 0:
                    return "празна";
            }
            return count.ToString() + " реда";
        }

        /// <summary>
        /// Highlights the key on the preview. It scrolls only when the target lies within 20 px of
        /// the top or below a point 60 px above the bottom edge, and then places it a third of the
        /// way down. For example, with viewport 600 at offset 0, a target at 1000 scrolls to 800. A
        /// negative offset means the key is not on any page.
        /// </summary>
        private void ShowInPreview(string key)
        {
            Pages.ActiveTarget = key;
            double offset = Pages.OffsetOf(key);
            if (offset < 0)
                return;

            if (offset < PagesScroll.VerticalOffset + 20 || offset > PagesScroll.VerticalOffset + PagesScroll.ViewportHeight - 60)
                PagesScroll.ScrollToVerticalOffset(Math.Max(0, offset - PagesScroll.ViewportHeight / 3));
        }

        /// <summary>
        /// Does nothing without an act, a form, a dialog service, or a table definition for the
        /// key.
        /// </summary>
        private void EditTable(string key)
        {
            ActModel act = _viewModel.SelectedAct;
            ActForm form = _viewModel.SelectedForm;
            if (act == null || form == null || _viewModel.Dialogs == null)
                return;

            ActFormTable definition = form.Table(key);
            if (definition == null)
                return;

            // The rows are copied into new string arrays, so the dialog works on copies and the
            // act changes only through SetTableRows.
            ActTableModel table = act.GetTable(definition.Key);
            List<string[]> rows = table != null
                ? table.Rows.Select(r => r.Cells.ToArray()).ToList()
                : new List<string[]>();

            IList<string[]> edited = _viewModel.Dialogs.EditTable(definition, rows);
            // A null result is treated as cancel and leaves the table unchanged.
            if (edited == null)
                return;

            _viewModel.SetTableRows(definition.Key, edited);
            // Rebuilds the fields so the button's row count shows the new rows.
            BuildFields();
        }

        /// <summary>
        /// Swaps the fields panel for fixed sketch help. It clears _fieldBoxes so preview clicks on
        /// field keys have no box to focus.
        /// </summary>
        private void BuildSketchHelp()
        {
            FieldsPanel.Children.Clear();
            _fieldBoxes.Clear();

            FieldsPanel.Children.Add(new TextBlock
            {
                Text = "Скица",
                FontSize = 20,
                FontWeight = FontWeights.SemiBold
            });
            FieldsPanel.Children.Add(Muted("Листът е в милиметри и се печата в акта така, както го виждате. Размерът и мащабът му са в „Лист“ в лентата."));

            AddHelp("ЧЕРТАНЕ",
                "Изберете инструмент от лентата „Скица“ и посочете точките.",
                "Линия, правоъгълник, окръжност и елипса стават и с влачене.",
                "Полилиния и контур: клик за всяка точка; Enter, двоен или десен клик приключва; Backspace връща точка.",
                "Дъга: начало, точка от дъгата, край.",
                "Размер: двете мерени точки и мястото на размерната линия. С мащаб на листа показва дължината в метри; двоен клик задава друг надпис.",
                "Кота, точка, текст и изнесен надпис питат за текста си.",
                "Esc отказва чертането, втори Esc връща „Избор“.");
            AddHelp("ТОЧНОСТ",
                "Прилепване: към краищата, средите и центровете на начертаното (оранжево квадратче), иначе към мрежата.",
                "Орто или натиснат Shift: посоката е през 45°.",
                "Колелцето мащабира около курсора; средният бутон мести изгледа.");
            AddHelp("РЕДАКЦИЯ",
                "Клик избира; Ctrl или Shift + клик добавя; влачене в празното избира с правоъгълник - отдясно наляво взима и докоснатите.",
                "Влачене мести избраното; квадратчетата местят отделна точка.",
                "Стрелките местят с 1 mm (с Shift - с 0,1 mm).",
                "Ctrl+C / Ctrl+V / Ctrl+D копират, Delete трие, Ctrl+Z връща.",
                "Цветът, дебелината, видът линия, запълването и щриховката от лентата важат за новите елементи и за избраните.");
        }

        /// <summary>
        /// Adds a section header and then one bulleted line per help entry, with the body brush
        /// from the theme.
        /// </summary>
        private void AddHelp(string header, params string[] lines)
        {
            FieldsPanel.Children.Add(SectionLabel(header));
            foreach (string line in lines)
            {
                var block = new TextBlock
                {
                    Text = "•  " + line,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 5, 0, 0)
                };
                block.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkBody");
                FieldsPanel.Children.Add(block);
            }
        }
    }

    /// <summary>
    /// Modal UI for the view model. ActsView uses only EditTable, where a null return means no
    /// change.
    /// </summary>
    public interface IActsDialogs
    {
        void Alert(string message, string header);
        bool Confirm(string message, string header);
        string Prompt(string message, string header, string current);
        bool EditSiteData(ActsDocumentModel document);
        string ShowIssues(ActsDocumentModel document, IList<ActIssue> issues);
        bool EditSheet(SketchModel sketch, bool hasCaption);
        IList<string[]> EditTable(ActFormTable definition, IList<string[]> rows);
        string AskExportPath(string title, string filter, string extension, string suggestedName);
        void OpenExportedFile(string path);
    }
}
