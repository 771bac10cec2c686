/*
 * Builds the WPF dialogs the acts application uses for alerts, export paths, site data and
 * participants, table rows, validation issues and sketch sheet size. Each custom dialog is
 * assembled in code: CreateWindow makes the frame, the content is built from text boxes, grids and
 * lists, and AddFooter adds buttons. The footer's apply callback checks the input and writes the
 * results before the dialog closes. Edits to a document or sketch are written into the passed
 * model inside that callback. The method then reports whether anything actually changed, so the
 * caller can tell a real edit from an OK that altered nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PECore;
using PEActs;
using PETheme.Controls;

namespace PEActsView
{
    /// <summary>Диалозите за приложението за актовете.</summary>
    public sealed class ActsWindowDialogs : IActsDialogs
    {
        public void Alert(string message, string header) { MessageDialog.Alert(message, header); }

        /// <summary>
        /// Only a true result from MessageDialog.Confirm counts as confirmation.
        /// </summary>
        public bool Confirm(string message, string header) { return MessageDialog.Confirm(message, header) == true; }

        public string Prompt(string message, string header, string current) { return MessageDialog.Prompt(message, header, current); }

        /// <summary>Диалог за запис с предложено име на файла, изчистено от недопустими знаци.</summary>
        public string AskExportPath(string title, string filter, string extension, string suggestedName)
        {
            // The file name is cleaned of characters not allowed in file names before the
            // extension is appended; DefaultExt takes the extension without its leading dot.
            var dialog = new Microsoft.Win32.SaveFileDialog {
                Title = title, Filter = filter,
                FileName = FileNameHelper.SanitizeFileName(suggestedName, "Актове") + extension,
                DefaultExt = extension.TrimStart('.'), AddExtension = true, OverwritePrompt = true,
            };
            // Cancel returns null; otherwise the chosen path goes through EnsureExtension with the
            // expected extension given as both the allowed list and the default.
            return dialog.ShowDialog() == true ? FileNameHelper.EnsureExtension(dialog.FileName, new[] { extension }, extension) : null;
        }

        /// <summary>Отваря изходния файл в асоциираната програма; грешка при стартирането се пропуска.</summary>
        public void OpenExportedFile(string path)
        {
            // Process.Start with UseShellExecute opens the file through its shell association; a
            // Win32Exception, such as when no program handles the file type, is swallowed.
            try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
            catch (System.ComponentModel.Win32Exception) { }
        }

        /// <summary>
        /// Makes the common dialog frame, centred on its owner with minimize and maximize hidden;
        /// width always comes from the caller and height is optional.
        /// </summary>
        private static DialogWindow CreateWindow(string header, string subtitle, string icon, double width, double height)
        {
            var window = new DialogWindow {
                Header = header, Subtitle = subtitle, IconKind = icon, Width = width,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                HideMinimizeButton = true, HideMaximizeButton = true,
            };
            // A positive height gives a resizable window of that height with a 520 by 360 minimum;
            // zero or less sizes the window to its content height and fixes its size, as EditSheet
            // does by passing 0.
            if (height > 0) { window.Height = height; window.MinWidth = 520; window.MinHeight = 360; }
            else { window.SizeToContent = SizeToContent.Height; window.ResizeMode = ResizeMode.NoResize; }
            // Without a visible main window the dialog gets no owner, so CenterOwner has nothing
            // to centre on.
            Window main = System.Windows.Application.Current != null ? System.Windows.Application.Current.MainWindow : null;
            if (main != null && main.IsVisible) window.Owner = main;
            return window;
        }

        /// <summary>
        /// Adds the button row. With an apply callback the dialog gets Отказ, which Escape also
        /// triggers and which closes with false. OK then runs apply and closes with true only if
        /// apply returns true, so apply can show an error and keep the dialog open. With no
        /// callback there is a single button that closes with true.
        /// </summary>
        private static void AddFooter(DialogWindow window, string okText, Func<bool> apply)
        {
            var footer = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            if (apply != null)
            {
                var cancel = new Button { Content = "Отказ", MinWidth = 90, IsCancel = true, Margin = new Thickness(0, 0, 8, 0) };
                cancel.Click += delegate { window.DialogResult = false; };
                footer.Children.Add(cancel);
            }
            // Enter triggers OK only in dialogs without an apply step; in edit dialogs Enter stays
            // with the focused text box or grid.
            var ok = new Button { Content = okText, MinWidth = 90, IsDefault = apply == null };
            ok.SetResourceReference(FrameworkElement.StyleProperty, "PE.Button.Primary");
            ok.Click += delegate { if (apply == null || apply()) window.DialogResult = true; };
            footer.Children.Add(ok);
            window.Footer = footer;
        }

        private static TextBlock Label(string text)
        {
            return new TextBlock { Text = text, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 5) };
        }

        private static TextBlock Muted(string text)
        {
            var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
            block.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            return block;
        }

        /// <summary>Ролите, срещани в образците.</summary>
        private static List<string> PersonRoles()
        {
            var result = new List<string>();
            foreach (ActForm form in ActForms.All)
                foreach (ActFormLine line in form.Lines)
                    foreach (ActFormSigner signer in line.Signers)
                    {
                        if (signer.Field.Length == 0) continue;
                        ActFormField field = form.Field(signer.Field);
                        if (field != null && !result.Contains(field.Name)) result.Add(field.Name);
                    }
            return result;
        }

        /// <summary>
        /// Returns true only when the user saved and at least one site value or the person list
        /// differs from what the document held; the document is updated in place during the apply
        /// step.
        /// </summary>
        public bool EditSiteData(ActsDocumentModel document)
        {
            DialogWindow window = CreateWindow("Строеж и участници", "Оттук новите актове взимат данните на строежа и имената на лицата", "apartment", 860, 680);

            // Обичайните полета и заварените в документа полета се сливат.
            var fields = ActsDocumentModel.KnownSiteFields.ToList();
            // Known fields come first in their fixed order, then any extra keys found in the
            // document, in document order, so every stored value can be edited.
            foreach (ActValueModel value in document.Site) if (!fields.Contains(value.Key)) fields.Add(value.Key);
            // Maps each field name to its box; the apply step reads the values back through it.
            var boxes = new Dictionary<string, TextBox>();

            var panel = new StackPanel { Margin = new Thickness(22, 8, 22, 8) };
            panel.Children.Add(new TextBlock { Text = "СТРОЕЖ", Margin = new Thickness(0, 6, 0, 0) });
            ((TextBlock)panel.Children[0]).SetResourceReference(FrameworkElement.StyleProperty, "PE.SectionLabel");

            foreach (string field in fields)
            {
                var row = new Grid { Margin = new Thickness(0, 6, 0, 0) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
                row.ColumnDefinitions.Add(new ColumnDefinition());
                var label = new TextBlock { Text = field, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 10, 0) };
                // Only the Строеж and Местонахождение boxes accept Enter for new lines; the other
                // boxes still wrap long text.
                var box = new TextBox { Text = ValueOf(document, field), TextWrapping = TextWrapping.Wrap, AcceptsReturn = field == "Строеж" || field == "Местонахождение", MinHeight = 32 };
                Grid.SetColumn(box, 1);
                row.Children.Add(label); row.Children.Add(box);
                panel.Children.Add(row);
                boxes[field] = box;
            }
            panel.Children.Add(Muted("Категорията (I - VI) определя задължителните образци по чл. 2, ал. 2."));

            var people = new TextBlock { Text = "ЛИЦА", Margin = new Thickness(0, 18, 0, 6) };
            people.SetResourceReference(FrameworkElement.StyleProperty, "PE.SectionLabel");
            panel.Children.Add(people);

            var rows = new System.Collections.ObjectModel.ObservableCollection<ActPersonRow>();
            // Rows are copied into ActPersonRow objects, so grid edits leave document.Persons
            // untouched until save.
            foreach (ActPersonModel person in document.Persons) rows.Add(new ActPersonRow { Role = person.Role, Name = person.Name, Note = person.Note });

            var roles = new System.Windows.Controls.ComboBox { MinWidth = 420, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 8) };
            // Index 0 is a placeholder prompt, not a role.
            roles.Items.Add("Добави лице с роля от образците…");
            foreach (string role in PersonRoles()) roles.Items.Add(role);
            roles.SelectedIndex = 0;
            roles.SelectionChanged += delegate {
                // Resetting SelectedIndex to 0 below raises this handler again; this guard makes
                // that second call do nothing.
                if (roles.SelectedIndex <= 0) return;
                string role = (string)roles.SelectedItem;
                // A role already present in a row is not added twice; a new row has only its role
                // filled in.
                if (!rows.Any(row => row.Role == role)) rows.Add(new ActPersonRow { Role = role });
                roles.SelectedIndex = 0;
            };
            panel.Children.Add(roles);

            var grid = ActsGrids.Create(canDeleteRows: true);
            grid.MinHeight = 180;
            grid.ItemsSource = rows;
            grid.Columns.Add(ActsGrids.TextColumn("Роля (име на поле в образците)", "Role", new DataGridLength(1.1, DataGridLengthUnitType.Star), false));
            grid.Columns.Add(ActsGrids.TextColumn("Име, длъжност", "Name", new DataGridLength(1.3, DataGridLengthUnitType.Star), false));
            grid.Columns.Add(ActsGrids.TextColumn("Бележка", "Note", new DataGridLength(0.6, DataGridLengthUnitType.Star), false));
            panel.Children.Add(grid);
            panel.Children.Add(Muted("Ролята е името на полето в образеца - например „Представител на строителя“. Избран ред се трие с Delete."));

            window.Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = panel };

            bool changed = false;
            AddFooter(window, "Запази", () =>
            {
                // Commits a cell or row still being edited; otherwise the last typed value would
                // be missing from rows.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                foreach (KeyValuePair<string, TextBox> pair in boxes)
                {
                    // Line breaks are normalised to a single newline and the ends are trimmed
                    // before comparing, so a value that differs only in CRLF or surrounding spaces
                    // counts as unchanged.
                    string text = pair.Value.Text.Replace("\r\n", "\n").Trim();
                    if (ValueOf(document, pair.Key) == text) continue;
                    // Clearing a field deletes its entry instead of storing an empty value.
                    if (text.Length == 0) document.Site.RemoveAll(x => x.Key == pair.Key);
                    else document.SetSiteValue(pair.Key, text);
                    changed = true;
                }
                // Rows with both role and name blank are dropped, such as the grid's empty new row
                // or a row that has only a note. The remaining rows are trimmed, with null read as
                // empty.
                var persons = rows.Where(x => !string.IsNullOrWhiteSpace(x.Role) || !string.IsNullOrWhiteSpace(x.Name))
                    .Select(x => new ActPersonModel { Role = (x.Role ?? string.Empty).Trim(), Name = (x.Name ?? string.Empty).Trim(), Note = (x.Note ?? string.Empty).Trim() }).ToList();
                // Lists are compared position by position, so reordering rows also counts as a
                // change and replaces document.Persons.
                bool same = persons.Count == document.Persons.Count;
                for (int i = 0; same && i < persons.Count; i++)
                    same = persons[i].Role == document.Persons[i].Role && persons[i].Name == document.Persons[i].Name && persons[i].Note == document.Persons[i].Note;
                if (!same) { document.Persons = persons; changed = true; }
                return true;
            });

            return window.ShowDialog() == true && changed;
        }

        /// <summary>
        /// Returns the value of the first site entry with that key, or empty when the key is absent
        /// or its value is null, so the change check treats a missing field and an empty one alike.
        /// </summary>
        private static string ValueOf(ActsDocumentModel document, string name)
        {
            foreach (ActValueModel value in document.Site) if (value.Key == name) return value.Value ?? string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Edits a copy of one table's rows; returns the new rows on save and null on cancel, and
        /// the passed list is never modified.
        /// </summary>
        public IList<string[]> EditTable(ActFormTable definition, IList<string[]> rows)
        {
            DialogWindow window = CreateWindow("Таблица „" + definition.Name + "“", "Колоните са тези от образеца", "table_rows", 980, 560);
            var items = new System.Collections.ObjectModel.ObservableCollection<ActGridRow>();
            foreach (string[] row in rows)
            {
                var item = new ActGridRow();
                // Each source row fills cells from the left; values beyond the ActGridRow cell
                // array are dropped and null cells become empty.
                for (int c = 0; c < row.Length && c < item.Cells.Length; c++) item.Cells[c] = row[c] ?? string.Empty;
                items.Add(item);
            }
            var grid = ActsGrids.Create(canDeleteRows: true);
            grid.Margin = new Thickness(18, 14, 18, 8);
            grid.ItemsSource = items;
            for (int i = 0; i < definition.Columns.Count; i++)
            {
                string column = definition.Columns[i];
                string low = column.ToLowerInvariant();
                // Columns whose header starts with № are number columns; they get a fixed 64 px
                // width when the table has more than three columns. All other
                // columns share the space by star weight: 3 for headers mentioning наименование or
                // конструкции, and 1 for the rest.
                bool narrow = low.StartsWith("№", StringComparison.Ordinal);
                int weight = low.Contains("наименование") || low.Contains("конструкции") ? 3 : 1;
                // The header breaks the line after each ": " and shortens "№ по ред" to "№"; each
                // column binds to its cell by index, so column 2 binds to Cells[2].
                grid.Columns.Add(ActsGrids.TextColumn(column.Replace(": ", ":\n").Replace("№ по ред", "№"), "Cells[" + i + "]",
                    narrow && definition.Columns.Count > 3 ? new DataGridLength(64) : new DataGridLength(weight, DataGridLengthUnitType.Star), false));
            }

            var panel = new DockPanel();
            var hint = Muted("Нов ред - в празния ред най-долу. Избран ред се трие с Delete (извън редакция на клетка).");
            hint.Margin = new Thickness(20, 0, 20, 12);
            // The hint is docked at the bottom before the grid is added, so the grid, as the last
            // child, fills the remaining space.
            DockPanel.SetDock(hint, Dock.Bottom);
            panel.Children.Add(hint);
            panel.Children.Add(grid);
            window.Content = panel;

            IList<string[]> result = null;
            AddFooter(window, "Запази", delegate
            {
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                // Each row is cut to the definition's column count and trimmed, and rows left
                // entirely empty are dropped. For example, with two columns the cells {" 5 ",
                // null, "x"} become {"5", ""}, and {" ", ""} is removed.
                result = items.Select(x => x.Cells.Take(definition.Columns.Count).Select(cell => (cell ?? string.Empty).Trim()).ToArray()).Where(x => x.Any(cell => cell.Length > 0)).ToList();
                return true;
            });
            return window.ShowDialog() == true ? result : null;
        }

        /// <summary>
        /// Lists the issues with an icon and message; double-clicking an issue tied to an act
        /// closes the dialog and returns that act's id, and any other way of closing returns null.
        /// </summary>
        public string ShowIssues(ActsDocumentModel document, IList<ActIssue> issues)
        {
            int errors = issues.Count(x => x.IsError);
            DialogWindow window = CreateWindow("Проверка на актовете",
                issues.Count == 0 ? "Няма забележки" : string.Format("{0} забележки, от тях {1} грешки - двоен клик отива на акта", issues.Count, errors),
                "fact_check", 820, 520);
            var list = new ListBox { Margin = new Thickness(14, 12, 14, 12), BorderThickness = new Thickness(0) };
            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
            foreach (ActIssue issue in issues)
            {
                // Tag carries the act id that the double-click handler reads back.
                var row = new DockPanel { Margin = new Thickness(2, 5, 2, 5), Tag = issue.ActId };
                var icon = new Icon { Kind = issue.IsError ? "error" : "warning", Size = 18, Margin = new Thickness(0, 1, 10, 0), VerticalAlignment = VerticalAlignment.Top };
                icon.SetResourceReference(Control.ForegroundProperty, issue.IsError ? "PE.Brush.Danger" : "PE.Brush.Warn");
                DockPanel.SetDock(icon, Dock.Left);
                row.Children.Add(icon);
                row.Children.Add(new TextBlock { Text = issue.Message, TextWrapping = TextWrapping.Wrap });
                list.Items.Add(row);
            }
            // With no issues a single untagged message is shown, and double-clicking it finds no
            // act id and does nothing.
            if (issues.Count == 0) list.Items.Add(new TextBlock { Text = "Актовете са попълнени, датите са в технологичния ред и задължителните образци са налице.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4, 8, 4, 8) });

            string target = null;
            list.MouseDoubleClick += delegate {
                var row = list.SelectedItem as FrameworkElement;
                string act = row != null ? row.Tag as string : null;
                if (string.IsNullOrEmpty(act)) return;
                target = act;
                window.DialogResult = true;
            };
            window.Content = list;
            AddFooter(window, "Затвори", null);
            window.ShowDialog();
            return target;
        }

        /// <summary>
        /// Edits the sheet size, the scale and, when hasCaption is set, the caption. The sketch is
        /// changed only after all input is valid, and the method returns true only if a value
        /// actually differs.
        /// </summary>
        public bool EditSheet(SketchModel sketch, bool hasCaption)
        {
            DialogWindow window = CreateWindow("Лист на скицата", "Размерът е в милиметри върху листа на акта", "crop_free", 460, 0);
            // Values are shown with the bg-BG culture and at most one decimal, so 12.5 appears as
            // "12,5"; TryNumber turns the comma back into a dot when reading.
            var invariant = CultureInfo.GetCultureInfo("bg-BG");
            var panel = new StackPanel { Margin = new Thickness(22, 10, 22, 18) };
            var caption = new TextBox { Text = sketch.Caption };
            if (hasCaption) { panel.Children.Add(Label("Надпис на приложението")); panel.Children.Add(caption); }
            var width = new TextBox { Text = sketch.Width.ToString("0.#", invariant) };
            var height = new TextBox { Text = sketch.Height.ToString("0.#", invariant) };
            // A scale of zero or less is shown as an empty box, meaning no scale.
            var scale = new TextBox { Text = sketch.Scale > 0 ? sketch.Scale.ToString("0.#", invariant) : string.Empty };
            panel.Children.Add(Label("Ширина, mm")); panel.Children.Add(width);
            panel.Children.Add(Muted("До 170 mm скицата се печата в естествен размер; по-широка се смалява до ширината на листа."));
            panel.Children.Add(Label("Височина, mm")); panel.Children.Add(height);
            panel.Children.Add(Label("Мащаб 1 :")); panel.Children.Add(scale);
            panel.Children.Add(Muted("С мащаб размерите сами показват дължината в метри (при 1:100 един сантиметър е един метър). Празно - окомерна скица: размерите показват само въведения си надпис."));
            window.Content = panel;

            bool changed = false;
            AddFooter(window, "Запази", () =>
            {
                double parsed;
                // Width and height must both parse and lie within 20 to 1000 mm inclusive; for
                // example, "15" or "1200" shows the message and keeps the dialog open.
                if (!TryNumber(width.Text, out parsed) || parsed < 20 || parsed > 1000 || !TryNumber(height.Text, out double h) || h < 20 || h > 1000)
                {
                    MessageDialog.Alert("Ширината и височината са числа между 20 и 1000 mm.", "Лист на скицата");
                    return false;
                }
                double sc = 0;
                // An empty scale leaves sc at 0, which is stored as no scale; a non-empty scale
                // must parse to a positive number.
                if (scale.Text.Trim().Length > 0 && (!TryNumber(scale.Text, out sc) || sc <= 0))
                {
                    MessageDialog.Alert("Мащабът е положително число - например 100 за М 1:100.", "Лист на скицата");
                    return false;
                }
                // Without a caption box the existing caption is kept as it is.
                string note = hasCaption ? caption.Text.Trim() : sketch.Caption;
                changed = parsed != sketch.Width || h != sketch.Height || sc != sketch.Scale || note != sketch.Caption;
                sketch.Width = parsed; sketch.Height = h; sketch.Scale = sc; sketch.Caption = note;
                return true;
            });
            return window.ShowDialog() == true && changed;
        }

        /// <summary>
        /// Accepts either a comma or a dot as the decimal separator by replacing commas with dots
        /// and parsing with the invariant culture, so " 12,5 " gives 12.5; null is read as empty
        /// and fails.
        /// </summary>
        private static bool TryNumber(string text, out double value)
        {
            return double.TryParse((text ?? string.Empty).Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
