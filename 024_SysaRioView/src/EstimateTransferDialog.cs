/*
 * Shows a modal preview of the quantity rows from one or more transfers and returns whether the
 * user confirmed adding them. Confirm is the entry point: it rejects a prompt with no non-empty
 * transfer, builds the dialog through Create, centres it on a loaded owner or on the screen, and
 * returns true only when the confirm button was pressed. The constructor filters the transfers
 * once and passes that same list to the subtitle, the flattened line list and the grid's column
 * choices, so all three describe the same rows. Notes above the grid say where the rows go and
 * list replaced or skipped rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SysaRio;
using PETheme;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>Preview and confirmation before adding transferred rows to the bill.</summary>
    public class EstimateTransferDialog : DialogWindow
    {
        /// <summary>
        /// Display lines built once in the constructor; the grid binds to this same list and tests
        /// read it through LinesForTests.
        /// </summary>
        private readonly List<Line> _lines;

        private EstimateTransferDialog(EstimateTransferPrompt prompt)
        {
            // Null transfers and transfers without rows are dropped, so every count below refers
            // only to rows that will be shown; e.g. transfers with 3, 0 and 2 rows leave two
            // transfers and rows = 5.
            var transfers = prompt.Transfers.Where(x => x != null && x.Rows.Count > 0).ToList();
            var rows = transfers.Sum(x => x.Rows.Count);

            // The waiting case, where no estimate is open, changes the header, the first note and
            // the confirm button's label.
            Header = prompt.IsWaiting ? "Редове за сметката" : "Добавяне в сметката";
            Subtitle = Describe(transfers, rows);
            IconKind = "playlist_add";
            Width = 920;
            Height = 620;
            MinWidth = 560;
            MinHeight = 360;
            // Manual sizing keeps the fixed 920×620 start size instead of growing to fit the grid,
            // so a long list scrolls inside the grid.
            ResizeMode = ResizeMode.CanResize;
            SizeToContent = SizeToContent.Manual;
            HideMaximizeButton = false;

            _lines = Lines(transfers);
            var body = new DockPanel
            {
                Margin = new Thickness(22, 16, 22, 18),
                LastChildFill = true
            };
            var status = new StackPanel();
            // The first note is always present and informational; the waiting text repeats the
            // total row count, the other text names prompt.Target.
            status.Children.Add(Note(false, prompt.IsWaiting
                ? "Сметката не е отворена - редовете ще чакат в програмата. Щом отворите или създадете сметка, над таблицата ѝ излиза лента „Чакат " + EstimateTransfer.RowsText(rows) + "…“ и от нея ги поставяте в избрания клон (една стъпка в „Назад“)."
                : "Ще се добавят " + prompt.Target + ". Всички редове са една стъпка в „Назад“ (Ctrl+Z)."));
            // The replacement note appears only for waiting rows and only when some waiting rows
            // are actually replaced.
            if (prompt.IsWaiting && prompt.ReplacedRows > 0)
                status.Children.Add(Note(false, "Заменят чакащите " + EstimateTransfer.RowsText(prompt.ReplacedRows) + " от същия файл - количествата са преизчислени."));
            if (prompt.Skipped.Count > 0)
            {
                // At most five skipped entries are listed; the count is compared with the five
                // taken before the extra line is added, so 8 skipped gives five bullets and one
                // saying 3 more.
                var lines = prompt.Skipped.Take(5).Select(x => "• " + x).ToList();
                if (prompt.Skipped.Count > lines.Count) lines.Add("• и още " + (prompt.Skipped.Count - lines.Count));
                // Singular or plural wording is chosen by whether exactly one row is skipped.
                status.Children.Add(Note(true,
                    (prompt.Skipped.Count == 1 ? "1 ред с грешка в заявката не се прехвърля:" : prompt.Skipped.Count + " реда с грешка в заявката не се прехвърлят:") + "\n" + string.Join("\n", lines)));
            }
            // The status stack docks to the top, and the grid, added last, fills the remaining
            // space because LastChildFill is true.
            DockPanel.SetDock(status, Dock.Top);
            body.Children.Add(status);
            // The source column appears only when rows come from more than one transfer, and the
            // section column only when some transfer has sections.
            body.Children.Add(CreateGrid(_lines, transfers.Count > 1, transfers.Any(x => x.Sections.Count > 0)));
            Content = body;

            var cancel = new Button
            {
                Content = "Откажи",
                MinWidth = 110,
                Margin = new Thickness(0, 0, 8, 0),
                IsCancel = true
            };
            AutomationProperties.SetName(cancel, "Откажи");
            // Setting DialogResult closes the modal window and becomes the value ShowDialog
            // returns in Confirm; IsCancel also lets Escape act like this button.
            cancel.Click += (_, __) => DialogResult = false;
            var confirm = new Button
            {
                Content = prompt.IsWaiting ? "Запази за сметката" : "Добави в сметката",
                MinWidth = 160,
                IsDefault = true
            };
            confirm.SetResourceReference(StyleProperty, "PE.Button.Primary");
            Ui.SetIcon(confirm, "playlist_add");
            // The automation name follows the button's visible text, so it matches the waiting or
            // non-waiting label.
            AutomationProperties.SetName(confirm, (string)confirm.Content);
            confirm.Click += (_, __) => DialogResult = true;
            var footer = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            footer.Children.Add(cancel);
            footer.Children.Add(confirm);
            Footer = footer;
            // Focus is moved only after the window has loaded, since controls in a window that is
            // not yet shown cannot take keyboard focus.
            Loaded += (_, __) => confirm.Focus();
        }

        internal IList<Line> LinesForTests { get { return _lines; } }

        public static bool Confirm(Window owner, EstimateTransferPrompt prompt)
        {
            // Returns false without showing anything when the prompt is null or every transfer is
            // null or empty, the same test the constructor filters by, so the dialog never opens
            // with an empty grid.
            if (prompt == null || prompt.Transfers.All(x => x == null || x.Rows.Count == 0)) return false;
            var dialog = Create(prompt);
            // An owner that is null or not yet loaded is not assigned; the dialog then centres on
            // the screen instead.
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Closing the window without pressing a button leaves a null result, which counts as
            // false.
            return dialog.ShowDialog().GetValueOrDefault();
        }

        internal static EstimateTransferDialog Create(EstimateTransferPrompt prompt)
        {
            return new EstimateTransferDialog(prompt);
        }

        private static string Describe(IList<EstimateTransfer> transfers, int rows)
        {
            // One source gets a subtitle with its origin text and its creation time relative to
            // now; several sources get only the total and the number of sources, e.g. 5 rows from
            // 2 sources.
            if (transfers.Count == 1)
                return EstimateTransfer.RowsText(rows) + " " + transfers[0].FromText + " · " + EstimateTransfer.WhenText(transfers[0].Created, DateTime.Now);
            return EstimateTransfer.RowsText(rows) + " от " + transfers.Count + " източника";
        }

        /// <summary>
        /// Lines keep transfer order, then row order within each transfer; null text fields become
        /// empty strings, and script-kind sources show their name inside quotes while others use it
        /// as it is.
        /// </summary>
        private static List<Line> Lines(IEnumerable<EstimateTransfer> transfers)
        {
            var result = new List<Line>();
            foreach (var transfer in transfers)
            {
                foreach (var row in transfer.Rows)
                {
                    // Line breaks in the note become spaces, with CRLF first reduced to LF so a
                    // pair yields one space rather than two, then the ends are trimmed, keeping
                    // each note on one grid row.
                    result.Add(new Line
                    {
                        Source = transfer.Kind == EstimateTransferKind.Plugin ? "скрипт „" + transfer.Source + "“" : transfer.Source,
                        Section = row.Section ?? string.Empty,
                        Code = row.Code ?? string.Empty,
                        Name = row.Name ?? string.Empty,
                        Unit = row.Unit ?? string.Empty,
                        Quantity = ScriptFormat.Number(row.Quantity),
                        Note = (row.Note ?? string.Empty).Replace("\r\n", "\n").Replace('\n', ' ').Trim()
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Editing, adding, deleting, sorting and column reordering are all disabled, so the grid
        /// shows the rows exactly in the order Lines produced them.
        /// </summary>
        private static FrameworkElement CreateGrid(List<Line> lines, bool showSource, bool showSection)
        {
            var grid = new PEDataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserReorderColumns = false,
                CanUserSortColumns = false,
                SelectionMode = DataGridSelectionMode.Single,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                Margin = new Thickness(0, 4, 0, 0),
                ItemsSource = lines
            };
            AutomationProperties.SetName(grid, "Редовете за сметката");
            if (showSource) grid.Columns.Add(Column("Източник", "Source", false, 110, 1));
            if (showSection) grid.Columns.Add(Column("Раздел (клон)", "Section", false, 120, 1.3));
            grid.Columns.Add(Column("Код", "Code", false, 50, 0));
            grid.Columns.Add(Column("Наименование", "Name", false, 180, 3));
            grid.Columns.Add(Column("Мярка", "Unit", false, 55, 0));
            grid.Columns.Add(Column("Количество", "Quantity", true, 80, 0));
            grid.Columns.Add(Column("Бележка", "Note", false, 120, 2));
            return grid;
        }

        /// <summary>
        /// A star value above zero shares spare width in proportion, e.g. Name at 3 gets three
        /// times the share of Source at 1, while zero sizes the column to its content; cell text is
        /// trimmed with an ellipsis, takes its margin from the CellPadding value on the text block
        /// itself, is right-aligned for numeric columns, and shows its full value as a tooltip
        /// bound to the same path.
        /// </summary>
        internal static DataGridTextColumn Column(string header, string path, bool numeric, double minWidth, double star)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
            style.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            style.Setters.Add(new Setter(MarginProperty, new Binding { Path = new PropertyPath(PEDataGrid.CellPaddingProperty), RelativeSource = RelativeSource.Self }));
            if (numeric) style.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right));
            style.Setters.Add(new Setter(ToolTipProperty, new Binding(path)));
            return new DataGridTextColumn
            {
                Header = header,
                Binding = new Binding(path) { Mode = BindingMode.OneWay },
                ElementStyle = style,
                MinWidth = minWidth,
                Width = star > 0 ? new DataGridLength(star, DataGridLengthUnitType.Star) : new DataGridLength(1, DataGridLengthUnitType.Auto)
            };
        }

        /// <summary>
        /// Builds a rounded box with an icon docked left and wrapping text filling the rest;
        /// brushes come from resource references, so they follow theme changes, except the info
        /// border, which has a fixed colour.
        /// </summary>
        internal static FrameworkElement Note(bool warning, string text)
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 0, 0, 10),
                BorderThickness = new Thickness(1)
            };
            var icon = new Icon
            {
                Size = 18,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Kind = warning ? "warning" : "info"
            };
            var label = new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20
            };
            label.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Ink");
            if (warning)
            {
                icon.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, "PE.Brush.Warn");
                border.SetResourceReference(Border.BackgroundProperty, "PE.Brush.WarnBack");
                border.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.WarnBorder");
            }
            else
            {
                icon.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, "PE.Brush.Primary");
                border.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Selected");
                border.BorderBrush = new SolidColorBrush(Color.FromRgb(199, 219, 242));
            }
            var grid = new DockPanel();
            DockPanel.SetDock(icon, Dock.Left);
            grid.Children.Add(icon);
            grid.Children.Add(label);
            border.Child = grid;
            return border;
        }

        /// <summary>
        /// Display-only row whose properties all hold text, including Quantity, which is already
        /// formatted by ScriptFormat.Number.
        /// </summary>
        public sealed class Line
        {
            public string Source { get; set; }
            public string Section { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public string Unit { get; set; }
            public string Quantity { get; set; }
            public string Note { get; set; }
        }
    }
}
