/*
 * Builds every dialog of the detail editor in code. It covers sheet and title block, a single
 * view, layers, the materials table and the materials library picker. Shared helpers
 * (CreateWindow, AddFooter, Row, Box, Section, Muted, CreateGrid, TextColumn) assemble a window,
 * its labelled rows or grid, and a footer whose OK button runs an apply callback. Each Edit method
 * copies the model's values into controls or row objects and writes them back to the
 * DetailDocumentModel only inside that callback, so Cancel leaves the document as it was. Numbers
 * go out through Number with a comma and come back through TryNumber, which takes either
 * separator. The materials dialogs share DetailMaterialStore.Library with PickFromLibrary and
 * ExportCatalog, and call DetailMaterialStore.Save after each library change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Win32;
using PEDetail;

namespace PEDetailView
{
    /// <summary>
    /// Диалози на детайла - лист и антетка, изгледи, слоеве и материали.
    /// </summary>
    public static class DetailDialogs
    {
        /// <summary>Числата се въвеждат с запетая - "21,5" и "21.5" са едно и също - и се връщат със запетая.</summary>
        static readonly CultureInfo Bulgarian = CultureInfo.GetCultureInfo("bg-BG");

        /// <summary>
        /// Rounds to three decimals and drops trailing zeros, using the bg-BG comma: 21.5 gives
        /// "21,5", 12.3456 gives "12,346" and 5.0 gives "5". The format has no group separator, so
        /// 2000 stays "2000" and TryNumber can read every result back.
        /// </summary>
        public static string Number(double value)
        {
            return Math.Round(value, 3).ToString("0.###", Bulgarian);
        }

        public static bool TryNumber(string text, out double value)
        {
            // Null becomes empty, and every comma becomes a dot so the invariant parse sees one
            // separator. "21,5" and " 21.5 " both give 21.5, while "1,234.5" turns into "1.234.5"
            // and fails.
            string cleaned = (text ?? string.Empty).Trim().Replace(',', '.');
            // NumberStyles.Float allows surrounding spaces, a sign and an exponent but no
            // thousands separator. On failure value is 0, and each caller decides whether to keep
            // its old value or raise an alert.
            return double.TryParse(cleaned, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static void Alert(string message, string header)
        {
            PETheme.Controls.MessageDialog.Alert(message, header);
        }

        public static bool Confirm(string message, string header)
        {
            // Only an explicit true counts as yes; a false or null result from the message dialog
            // means no.
            return PETheme.Controls.MessageDialog.Confirm(message, header) == true;
        }

        public static string Prompt(string message, string header, string current)
        {
            return PETheme.Controls.MessageDialog.Prompt(message, header, current);
        }

        public static string AskExportPath(string title, string filter, string extension, string suggestedName)
        {
            // The suggested name runs through SanitizeFileName, with "Детайл" as its second
            // argument, before the extension is appended. DefaultExt takes the extension without
            // its leading dot, so ".pdf" becomes "pdf".
            var dialog = new SaveFileDialog
            {
                Title = title,
                Filter = filter,
                FileName = PECore.FileNameHelper.SanitizeFileName(suggestedName, "Детайл") + extension,
                DefaultExt = extension.TrimStart('.'),
                AddExtension = true,
                OverwritePrompt = true
            };
            // Cancelling or closing the save dialog returns null, which ExportCatalog treats as
            // nothing to do.
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            // The chosen path passes through EnsureExtension with the same extension given as the
            // only allowed one and as the default.
            return PECore.FileNameHelper.EnsureExtension(dialog.FileName, new[] { extension }, extension);
        }

        public static void OpenExportedFile(string path)
        {
            try
            {
                // With UseShellExecute, Process.Start goes through the shell, so the
                // file opens in the program associated with its type. Only Win32Exception is
                // caught; any other exception reaches the caller.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Win32Exception)
            {
                // Няма програма за този тип файлове - файлът остава записан.
            }
        }

        // -------- Общи заготовки --------

        static PETheme.Controls.DialogWindow CreateWindow(string header, string subtitle, string icon, double width, double height)
        {
            // Each window is centred on its owner without minimize or maximize buttons, and
            // callers show it with ShowDialog. Header, subtitle and icon name pass to the themed
            // DialogWindow as given.
            var window = new PETheme.Controls.DialogWindow
            {
                Header = header,
                Subtitle = subtitle,
                IconKind = icon,
                Width = width,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                HideMinimizeButton = true,
                HideMaximizeButton = true
            };
            // A positive height gives a fixed starting size that stays resizable down to 520 ×
            // 360. A height of 0 or less, as in AskText and EditView, sizes the window to its
            // content height and turns resizing off.
            if (height > 0)
            {
                window.Height = height;
                window.MinWidth = 520;
                window.MinHeight = 360;
            }
            else
            {
                window.SizeToContent = SizeToContent.Height;
                window.ResizeMode = ResizeMode.NoResize;
            }
            // The main window becomes the owner only when it is visible, because WPF throws when
            // the owner is a window that has not been shown. Without an owner the dialog still
            // opens, just not tied to the main window.
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
            }
            return window;
        }

        /// <summary>
        /// <paramref name="apply"/> връща false, ако полетата не са коректни - диалогът остава.
        /// </summary>
        static void AddFooter(PETheme.Controls.DialogWindow window, string okText, System.Func<bool> apply, UIElement left)
        {
            // Cancel and OK sit right-aligned; an optional left element, such as a row of extra
            // buttons, takes the left side.
            var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // IsCancel lets Esc close the dialog too, and the false DialogResult makes ShowDialog
            // return false.
            var cancel = new Button { Content = "Отказ", MinWidth = 90, IsCancel = true, Margin = new Thickness(0, 0, 8, 0) };
            cancel.Click += (sender, args) => { window.DialogResult = false; };
            actions.Children.Add(cancel);
            var ok = new Button { Content = okText, MinWidth = 90 };
            ok.SetResourceReference(FrameworkElement.StyleProperty, "PE.Button.Primary");
            // Setting DialogResult on a window opened with ShowDialog closes it, so the window
            // closes only when apply reports valid input. Apply shows its own alert before
            // returning false.
            ok.Click += (sender, args) =>
            {
                if (apply())
                {
                    window.DialogResult = true;
                }
            };
            actions.Children.Add(ok);

            // Without a left element the buttons form the whole footer.
            if (left == null)
            {
                window.Footer = actions;
                return;
            }
            // The actions are added first and docked right, so the left element, added last, fills
            // the remaining width through the DockPanel's last-child fill.
            var footer = new DockPanel();
            DockPanel.SetDock(actions, Dock.Right);
            footer.Children.Add(actions);
            footer.Children.Add(left);
            window.Footer = footer;
        }

        /// <summary>
        /// Section heading with 16 px of space above it, styled through the PE.SectionLabel
        /// resource.
        /// </summary>
        static TextBlock Section(string text)
        {
            var label = new TextBlock { Text = text, Margin = new Thickness(0, 16, 0, 4) };
            label.SetResourceReference(FrameworkElement.StyleProperty, "PE.SectionLabel");
            return label;
        }

        /// <summary>
        /// Wrapped hint text in the muted ink brush; a resource reference follows theme changes
        /// while the window is open.
        /// </summary>
        static TextBlock Muted(string text)
        {
            var info = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
            info.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            return info;
        }

        /// <summary>Ред "етикет - контрола"; връща контролата, за да се вземе стойността ѝ след диалога.</summary>
        static T Row<T>(Panel parent, string label, T control) where T : FrameworkElement
        {
            // The label column is a fixed 170 px and the control fills the rest, so the rows of
            // one dialog line up; a long label wraps instead of pushing the control aside.
            var grid = new Grid { Margin = new Thickness(0, 6, 0, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 10, 0) });
            Grid.SetColumn(control, 1);
            grid.Children.Add(control);
            parent.Children.Add(grid);
            return control;
        }

        static TextBox Box(string text)
        {
            // Null text becomes empty, so the Trim calls made on Text at save time get a string.
            return new TextBox { Text = text ?? string.Empty, MinHeight = 32 };
        }

        /// <summary>Многоредов текст - всеки ред е абзац.</summary>
        public static string AskText(string title, string current, bool multiline)
        {
            // A single line goes through the shared prompt, with the title plus a colon as its
            // message. Its return value, null or not, is passed on unchanged.
            if (!multiline)
            {
                return Prompt(title + ":", title, current ?? string.Empty);
            }
            var window = CreateWindow(title, "Всеки ред е нов абзац; абзац с „1. “ или „– “ се подравнява след номера", "notes", 640, 0);
            // The stored text uses "\n" for line breaks. It is widened to Environment.NewLine for
            // the TextBox and narrowed back on accept.
            var box = new TextBox
            {
                Text = (current ?? string.Empty).Replace("\n", Environment.NewLine),
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MinHeight = 220,
                MaxHeight = 420,
                Margin = new Thickness(22, 12, 22, 12)
            };
            window.Content = box;
            // Focus and selection wait for Loaded, because the box cannot take keyboard focus
            // before the window is shown.
            window.Loaded += (sender, args) => { box.Focus(); box.SelectAll(); };
            // result is set only by the OK callback, so Cancel or Esc returns null rather than the
            // edited text.
            string result = null;
            AddFooter(window, "Готово", () =>
            {
                // Example: "First\r\nSecond\r\n\r\n" is stored as "First\nSecond". Breaks are
                // normalized, and trailing blank lines and spaces are dropped.
                result = box.Text.Replace("\r\n", "\n").TrimEnd();
                return true;
            }, null);
            return window.ShowDialog() == true ? result : null;
        }

        // -------- Лист и размери --------

        public static bool EditSheet(DetailDocumentModel document)
        {
            // All controls start from the current sheet, units and legend. Nothing is written back
            // until the Save callback accepts the input, and the return value tells whether it
            // did.
            var sheet = document.Sheet;
            var window = CreateWindow("Лист и антетка", "Форматът на листа, данните в антетката и легендата", "description", 640, 700);
            var panel = new StackPanel { Margin = new Thickness(22, 4, 22, 14) };

            panel.Children.Add(Section("ЛИСТ"));
            var format = Row(panel, "Формат", new ComboBox());
            // Items are added in the order of DetailRules.Formats, so a combo index is also an
            // index into Formats. The Latin A is swapped for the Cyrillic letter only in the
            // displayed text.
            foreach (string name in DetailRules.Formats)
            {
                format.Items.Add(name.Replace('A', 'А'));
            }
            // The last item stands for a custom size; the code recognizes it by position
            // (Items.Count - 1), not by its text.
            format.Items.Add("Друг размер");
            // A format missing from the list gives IndexOf -1. Max turns that into 0 for a moment,
            // and the next check moves the selection to the custom item; for example, a sheet
            // whose Format is "Custom" opens on the last entry.
            format.SelectedIndex = Math.Max(0, System.Array.IndexOf(DetailRules.Formats, sheet.Format));
            if (System.Array.IndexOf(DetailRules.Formats, sheet.Format) < 0)
            {
                format.SelectedIndex = format.Items.Count - 1;
            }
            var orientation = Row(panel, "Ориентация", new ComboBox());
            orientation.Items.Add("Легнал");
            orientation.Items.Add("Изправен");
            // Index 0 is landscape and 1 is portrait; both the size preview and the Save callback
            // read it that way.
            orientation.SelectedIndex = sheet.IsLandscape ? 0 : 1;
            // The size box shows width and height with the same × separator the parser accepts,
            // for example "420 × 297".
            var size = Row(panel, "Размер, mm (ширина × височина)", Box(Number(sheet.Width) + " × " + Number(sheet.Height)));

            // For a named format the size box is disabled and refilled from a throwaway
            // DetailSheet that SetFormat fills, so the real sheet stays unchanged until Save. For
            // the custom item the box is enabled and keeps whatever was typed.
            System.Action updateSize = () =>
            {
                bool custom = format.SelectedIndex == format.Items.Count - 1;
                size.IsEnabled = custom;
                if (!custom)
                {
                    var preview = new DetailSheet();
                    DetailRules.SetFormat(preview, DetailRules.Formats[format.SelectedIndex], orientation.SelectedIndex == 0);
                    size.Text = Number(preview.Width) + " × " + Number(preview.Height);
                }
            };
            format.SelectionChanged += (sender, args) => updateSize();
            orientation.SelectionChanged += (sender, args) => updateSize();
            // Called once so the box's enabled state and text match the initial selection before
            // the window opens.
            updateSize();

            var frame = Row(panel, "Рамка", new CheckBox { Content = "Рамка на листа (20 mm отляво, 5 mm от другите страни)", IsChecked = sheet.Frame });
            var units = Row(panel, "Размерите са в", new ComboBox());
            units.Items.Add("милиметри");
            units.Items.Add("сантиметри");
            units.Items.Add("метри");
            // The item order (millimetres, centimetres, metres) must match the DetailUnits values,
            // because the enum is cast to this index here and back again at Save.
            units.SelectedIndex = (int)document.Units;

            panel.Children.Add(Section("АНТЕТКА"));
            var titleBlock = Row(panel, "Антетка", new CheckBox { Content = "Показва се долу вдясно", IsChecked = sheet.TitleBlock });
            var objectBox = Row(panel, "Обект", Box(sheet.Object));
            var drawing = Row(panel, "Чертеж", Box(sheet.Drawing));
            var subtitle = Row(panel, "Подзаглавие", Box(sheet.Subtitle));
            var part = Row(panel, "Част", Box(sheet.Part));
            var author = Row(panel, "Изработил", Box(sheet.Author));
            var date = Row(panel, "Дата", Box(sheet.Date));
            var number = Row(panel, "Чертеж №", Box(sheet.Number));
            panel.Children.Add(Muted("Мащабът и форматът в антетката се попълват сами от изгледите и от листа."));

            panel.Children.Add(Section("ЛЕГЕНДА"));
            var legend = Row(panel, "Легенда", new CheckBox { Content = "Показва се на листа", IsChecked = document.Legend.Visible });
            var legendTitle = Row(panel, "Заглавие", Box(document.Legend.Title));
            var legendWidth = Row(panel, "Ширина, mm", Box(Number(document.Legend.Width)));
            var usedOnly = Row(panel, "Позиции", new CheckBox { Content = "Само използваните в чертежа", IsChecked = document.Legend.UsedOnly });

            window.Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = panel };
            AddFooter(window, "Запази", () =>
            {
                // The custom size is parsed only when the last item is chosen; otherwise SetFormat
                // sets format, width and height from the list.
                if (format.SelectedIndex == format.Items.Count - 1)
                {
                    // Accepts the multiplication sign, x in either case including its Cyrillic
                    // lookalikes, or an asterisk. "210 × 297" splits into "210 " and " 297", which
                    // TryNumber trims to 210 and 297.
                    var parts = size.Text.Split(new[] { '×', 'x', 'х', 'X', 'Х', '*' }, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly two parts are needed, each from 50 to 2000 mm. "10 × 297", or "210"
                    // on its own, keeps the dialog open with the alert.
                    if (parts.Length != 2 || !TryNumber(parts[0], out double width) || !TryNumber(parts[1], out double height)
                        || width < 50 || height < 50 || width > 2000 || height > 2000)
                    {
                        Alert("Размерът на листа е „ширина × височина“ в милиметри, от 50 до 2000.", "Лист и антетка");
                        return false;
                    }
                    // The literal "Custom" is not in Formats, so the next opening of the dialog
                    // lands on the custom item again.
                    sheet.Format = "Custom";
                    sheet.Width = width;
                    sheet.Height = height;
                }
                else
                {
                    DetailRules.SetFormat(sheet, DetailRules.Formats[format.SelectedIndex], orientation.SelectedIndex == 0);
                }

                // An unreadable legend width, or one under 30 mm, leaves the previous width in
                // place without an alert.
                if (TryNumber(legendWidth.Text, out double lw) && lw >= 30)
                {
                    document.Legend.Width = lw;
                }
                sheet.Frame = frame.IsChecked == true;
                sheet.TitleBlock = titleBlock.IsChecked == true;
                // Text fields are trimmed, so spaces typed around a value are not stored.
                sheet.Object = objectBox.Text.Trim();
                sheet.Drawing = drawing.Text.Trim();
                sheet.Subtitle = subtitle.Text.Trim();
                sheet.Part = part.Text.Trim();
                sheet.Author = author.Text.Trim();
                sheet.Date = date.Text.Trim();
                sheet.Number = number.Text.Trim();
                // Max guards against SelectedIndex -1 by falling back to the first unit.
                document.Units = (DetailUnits)Math.Max(0, units.SelectedIndex);
                document.Legend.Visible = legend.IsChecked == true;
                document.Legend.Title = legendTitle.Text.Trim();
                document.Legend.UsedOnly = usedOnly.IsChecked == true;
                // sheet.Drawing already holds the new text at this point. So this fills an empty
                // title from the drawing name and leaves any other title unchanged.
                if (string.IsNullOrEmpty(document.Title) || document.Title == sheet.Drawing)
                {
                    document.Title = sheet.Drawing;
                }
                return true;
            }, null);
            return window.ShowDialog() == true;
        }

        // -------- Изглед --------

        public static bool EditView(DetailDocumentModel document, DetailView view)
        {
            // One dialog serves fragments and regular views. Fragments get a letter field and
            // other views a frame size field, and only the field that was created is read back at
            // Save.
            var window = CreateWindow(view.IsFragment ? "Фрагмент" : "Изглед", "Елементите са в истински размери; мащабът ги смалява върху листа", "tune", 560, 0);
            var panel = new StackPanel { Margin = new Thickness(22, 8, 22, 14) };
            var name = Row(panel, "Заглавие", Box(view.Name));
            var scale = Row(panel, "Мащаб 1 :", new ComboBox { IsEditable = true });
            // The preset scales are only suggestions: the combo is editable, and any number above
            // 0 and up to 10000 is accepted with a comma or a dot, for example "2,5" for 1:2.5.
            foreach (string item in new[] { "1", "2", "5", "10", "20", "25", "50", "100" })
            {
                scale.Items.Add(item);
            }
            // Number drops trailing zeros, so a scale of 5 shows as "5" and matches the preset
            // item.
            scale.Text = Number(view.Scale);
            var showTitle = Row(panel, "Заглавие над изгледа", new CheckBox { Content = "Показва се със мащаба", IsChecked = view.ShowTitle });
            var x = Row(panel, "Начало по X, mm от левия край", Box(Number(view.X)));
            var y = Row(panel, "Начало по Y, mm от горния край", Box(Number(view.Y)));
            TextBox label = null;
            TextBox size = null;
            if (view.IsFragment)
            {
                label = Row(panel, "Буква на фрагмента", Box(view.Label));
            }
            else
            {
                // A view without a frame shows an empty box; otherwise the box shows the frame
                // width and height with the × separator.
                size = Row(panel, "Размер на площта, mm върху листа (ширина × височина)", Box(view.HasFrame ? Number(view.FrameWidth) + " × " + Number(view.FrameHeight) : string.Empty));
            }
            if (size != null)
            {
                panel.Children.Add(Muted("Празен размер - площта е колкото съдържанието си. Със зададен размер каквото е извън рамката не се чертае."));
            }
            panel.Children.Add(Muted("Изгледът се мести и с мишката - влачи се заглавието му; с Alt се мести само заглавието."));
            window.Content = panel;
            AddFooter(window, "Запази", () =>
            {
                // The scale is the only field that always blocks saving when invalid. An
                // unreadable X or Y below keeps the view's previous position.
                if (!TryNumber(scale.Text, out double scaleValue) || scaleValue <= 0 || scaleValue > 10000)
                {
                    Alert("Мащабът е число - например 5 за М 1:5.", "Изглед");
                    return false;
                }
                view.Name = name.Text.Trim();
                view.Scale = scaleValue;
                view.ShowTitle = showTitle.IsChecked == true;
                if (TryNumber(x.Text, out double px))
                {
                    view.X = px;
                }
                if (TryNumber(y.Text, out double py))
                {
                    view.Y = py;
                }
                if (label != null)
                {
                    view.Label = label.Text.Trim();
                }
                if (size != null)
                {
                    // Same separators as the sheet size in EditSheet.
                    var parts = size.Text.Split(new[] { '×', 'x', 'х', 'X', 'Х', '*' }, StringSplitOptions.RemoveEmptyEntries);
                    // An empty box removes the frame through ClearViewFrame.
                    if (size.Text.Trim().Length == 0)
                    {
                        DetailRules.ClearViewFrame(view);
                    }
                    else if (parts.Length == 2 && TryNumber(parts[0], out double w) && TryNumber(parts[1], out double h) && w >= 10 && h >= 10)
                    {
                        // A view that had no frame gets FrameX and FrameY set to -4 before the
                        // size is applied. An existing frame keeps its origin and only changes
                        // size; each side must be at least 10 mm, for example "180 × 120".
                        if (!view.HasFrame)
                        {
                            view.FrameX = view.FrameY = -4;
                        }
                        view.FrameWidth = w;
                        view.FrameHeight = h;
                    }
                    else
                    {
                        // Anything else, such as a single number or a side under 10, keeps the
                        // dialog open; Number formats the minimum the same way as the other
                        // values.
                        Alert("Размерът на площта е „ширина × височина“ в милиметри върху листа - например 180 × 120; най-малко " + Number(10) + ".", "Изглед");
                        return false;
                    }
                }
                return true;
            }, null);
            return window.ShowDialog() == true;
        }

        // -------- Слоеве на чертежа --------

        public static bool EditLayers(DetailDocumentModel document)
        {
            // Layers are edited as LayerRow copies in an ObservableCollection; document.Layers is
            // replaced as a whole only when Save succeeds.
            var window = CreateWindow("Слоеве на чертежа", "Групи елементи, които се показват, скриват, заключват и печатат заедно", "layers", 760, 560);
            var rows = new ObservableCollection<LayerRow>();
            foreach (DetailLayer layer in document.Layers)
            {
                // Count is the number of shapes on the layer when the dialog opens, stored as
                // text. It is not refreshed while editing, and rows added in the grid start with
                // no Id or Count.
                rows.Add(new LayerRow { Id = layer.Id, Name = layer.Name, Visible = layer.Visible, Locked = layer.Locked, Print = layer.Print, Count = DetailRules.ShapesOnLayer(document, layer).Count.ToString() });
            }
            var grid = CreateGrid();
            // Single selection, because Up and Down move one row at a time.
            grid.SelectionMode = DataGridSelectionMode.Single;
            grid.ItemsSource = rows;
            grid.Columns.Add(TextColumn("Слой", "Name", new DataGridLength(1, DataGridLengthUnitType.Star)));

            // The check box styles build on the application's implicit CheckBox style when one is
            // found, so the columns keep the theme look; otherwise plain styles are used.
            var displayChecks = Application.Current?.TryFindResource(typeof(CheckBox)) as Style;
            var boolCheckStyle = displayChecks == null ? new Style(typeof(CheckBox)) : new Style(typeof(CheckBox), displayChecks);
            var boolEditStyle = displayChecks == null ? new Style(typeof(CheckBox)) : new Style(typeof(CheckBox), displayChecks);
            foreach (var style in new[] { boolCheckStyle, boolEditStyle })
            {
                style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
                style.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            }
            // The display style ignores clicks and focus, so a click reaches the cell, which
            // switches to the editing check box that is actually toggled.
            boolCheckStyle.Setters.Add(new Setter(UIElement.IsHitTestVisibleProperty, false));
            boolCheckStyle.Setters.Add(new Setter(UIElement.FocusableProperty, false));
            foreach (var item in new[]
            {
                new[] { "Вижда се", "Visible" },
                new[] { "Заключен", "Locked" },
                new[] { "Печата се", "Print" }
            })
            {
                // Each pair is a header and a LayerRow property. PropertyChanged updates the row
                // as soon as a box is toggled, without waiting for the row to commit.
                grid.Columns.Add(new DataGridCheckBoxColumn
                {
                    ElementStyle = boolCheckStyle,
                    EditingElementStyle = boolEditStyle,
                    Header = item[0],
                    Binding = new Binding(item[1]) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                    Width = new DataGridLength(104)
                });
            }
            // Count is shown for information and never written back.
            var countColumn = TextColumn("Елементи", "Count", new DataGridLength(96));
            countColumn.IsReadOnly = true;
            grid.Columns.Add(countColumn);

            var body = new DockPanel { Margin = new Thickness(22, 10, 22, 12) };
            var hint = Muted("Нов слой се добавя в празния ред най-долу; избран ред се трие с Delete - елементите му минават в първия слой. Слой, който не се печата, се вижда само на екрана (помощни линии).");
            DockPanel.SetDock(hint, Dock.Bottom);
            body.Children.Add(hint);
            body.Children.Add(grid);
            window.Content = body;

            var left = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
            var up = new Button { Content = "Нагоре", Margin = new Thickness(0, 0, 8, 0) };
            var down = new Button { Content = "Надолу" };
            // delta is -1 for Up and +1 for Down. A move past either end, or with no LayerRow
            // selected (such as the empty new-row line), does nothing; for example, moving the
            // last of three rows down gives target 3, which equals Count.
            System.Action<int> move = delta =>
            {
                // Pending edits are committed first, because the grid's collection view rejects
                // changes to the collection while a row is being edited or added.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                var selected = grid.SelectedItem as LayerRow;
                int index = selected == null ? -1 : rows.IndexOf(selected);
                int target = index + delta;
                if (index < 0 || target < 0 || target >= rows.Count)
                {
                    return;
                }
                rows.Move(index, target);
                // Reselecting keeps the moved row selected, so repeated clicks keep moving the
                // same row.
                grid.SelectedItem = selected;
            };
            up.Click += (sender, args) => move(-1);
            down.Click += (sender, args) => move(1);
            left.Children.Add(up);
            left.Children.Add(down);

            AddFooter(window, "Запази", () =>
            {
                // Commits the edit in progress, so text still in a cell editor reaches its row;
                // those cells update only on LostFocus.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                // Rows with a blank name are dropped, which is also how an added but unnamed row
                // disappears; grid order becomes layer order.
                var kept = rows.Where(row => !string.IsNullOrWhiteSpace(row.Name)).ToList();
                if (kept.Count == 0)
                {
                    Alert("Чертежът трябва да има поне един слой.", "Слоеве на чертежа");
                    return false;
                }
                // AssignLayers runs once with the old layer list still on the document, and once
                // more after the new list is in place.
                DetailRules.AssignLayers(document);
                var layers = new List<DetailLayer>();
                var usedIds = new HashSet<string>();
                foreach (LayerRow row in kept)
                {
                    // A new row, or a later row repeating an Id already used, gets a fresh NewId.
                    // If two rows carry the same Id, the first keeps it and the second gets a new
                    // one.
                    string id = string.IsNullOrEmpty(row.Id) || usedIds.Contains(row.Id) ? DetailRules.NewId() : row.Id;
                    usedIds.Add(id);
                    layers.Add(new DetailLayer { Id = id, Name = row.Name.Trim(), Visible = row.Visible, Locked = row.Locked, Print = row.Print });
                }
                // The new list goes on the document before the name loop, so UniqueLayerName
                // receives a document holding the new layers, with each layer itself as the third
                // argument.
                document.Layers = layers;
                foreach (DetailLayer layer in layers)
                {
                    layer.Name = DetailRules.UniqueLayerName(document, layer.Name, layer);
                }
                DetailRules.AssignLayers(document);
                return true;
            }, left);
            return window.ShowDialog() == true;
        }

        // -------- Таблици --------

        static PETheme.Controls.PEDataGrid CreateGrid()
        {
            // Users add rows through the empty line at the bottom and delete selected rows with
            // Delete. Sorting and column reordering are off, so the displayed order is the
            // collection order the dialogs save.
            var grid = new PETheme.Controls.PEDataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = true,
                CanUserDeleteRows = true,
                CanUserReorderColumns = false,
                CanUserSortColumns = false,
                CanUserResizeRows = false,
                SelectionMode = DataGridSelectionMode.Extended,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                MinRowHeight = 34
            };
            // The corner radius is set through the theme's attached property rather than on the
            // grid itself.
            PETheme.Controls.Ui.SetCornerRadius(grid, new CornerRadius(10));
            return grid;
        }

        /// <summary>
        /// Both the display and the editing style wrap text, so a long value makes the row taller
        /// instead of being cut.
        /// </summary>
        static DataGridTextColumn TextColumn(string header, string path, DataGridLength width)
        {
            var display = new Style(typeof(TextBlock));
            display.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            display.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            display.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(8, 6, 8, 6)));
            var editing = new Style(typeof(TextBox));
            editing.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
            editing.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            editing.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(3, 2, 3, 2)));
            editing.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(5, 4, 5, 4)));
            editing.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 28d));
            // The LostFocus trigger means a typed value reaches the row only when the editor loses
            // focus or the row is committed. That is why each button handler and Save call
            // CommitEdit first.
            return new DataGridTextColumn
            {
                Header = header,
                Binding = new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
                Width = width,
                MinWidth = 44,
                ElementStyle = display,
                EditingElementStyle = editing
            };
        }

        // -------- Материали --------

        static string ColorOrEmpty(string text)
        {
            // A blank cell gives an empty string, which the materials table uses for no colour;
            // any other text goes through SketchColors.Normalize with an empty fallback.
            text = (text ?? string.Empty).Trim();
            return text.Length == 0 ? string.Empty : PEActs.SketchColors.Normalize(text, string.Empty);
        }

        /// <summary>
        /// Turns a material into grid text. A Number of 0 or less and a Thickness of 0 or less
        /// become empty cells, the pattern is shown by its NameOf name, and decimals use Number, so
        /// a Weight of 0.25 shows as "0,25".
        /// </summary>
        static MaterialRow RowOf(DetailMaterial material)
        {
            return new MaterialRow
            {
                Id = material.Id,
                Number = material.Number > 0 ? material.Number.ToString() : string.Empty,
                Name = material.Name,
                Category = material.Category,
                Description = material.Description,
                Fill = material.Fill,
                Pattern = DetailPatterns.NameOf(material.Pattern),
                PatternColor = material.PatternColor,
                PatternScale = Number(material.PatternScale),
                Weight = Number(material.Weight),
                Thickness = material.Thickness > 0 ? Number(material.Thickness) : string.Empty
            };
        }

        static DetailMaterial MaterialOf(MaterialRow row, DetailMaterial source)
        {
            // Starts from a clone of source, or of a new material when source is null, and
            // overwrites only the fields the grid edits; every other field comes from that clone.
            var material = (source ?? new DetailMaterial()).Clone();
            material.Id = row.Id ?? string.Empty;
            // Anything that is not a whole positive number becomes 0: "3" stays 3, while "", "3a"
            // and "-2" all give 0, which RowOf shows as an empty cell.
            material.Number = int.TryParse((row.Number ?? string.Empty).Trim(), out int number) && number > 0 ? number : 0;
            material.Name = (row.Name ?? string.Empty).Trim();
            material.Category = (row.Category ?? string.Empty).Trim();
            material.Description = (row.Description ?? string.Empty).Trim();
            // A row with only legend text still gets a name, copied from the description.
            if (material.Name.Length == 0)
            {
                material.Name = material.Description;
            }
            material.Fill = ColorOrEmpty(row.Fill);
            material.PatternColor = ColorOrEmpty(row.PatternColor);
            // The pattern is looked up by its display name; a name that matches nothing gives the
            // default value of DetailPatterns.All's element type.
            material.Pattern = DetailPatterns.All.FirstOrDefault(pattern => DetailPatterns.NameOf(pattern) == row.Pattern);
            // Fallbacks for unreadable or out-of-range text: PatternScale is 1 when not above 0,
            // Weight is 0.25 when negative, and Thickness is 0 when not above 0. For example,
            // "0,35" in the Weight cell gives 0.35.
            material.PatternScale = TryNumber(row.PatternScale, out double value) && value > 0 ? value : 1;
            material.Weight = TryNumber(row.Weight, out value) && value >= 0 ? value : 0.25;
            material.Thickness = TryNumber(row.Thickness, out value) && value > 0 ? value : 0;
            return material;
        }

        /// <summary>
        /// Works like EditLayers: MaterialRow copies sit in an ObservableCollection and are rebuilt
        /// into document.Materials only on Save. The extra buttons read from or write to the shared
        /// library.
        /// </summary>
        public static bool EditMaterials(DetailDocumentModel document)
        {
            var window = CreateWindow("Материали и позиции", "Материалите на този детайл - дават запълването и шарката на слоя и номера му в легендата", "palette", 1240, 720);
            var rows = new ObservableCollection<MaterialRow>();
            foreach (DetailMaterial material in document.Materials)
            {
                rows.Add(RowOf(material));
            }
            var grid = CreateGrid();
            grid.ItemsSource = rows;
            grid.Columns.Add(TextColumn("№", "Number", new DataGridLength(52)));
            grid.Columns.Add(TextColumn("Име", "Name", new DataGridLength(1, DataGridLengthUnitType.Star)));
            grid.Columns.Add(TextColumn("Текст в легендата (празно - името)", "Description", new DataGridLength(1.5, DataGridLengthUnitType.Star)));
            grid.Columns.Add(TextColumn("Запълване", "Fill", new DataGridLength(92)));

            // In display mode the pattern combo ignores clicks and has no border or background, so
            // it reads like plain text until the cell enters edit mode.
            var patternStyle = new Style(typeof(ComboBox));
            patternStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            patternStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(8, 0, 8, 0)));
            patternStyle.Setters.Add(new Setter(UIElement.IsHitTestVisibleProperty, false));
            patternStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            patternStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            // ItemsSource is the list of pattern names. SelectedItemBinding writes the chosen name
            // into the row's Pattern text, which MaterialOf turns back into a pattern.
            grid.Columns.Add(new DataGridComboBoxColumn
            {
                Header = "Шарка",
                ElementStyle = patternStyle,
                ItemsSource = DetailPatterns.All.Select(pattern => DetailPatterns.NameOf(pattern)).ToList(),
                SelectedItemBinding = new Binding("Pattern") { Mode = BindingMode.TwoWay },
                Width = new DataGridLength(170)
            });
            grid.Columns.Add(TextColumn("Цвят на шарката", "PatternColor", new DataGridLength(92)));
            grid.Columns.Add(TextColumn("Гъстота", "PatternScale", new DataGridLength(70)));
            grid.Columns.Add(TextColumn("Линия, mm", "Weight", new DataGridLength(74)));
            grid.Columns.Add(TextColumn("Дебелина на слоя, mm", "Thickness", new DataGridLength(96)));
            grid.Columns.Add(TextColumn("Категория в базата", "Category", new DataGridLength(150)));

            var body = new DockPanel { Margin = new Thickness(22, 10, 22, 12) };
            var hint = Muted("Цветовете са „#RRGGBB“ (например #E2E2E2); празно - без запълване. Ред с номер влиза в легендата; ред без запълване и шарка е само позиция (воронка, дюбел). Нов материал се добавя в празния ред най-долу, избран ред се трие с Delete. „Запази в базата“ прави избраните редове достъпни във всички детайли.");
            DockPanel.SetDock(hint, Dock.Bottom);
            body.Children.Add(hint);
            body.Children.Add(grid);
            window.Content = body;

            var left = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
            var fromLibrary = new Button { Content = "Добави от базата…", Margin = new Thickness(0, 0, 8, 0) };
            var toLibrary = new Button { Content = "Запази в базата", Margin = new Thickness(0, 0, 8, 0) };
            var renumber = new Button { Content = "Номерирай наново" };
            left.Children.Add(fromLibrary);
            left.Children.Add(toLibrary);
            left.Children.Add(renumber);

            fromLibrary.Click += (sender, args) =>
            {
                // Commits any edit before rows can be added, because the grid rejects collection
                // changes during an edit.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                // The current Ids, including nulls from rows never saved, only mark entries as
                // already in the detail inside the picker. A null result means the picker was
                // cancelled.
                var picked = PickFromLibrary(rows.Select(row => row.Id).ToList());
                if (picked == null)
                {
                    return;
                }
                foreach (DetailMaterial material in picked)
                {
                    // Entries whose Id is already in the grid are skipped, so picking the same
                    // material twice adds it once; the rest pass through
                    // DetailMaterialLibrary.ForDocument before becoming rows.
                    if (!rows.Any(row => row.Id == material.Id))
                    {
                        rows.Add(RowOf(DetailMaterialLibrary.ForDocument(material)));
                    }
                }
            };

            toLibrary.Click += (sender, args) =>
            {
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                // Only selected rows with a non-blank name go to the library; the new-row
                // placeholder is not a MaterialRow and drops out through OfType.
                var selected = grid.SelectedItems.OfType<MaterialRow>().Where(row => !string.IsNullOrWhiteSpace(row.Name)).ToList();
                if (selected.Count == 0)
                {
                    Alert("Изберете редовете с материалите, които да се запишат в общата база.", "Запази в базата");
                    return;
                }
                var library = DetailMaterialStore.Library;
                int stored = 0;
                int unchanged = 0;
                foreach (MaterialRow row in selected)
                {
                    // A row without an Id gets one now and keeps it, so the library entry and the
                    // row share that Id when the dialog is saved later.
                    if (string.IsNullOrEmpty(row.Id))
                    {
                        row.Id = DetailRules.NewId();
                    }
                    // The document's material with this Id is preferred as the clone source, then
                    // the library entry with the same Id.
                    var material = MaterialOf(row, document.FindMaterial(row.Id) ?? library.Find(row.Id));
                    // Differs decides whether storing would change the library; rows that would
                    // not change it are only counted for the message.
                    if (!library.Differs(material))
                    {
                        unchanged++;
                    }
                    else
                    {
                        // The category returned by Store is written back to the row, so the grid
                        // shows what the library recorded.
                        row.Category = library.Store(material).Category;
                        stored++;
                    }
                }
                // Refresh redraws the cells so new Ids and categories show in the grid.
                grid.Items.Refresh();
                string note = unchanged > 0 ? "\nБез промяна спрямо базата: " + unchanged + "." : string.Empty;
                // With nothing stored there is nothing to save. For example, two selected rows
                // both matching the library give the already-there message plus the note with 2.
                if (stored == 0)
                {
                    Alert("Избраните материали вече са в базата в същия вид." + note, "Запази в базата");
                    return;
                }
                // Save returns null on success and error text otherwise; the alert then shows the
                // store's file path and that text.
                string error = DetailMaterialStore.Save();
                if (error != null)
                {
                    Alert("Базата с материали не може да бъде записана:\n" + DetailMaterialStore.FilePath + "\n\n" + error, "Запази в базата");
                    return;
                }
                Alert("Записани в базата: " + stored + ". Ще са налични във всеки нов детайл и в „Добави от базата“." + note, "Запази в базата");
            };

            renumber.Click += (sender, args) =>
            {
                // Rows with a positive whole number are sorted by it and renumbered 1, 2, 3 in
                // that order. OrderBy is stable, so equal numbers keep their grid order, and rows
                // without a number stay without one. For example, 3, 7, blank, 3 become 1, 3,
                // blank, 2.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                int next = 1;
                // int.Parse cannot fail here because the Where clause has already parsed each
                // Number; ToList fixes the order before any Number changes.
                foreach (MaterialRow row in rows.Where(item => int.TryParse(item.Number, out int parsed) && parsed > 0).OrderBy(item => int.Parse(item.Number)).ToList())
                {
                    row.Number = (next++).ToString();
                }
                grid.Items.Refresh();
            };

            AddFooter(window, "Запази", () =>
            {
                // Commits the open cell first so its text is part of the saved list.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                var materials = new List<DetailMaterial>();
                var ids = new HashSet<string>();
                var library = DetailMaterialStore.Library;
                foreach (MaterialRow row in rows)
                {
                    // A row with neither name nor description counts as empty and is dropped. A
                    // row with only a description is kept, and MaterialOf copies the description
                    // into the name.
                    if (string.IsNullOrWhiteSpace(row.Name) && string.IsNullOrWhiteSpace(row.Description))
                    {
                        continue;
                    }
                    // The same clone source order as in the library button: document first, then
                    // library. A row added from the picker, not yet in the document, is therefore
                    // cloned from its library entry.
                    var material = MaterialOf(row, document.FindMaterial(row.Id) ?? library.Find(row.Id));
                    // Empty or repeated Ids get a fresh NewId, and the first row with a given Id
                    // keeps it, so shapes that used that Id stay on that row's material.
                    if (string.IsNullOrEmpty(material.Id) || ids.Contains(material.Id))
                    {
                        material.Id = DetailRules.NewId();
                    }
                    ids.Add(material.Id);
                    materials.Add(material);
                }
                // Елементите с премахнат материал остават без материал.
                foreach (DetailView view in document.Views)
                {
                    foreach (DetailShape shape in view.Shapes)
                    {
                        if (shape.Material.Length > 0 && !ids.Contains(shape.Material))
                        {
                            shape.Material = string.Empty;
                        }
                    }
                }
                document.Materials = materials;
                return true;
            }, left);
            return window.ShowDialog() == true;
        }

        /// <summary>
        /// Returns the chosen library materials, or null when the dialog is cancelled. inDocument
        /// may be null and is used only to mark entries already in the detail.
        /// </summary>
        public static List<DetailMaterial> PickFromLibrary(ICollection<string> inDocument)
        {
            var library = DetailMaterialStore.Library;
            var window = CreateWindow("База с материали", "Вграденият каталог и собствените ви материали - общи за всички детайли", "database", 1120, 720);
            // Two columns: the category list at 300 px on the left, and on the right the search
            // box docked above the material list.
            var layout = new Grid { Margin = new Thickness(22, 10, 22, 12) };
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            var categories = new ListBox { Margin = new Thickness(0, 0, 14, 0) };
            var search = new TextBox { MinHeight = 34, Margin = new Thickness(0, 0, 0, 10) };
            var list = new ListBox { SelectionMode = SelectionMode.Extended };
            var right = new DockPanel();
            PETheme.Controls.Ui.SetPlaceholder(search, "Търсене по име, категория или шарка");
            // Horizontal scrolling is off so long names are cut with an ellipsis instead of
            // widening the lists.
            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
            ScrollViewer.SetHorizontalScrollBarVisibility(categories, ScrollBarVisibility.Disabled);
            DockPanel.SetDock(search, Dock.Top);
            right.Children.Add(search);
            right.Children.Add(list);
            Grid.SetColumn(right, 1);
            layout.Children.Add(categories);
            layout.Children.Add(right);
            window.Content = layout;

            // Rebuilds the category list while keeping the selected category, identified by its
            // Tag. An empty Tag means all materials, "*" means own materials only, and anything
            // else is a category name.
            System.Action fillCategories = () =>
            {
                var current = categories.SelectedItem as ListBoxItem;
                string tag = current == null ? string.Empty : (string)current.Tag;
                categories.Items.Clear();
                categories.Items.Add(new ListBoxItem { Content = "Всички материали  (" + library.All().Count + ")", Tag = string.Empty });
                // The own-only entry appears only while the library has own materials. After the
                // last one is deleted its Tag no longer matches anything, and the selection falls
                // back to the first item.
                if (library.Own.Count > 0)
                {
                    categories.Items.Add(new ListBoxItem { Content = "Само моите  (" + library.Own.Count + ")", Tag = "*" });
                }
                foreach (string category in library.Categories())
                {
                    // Each count comes from a search with no text, so it counts the whole category
                    // whatever is typed in the search box.
                    categories.Items.Add(new ListBoxItem { Content = category + "  (" + library.Search(null, category).Count + ")", Tag = category });
                }
                foreach (ListBoxItem item in categories.Items)
                {
                    if ((string)item.Tag == tag)
                    {
                        categories.SelectedItem = item;
                    }
                }
                if (categories.SelectedItem == null)
                {
                    categories.SelectedIndex = 0;
                }
            };

            // Rebuilds the material list from the search text and the selected category. For the
            // own-only entry the search spans all categories, and entries that are not own are
            // then skipped.
            System.Action fillList = () =>
            {
                var current = categories.SelectedItem as ListBoxItem;
                string tag = current == null ? string.Empty : (string)current.Tag;
                var found = library.Search(search.Text, tag == "*" ? null : tag);
                list.Items.Clear();
                foreach (DetailMaterial material in found)
                {
                    bool own = library.IsOwn(material.Id);
                    if (tag == "*" && !own)
                    {
                        continue;
                    }
                    var entry = new DockPanel { Margin = new Thickness(2, 5, 2, 5) };
                    var swatch = new MaterialSwatch(material, 72, 28) { Margin = new Thickness(0, 0, 12, 0) };
                    var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                    var title = new TextBlock { Text = material.Name, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
                    var details = new TextBlock
                    {
                        Text = DetailMaterialLibrary.CategoryOf(material) + "  ·  " + DetailPatterns.NameOf(material.Pattern)
                            + (material.Thickness > 0 ? "  ·  " + Number(material.Thickness) + " mm" : string.Empty),
                        FontSize = 12,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };
                    details.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
                    texts.Children.Add(title);
                    texts.Children.Add(details);
                    // Own entries get "моя", entries whose Id is in inDocument get "в детайла",
                    // and the two are joined by a dot when both apply; with neither, no badge is
                    // added.
                    string badge = (own ? "моя" : string.Empty)
                        + (inDocument != null && inDocument.Contains(material.Id) ? (own ? "  ·  " : string.Empty) + "в детайла" : string.Empty);
                    if (badge.Length > 0)
                    {
                        var mark = new TextBlock { Text = badge, FontSize = 12, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 6, 0) };
                        mark.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Primary");
                        // The badge is docked right and added before the swatch and texts: a
                        // DockPanel places children in order, and the last one, the texts, fills
                        // what is left.
                        DockPanel.SetDock(mark, Dock.Right);
                        entry.Children.Add(mark);
                    }
                    entry.Children.Add(swatch);
                    entry.Children.Add(texts);
                    // Tag holds the material itself, which the delete, selection and accept
                    // handlers read back.
                    list.Items.Add(new ListBoxItem { Content = entry, Tag = material, HorizontalContentAlignment = HorizontalAlignment.Stretch });
                }
            };

            // Both handlers are attached before fillCategories runs, so the first selection made
            // there also fills the list; typing refilters on every change of the text.
            categories.SelectionChanged += (sender, args) => fillList();
            search.TextChanged += (sender, args) => fillList();
            fillCategories();
            window.Loaded += (sender, args) => { search.Focus(); };

            var left = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
            var remove = new Button { Content = "Изтрий от базата", Margin = new Thickness(0, 0, 8, 0), IsEnabled = false };
            var catalog = new Button { Content = "Каталог в PDF" };
            left.Children.Add(remove);
            left.Children.Add(catalog);

            list.SelectionChanged += (sender, args) =>
            {
                // Delete is enabled only while at least one selected entry is an own material.
                remove.IsEnabled = list.SelectedItems.OfType<ListBoxItem>().Any(item => library.IsOwn(((DetailMaterial)item.Tag).Id));
            };
            remove.Click += (sender, args) =>
            {
                var ownSelected = list.SelectedItems.OfType<ListBoxItem>()
                    .Select(item => (DetailMaterial)item.Tag)
                    .Where(material => library.IsOwn(material.Id))
                    .ToList();
                // Catalog entries in the selection are ignored; nothing is removed unless at least
                // one own entry is selected and the user confirms.
                if (ownSelected.Count == 0 || !Confirm("Избраните собствени материали (" + ownSelected.Count + ") ще бъдат изтрити от базата. Променените материали от каталога се връщат към вградения си вид. Детайлите, които вече ги ползват, не се променят.", "Изтриване от базата"))
                {
                    return;
                }
                foreach (DetailMaterial material in ownSelected)
                {
                    // RemoveOwn is called for each own entry, followed by a single Save for all of
                    // them.
                    library.RemoveOwn(material.Id);
                }
                // A failed save is reported, but the lists are still rebuilt from the library in
                // memory, which RemoveOwn has already changed.
                string error = DetailMaterialStore.Save();
                if (error != null)
                {
                    Alert("Базата с материали не може да бъде записана:\n" + DetailMaterialStore.FilePath + "\n\n" + error, "Изтриване от базата");
                }
                // Categories are rebuilt first so counts and the own-only entry match, then the
                // list is refilled explicitly.
                fillCategories();
                fillList();
            };
            catalog.Click += (sender, args) => ExportCatalog();

            List<DetailMaterial> result = null;
            System.Func<bool> accept = () =>
            {
                // An empty selection keeps the dialog open with an alert. The selected objects are
                // the same ones held in the items' Tags, so Contains below matches each chosen
                // entry exactly once.
                var selected = list.SelectedItems.OfType<ListBoxItem>().Select(item => (DetailMaterial)item.Tag).ToList();
                if (selected.Count == 0)
                {
                    Alert("Изберете материал от списъка - с Ctrl или Shift се избират няколко.", "База с материали");
                    return false;
                }
                // Редът е този от списъка, а не редът на избиране.
                result = list.Items.OfType<ListBoxItem>()
                    .Select(item => (DetailMaterial)item.Tag)
                    .Where(material => selected.Contains(material))
                    .ToList();
                return true;
            };
            // A double-click accepts the current selection and closes the window, like the OK
            // button; with nothing selected it does nothing.
            list.MouseDoubleClick += (sender, args) =>
            {
                if (list.SelectedItem != null && accept())
                {
                    window.DialogResult = true;
                }
            };
            // accept is the OK callback too, so both ways fill result before the window closes.
            AddFooter(window, "Добави в детайла", accept, left);
            return window.ShowDialog() == true ? result : null;
        }

        public static void ExportCatalog()
        {
            // A cancelled save dialog ends the export with nothing written.
            string path = AskExportPath("Каталог с материали", "PDF документ (*.pdf)|*.pdf", ".pdf", "Каталог с материали");
            if (path == null)
            {
                return;
            }
            try
            {
                // The whole current library is turned into sheets by DetailCatalogSheets.Build and
                // written with the regular and bold PDF fonts.
                DetailPdfExport.Save(path, DetailCatalogSheets.Build(DetailMaterialStore.Library), PEExport.Pdf.PdfFonts.Regular, PEExport.Pdf.PdfFonts.Bold, "Каталог с материали");
            }
            catch (IOException ex)
            {
                // I/O and access errors are reported with the path, and the file is not opened;
                // any other exception reaches the caller.
                Alert("Файлът не може да бъде записан:\n" + path + "\n\n" + ex.Message, "Каталог с материали");
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                Alert("Файлът не може да бъде записан:\n" + path + "\n\n" + ex.Message, "Каталог с материали");
                return;
            }
            // Reached only after the write succeeded, so the PDF opens in its associated viewer
            // when one exists.
            OpenExportedFile(path);
        }
    }
}
