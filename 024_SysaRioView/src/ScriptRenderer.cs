/*
 * Turns a tree of script UI elements into WPF controls and keeps input controls alive across
 * repeated renders. Render walks the root, and RenderElement dispatches each element by its
 * runtime type to a builder; containers, columns, sections and tabs call back into RenderElement
 * for their children. Sections, tabs and unnamed widgets get keys from Occurrence, which numbers
 * repeated names within one render, so the state dictionaries find the same entries on the next
 * redraw. Widgets are cached in _widgets: CreateWidget builds them once, and UpdateWidget later
 * refreshes them with _updating raised so that programmatic writes are not reported back as user
 * changes. User edits, button clicks and table double-clicks leave the renderer only through the
 * ValueChanged, ButtonPressed and SourceRequested events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using SysaRio;
using Microsoft.Win32;
using PETheme.Controls;

namespace SysaRioView {
    // Рисува дървото от UiRoot в WPF. Пази състоянията по ключа на елемента:
    //  - секция - свита/разтворена;
    //  - раздел - текущият избран;
    //  - приспособление - изгражда се веднъж и после само се обновява, за да не губи
    //    фокус докато пишеш.
    public sealed class ScriptRenderer {
        /// <summary>
        /// Raised with the widget key and the new value when the user commits a change; handlers
        /// that write it check _updating first, so writes made by UpdateWidget do not raise it.
        /// </summary>
        public event EventHandler<ScriptValueEventArgs> ValueChanged;
        /// <summary>
        /// Raised with the widget key when a widget of a kind not listed in CreateWidget, which is
        /// built as a button, is clicked.
        /// </summary>
        public event EventHandler<ScriptButtonEventArgs> ButtonPressed;
        /// <summary>
        /// Raised when a table row that has a source is double-clicked; it carries that row's
        /// source and the table's SourceTable.
        /// </summary>
        public event EventHandler<ScriptSourceEventArgs> SourceRequested;

        /// <summary>
        /// Cache of built widgets by key. An entry survives a render only if its key is used again,
        /// so its controls, typed text and keyboard focus are reused instead of rebuilt.
        /// </summary>
        readonly Dictionary<string, WidgetEntry> _widgets = new Dictionary<string, WidgetEntry>(StringComparer.Ordinal);
        /// <summary>
        /// Open state of each section by occurrence key. It is written only when the user toggles a
        /// section, so an untouched section follows the script's IsOpen on every render.
        /// </summary>
        readonly Dictionary<string, bool> _sectionStates = new Dictionary<string, bool>(StringComparer.Ordinal);
        /// <summary>
        /// Selected tab index per tab group. The key is built from the group's joined tab titles
        /// plus an occurrence number.
        /// </summary>
        readonly Dictionary<string, int> _tabStates = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Keys touched during the current render. Render replaces it at the start and uses it at
        /// the end to drop widget entries whose keys were not used.
        /// </summary>
        HashSet<string> _usedWidgets = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Per-render count of how often each base name has been seen; Occurrence reads and
        /// increments it to make repeated titles unique.
        /// </summary>
        Dictionary<string, int> _occurrences = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// True only while UpdateWidget writes values into controls. Change handlers check it so
        /// that those writes are not reported as user input.
        /// </summary>
        bool _updating;
        /// <summary>
        /// Last folder picked in a file or folder dialog. It is static, so every renderer instance
        /// shares it as the fallback start folder.
        /// </summary>
        static string _lastFolder;

        /// <summary>
        /// Builds a new vertical page panel from the root. A null root gives an empty panel, and in
        /// that case every cached widget is dropped at the end because none was used.
        /// </summary>
        public FrameworkElement Render(UiRoot root) {
            // Both per-render sets are reset here so keys repeat across renders: the first section
            // titled A is always "р:A" and the second "р:A#2".
            _usedWidgets = new HashSet<string>(StringComparer.Ordinal);
            _occurrences = new Dictionary<string, int>(StringComparer.Ordinal);
            var panel = Stack();
            if (root != null) {
                // Add skips the null that RenderElement returns for element types it does not
                // know.
                foreach (var child in root.Children) Add(panel, RenderElement(child));
            }
            // Изчезналите приспособления се махат заедно с елементите си.
            foreach (var key in _widgets.Keys.Where(x => !_usedWidgets.Contains(x)).ToList()) _widgets.Remove(key);
            return panel;
        }

        // Елементът във фокус и елементът за фокусиране надживяват обновяването.
        public string FocusedKey {
            // Scans the cached widgets and returns the key of the first one whose input holds
            // keyboard focus, or null. Because reused widgets keep their keys, a caller can read
            // this before Render and pass it to RestoreFocus afterwards.
            get {
                foreach (var pair in _widgets) {
                    if (pair.Value.Input != null && pair.Value.Input.IsKeyboardFocusWithin) {
                        return pair.Key;
                    }
                }
                return null;
            }
        }

        public void RestoreFocus(string key) {
            WidgetEntry entry;
            // Focus moves only if the key is known, the input exists and the input is not already
            // focused, so a box that was reused with its focus intact is left alone.
            if (key != null && _widgets.TryGetValue(key, out entry) && entry.Input != null && !entry.Input.IsKeyboardFocusWithin) {
                entry.Input.Focus();
            }
        }

        /// <summary>
        /// Returns the cached input for a key, or null for a null or unknown key. For file and
        /// folder widgets this is the read-only path box, not the buttons.
        /// </summary>
        public Control FindInput(string key) {
            WidgetEntry entry;
            if (key == null || !_widgets.TryGetValue(key, out entry)) return null;
            return entry.Input;
        }

        /// <summary>
        /// The type tests run in a fixed order and UiContainer is tested last, so any specific kind
        /// that derives from it still gets its own builder. Unknown types return null.
        /// </summary>
        private FrameworkElement RenderElement(UiElement element) {
            var text = element as UiText;
            if (text != null) return Text(text);
            var bullets = element as UiBulletList;
            if (bullets != null) return Bullets(bullets);
            var pairs = element as UiKeyValues;
            if (pairs != null) return KeyValues(pairs);
            var metric = element as UiMetric;
            if (metric != null) return Metric(metric);
            var table = element as UiTable;
            if (table != null) return Table(table);
            var chart = element as UiChart;
            // Charts and SVG images are built by other classes; the chart gets its own outer
            // margin here.
            if (chart != null) return new ScriptChart(chart) { Margin = new Thickness(0, 4, 0, 16) };
            var svg = element as UiSvg;
            if (svg != null) return ScriptSvg.Create(svg.Image);
            var message = element as UiMessage;
            if (message != null) return Message(message.Kind, message.Text);
            if (element is UiDivider) {
                // A divider is a 1-pixel border whose colour comes from the theme resource.
                var line = new Border { Height = 1, Margin = new Thickness(0, 6, 0, 16) };
                line.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Divider");
                return line;
            }
            var columns = element as UiColumns;
            if (columns != null) return Columns(columns);
            var section = element as UiSection;
            if (section != null) return Section(section);
            var tabs = element as UiTabs;
            if (tabs != null) return Tabs(tabs);
            var widget = element as UiWidget;
            if (widget != null) return Widget(widget);
            var error = element as UiError;
            // An error element reuses the error-styled message box with the error's message.
            if (error != null) return Message(MessageKind.Error, error.Message);
            var container = element as UiContainer;
            // Any other container simply stacks its children vertically.
            if (container != null) {
                var panel = Stack();
                foreach (var child in container.Children) Add(panel, RenderElement(child));
                return panel;
            }
            return null;
        }

        /// <summary>
        /// Chooses one of three styles from the text's kind, and a null text shows as empty.
        /// </summary>
        private static FrameworkElement Text(UiText text) {
            var block = new TextBlock {
                Text = text.Text ?? string.Empty,
                TextWrapping = TextWrapping.Wrap
            };
            if (text.Kind == UiTextKind.Heading) {
                // The values set directly below are local values, which take precedence over the
                // same properties set by the referenced style.
                block.SetResourceReference(FrameworkElement.StyleProperty, "PE.Heading");
                block.FontSize = 20;
                block.Margin = new Thickness(0, 0, 0, 12);
            } else if (text.Kind == UiTextKind.SectionHeading) {
                block.FontSize = 15;
                block.FontWeight = FontWeights.SemiBold;
                block.Margin = new Thickness(0, 6, 0, 8);
                block.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Ink");
            } else {
                block.Margin = new Thickness(0, 0, 0, 10);
                block.LineHeight = 20;
                block.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkBody");
            }
            return block;
        }

        /// <summary>
        /// Each item row docks a fixed 16-pixel dot on the left, so the wrapped lines of a long
        /// item stay indented past the dot. A null item shows as empty text.
        /// </summary>
        private static FrameworkElement Bullets(UiBulletList list) {
            var panel = new StackPanel { Margin = new Thickness(2, 0, 0, 10) };
            foreach (var item in list.Items) {
                var row = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
                var dot = new TextBlock { Text = "•", Width = 16, FontWeight = FontWeights.Bold };
                dot.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Primary");
                DockPanel.SetDock(dot, Dock.Left);
                row.Children.Add(dot);
                row.Children.Add(new TextBlock { Text = item ?? string.Empty, TextWrapping = TextWrapping.Wrap });
                panel.Children.Add(row);
            }
            return panel;
        }

        /// <summary>
        /// Builds a two-column grid: keys are auto-sized and muted, and values take the remaining
        /// width and wrap. The number of rows follows Keys.
        /// </summary>
        private static FrameworkElement KeyValues(UiKeyValues values) {
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (var i = 0; i < values.Keys.Count; i++) {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var key = new TextBlock { Text = values.Keys[i], Margin = new Thickness(0, 2, 18, 2) };
                var value = new TextBlock {
                    Text = i < values.Values.Count ? values.Values[i] : string.Empty,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 2, 0, 2)
                };
                key.SetResourceReference(FrameworkElement.StyleProperty, "PE.Muted");
                Grid.SetRow(key, i);
                Grid.SetRow(value, i);
                Grid.SetColumn(value, 1);
                grid.Children.Add(key);
                grid.Children.Add(value);
            }
            return grid;
        }

        /// <summary>
        /// Builds a card with a muted, ellipsis-trimmed label above a large value followed by a
        /// unit; null parts show as empty.
        /// </summary>
        private static FrameworkElement Metric(UiMetric metric) {
            var card = new Border();
            card.SetResourceReference(FrameworkElement.StyleProperty, "PE.Card");
            card.Padding = new Thickness(16, 12, 16, 14);
            card.Margin = new Thickness(0, 0, 0, 12);
            var label = new TextBlock { Text = metric.Label ?? string.Empty, TextTrimming = TextTrimming.CharacterEllipsis };
            label.SetResourceReference(FrameworkElement.StyleProperty, "PE.Muted");
            var value = new TextBlock {
                Text = metric.ValueText ?? string.Empty,
                FontSize = 26,
                FontWeight = FontWeights.SemiBold
            };
            value.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Ink");
            // The unit is bottom-aligned with a 5-pixel bottom margin so it sits near the baseline
            // of the larger value text.
            var unit = new TextBlock {
                Text = metric.Unit ?? string.Empty,
                Margin = new Thickness(6, 0, 0, 5),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            unit.SetResourceReference(FrameworkElement.StyleProperty, "PE.Muted");
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            row.Children.Add(value);
            row.Children.Add(unit);
            var stack = new StackPanel();
            stack.Children.Add(label);
            stack.Children.Add(row);
            card.Child = stack;
            return card;
        }

        // Таблица: числовите колони са подравнени вдясно и с автоматична ширина.
        // Сортира се копие на редовете, а двойното щракване иска източника на реда.
        private FrameworkElement Table(UiTable table) {
            // The grid is read-only and selects one full row at a time. MaxHeight caps it at 440
            // pixels, so long tables scroll inside it.
            var grid = new PEDataGrid {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserReorderColumns = false,
                SelectionMode = DataGridSelectionMode.Single,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                MaxHeight = 440,
                Margin = new Thickness(0, 0, 0, 14)
            };
            for (var i = 0; i < table.Columns.Count; i++) {
                var index = i;
                // A column is numeric when at least one row holds a double in it and every row
                // holds a double, null or nothing at that index. For example, 1.5, null, 3 is
                // numeric; 1.5 and "x" is not; an all-null column is not, because Any fails.
                var numeric = table.Rows.Any(x => index < x.Length && x[index] is double)
                    && table.Rows.All(x => index >= x.Length || x[index] == null || x[index] is double);
                grid.Columns.Add(new DataGridTextColumn {
                    Header = table.Columns[i],
                    Binding = new Binding("[" + i.ToString(CultureInfo.InvariantCulture) + "]") {
                        Mode = BindingMode.OneWay, Converter = CellConverter.Instance
                    },
                    SortMemberPath = i.ToString(CultureInfo.InvariantCulture),
                    ElementStyle = CellStyle(numeric),
                    Width = numeric ? new DataGridLength(1, DataGridLengthUnitType.Auto) : new DataGridLength(1, DataGridLengthUnitType.Star),
                    MinWidth = numeric ? 70 : 110
                });
            }
            var rows = new List<ScriptTableRow>();
            for (var i = 0; i < table.Rows.Count; i++) {
                // Sources are paired with rows by index. Rows past the end of Sources get a null
                // source and cannot be opened.
                rows.Add(new ScriptTableRow(table.Rows[i], i < table.Sources.Count ? table.Sources[i] : null));
            }
            grid.ItemsSource = rows;
            // Every header click goes to SortTable, which replaces the grid's built-in sorting.
            grid.Sorting += (sender, e) => SortTable(grid, rows, e);
            grid.MouseDoubleClick += (sender, e) => {
                // Acts on the selected row, and does nothing when no row is selected, the row has
                // no source or nobody is subscribed.
                var selected = grid.SelectedItem as ScriptTableRow;
                var handler = SourceRequested;
                if (selected != null && selected.Source != null && handler != null) {
                    handler(this, new ScriptSourceEventArgs(selected.Source, table.SourceTable));
                }
            };
            return grid;
        }

        // Сортирането подрежда копие на редовете (същите обекти в друг ред) и
        // сменя посоката при всяко щракване.
        private static void SortTable(DataGrid grid, List<ScriptTableRow> rows, DataGridSortingEventArgs e) {
            // Marking the event handled stops the DataGrid from applying its own sort on top of
            // this one.
            e.Handled = true;
            int index;
            // A column whose SortMemberPath is not an integer is left unsorted.
            if (!int.TryParse(e.Column.SortMemberPath, NumberStyles.Integer, CultureInfo.InvariantCulture, out index)) return;
            // Ascending flips to descending, and descending or none becomes ascending, so the
            // first click on a column sorts it ascending.
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            // The captured rows list keeps its original order, and every click sorts a new copy of
            // it.
            var sorted = rows.ToList();
            sorted.Sort((left, right) => {
                var comparison = ScriptFormat.Compare(left[index], right[index]);
                // For descending order the comparison result is negated instead of sorting twice.
                return direction == ListSortDirection.Descending ? -comparison : comparison;
            });
            // The sort arrow is cleared on every other column so that only the clicked column
            // shows one.
            foreach (var column in grid.Columns) {
                if (!ReferenceEquals(column, e.Column)) column.SortDirection = null;
            }
            grid.ItemsSource = sorted;
            e.Column.SortDirection = direction;
        }

        /// <summary>
        /// Builds the cell text style: vertically centred and trimmed with an ellipsis. The margin
        /// is bound on the TextBlock itself to PEDataGrid.CellPaddingProperty, and numeric columns
        /// are also right-aligned.
        /// </summary>
        private static Style CellStyle(bool numeric) {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            style.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty,
                new Binding { Path = new PropertyPath(PEDataGrid.CellPaddingProperty), RelativeSource = RelativeSource.Self }));
            if (numeric) style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right));
            return style;
        }

        /// <summary>
        /// Builds a rounded box with an icon docked on the left and wrapping text that fills the
        /// rest. The kind chooses the icon and colours, and any kind that is not listed falls
        /// through to the info style.
        /// </summary>
        private static FrameworkElement Message(MessageKind kind, string text) {
            var box = new Border {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 0, 0, 12),
                BorderThickness = new Thickness(1)
            };
            var icon = new Icon { Size = 18, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Top };
            var message = new TextBlock {
                Text = text ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20
            };
            message.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Ink");
            switch (kind) {
                case MessageKind.Success:
                    icon.Kind = "check_circle";
                    // Success uses fixed brushes only, while the other kinds use theme resources
                    // for most parts.
                    icon.Foreground = new SolidColorBrush(Color.FromRgb(0x13, 0x73, 0x33));
                    box.Background = new SolidColorBrush(Color.FromRgb(0xE9, 0xF6, 0xEC));
                    box.BorderBrush = new SolidColorBrush(Color.FromRgb(0xB8, 0xDF, 0xC3));
                    break;
                case MessageKind.Warning:
                    icon.Kind = "warning";
                    icon.SetResourceReference(Icon.ForegroundProperty, "PE.Brush.Warn");
                    box.SetResourceReference(Border.BackgroundProperty, "PE.Brush.WarnBack");
                    box.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.WarnBorder");
                    break;
                case MessageKind.Error:
                    icon.Kind = "error";
                    icon.SetResourceReference(Icon.ForegroundProperty, "PE.Brush.Danger");
                    box.SetResourceReference(Border.BackgroundProperty, "PE.Brush.DangerBack");
                    box.BorderBrush = new SolidColorBrush(Color.FromRgb(0xF1, 0xC0, 0xC0));
                    break;
                default:
                    icon.Kind = "info";
                    icon.SetResourceReference(Icon.ForegroundProperty, "PE.Brush.Primary");
                    box.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Selected");
                    box.BorderBrush = new SolidColorBrush(Color.FromRgb(0xC7, 0xDB, 0xF2));
                    break;
            }
            var dock = new DockPanel();
            DockPanel.SetDock(icon, Dock.Left);
            dock.Children.Add(icon);
            dock.Children.Add(message);
            box.Child = dock;
            return box;
        }

        /// <summary>
        /// Creates equal star-width columns, each stacking its own child elements. The inner
        /// margins of 7 pixels add up to a 14-pixel gap between neighbours with none at the outer
        /// edges: for 3 columns the margins are (0,0,7,0), (7,0,7,0) and (7,0,0,0), and a single
        /// column gets no margin.
        /// </summary>
        private FrameworkElement Columns(UiColumns columns) {
            var grid = new Grid();
            for (var i = 0; i < columns.Count; i++) {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                var panel = Stack();
                panel.Margin = new Thickness(i == 0 ? 0 : 7, 0, i == columns.Count - 1 ? 0 : 7, 0);
                foreach (var child in columns.Columns[i]) Add(panel, RenderElement(child));
                Grid.SetColumn(panel, i);
                grid.Children.Add(panel);
            }
            return grid;
        }

        private FrameworkElement Section(UiSection section) {
            // The key is "р:" plus the title, numbered by Occurrence, so two sections with the
            // same title keep separate states.
            var key = Occurrence("р:" + (section.Title ?? string.Empty));
            bool open;
            // A state saved from a user toggle wins; otherwise the script's IsOpen is used.
            if (!_sectionStates.TryGetValue(key, out open)) open = section.IsOpen;
            var content = Stack();
            content.Margin = new Thickness(26, 6, 0, 4);
            // Children are rendered even when the section is collapsed, so widgets inside it still
            // mark their keys as used and keep their cached controls.
            foreach (var child in section.Children) Add(content, RenderElement(child));
            var icon = new Icon { Size = 18, Kind = open ? "expand_less" : "expand_more", VerticalAlignment = VerticalAlignment.Center };
            var title = new TextBlock {
                Text = section.Title ?? string.Empty,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            var header = new ToggleButton {
                IsChecked = open,
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(6, 4, 10, 4),
                Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { icon, title } }
            };
            header.SetResourceReference(FrameworkElement.StyleProperty, "PE.Button.Ghost");
            content.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            // One handler serves both Checked and Unchecked. It reads IsChecked, stores it, and
            // shows or hides the content and swaps the icon without a new render.
            RoutedEventHandler toggle = (sender, e) => {
                var isOpen = header.IsChecked.GetValueOrDefault();
                _sectionStates[key] = isOpen;
                content.Visibility = isOpen ? Visibility.Visible : Visibility.Collapsed;
                icon.Kind = isOpen ? "expand_less" : "expand_more";
            };
            header.Checked += toggle;
            header.Unchecked += toggle;
            return new StackPanel {
                Margin = new Thickness(0, 0, 0, 10),
                Children = { header, content }
            };
        }

        private FrameworkElement Tabs(UiTabs tabs) {
            // Only UiTab children become tabs. The key joins all tab titles with "|", for example
            // "т:A|B", so renaming, adding or removing a tab gives a new key and the selection
            // starts again from the first tab.
            var titles = tabs.Children.OfType<UiTab>().Select(x => x.Title ?? string.Empty).ToList();
            var key = Occurrence("т:" + string.Join("|", titles));
            var control = new TabControl { Margin = new Thickness(0, 0, 0, 12) };
            foreach (var tab in tabs.Children.OfType<UiTab>()) {
                var content = Stack();
                content.Margin = new Thickness(4, 12, 4, 4);
                // Sets normal weight, the body font size and ink as inheritable values on the
                // tab's content panel, so the text inside picks them up unless it sets its own.
                TextElementFont(content);
                foreach (var child in tab.Children) Add(content, RenderElement(child));
                control.Items.Add(new TabItem { Header = tab.Title ?? string.Empty, Content = content });
            }
            int selected;
            // A saved index is used only while it is still below the tab count; otherwise the
            // first tab is selected. For example, a saved 2 with only 2 tabs gives 0.
            control.SelectedIndex = _tabStates.TryGetValue(key, out selected) && selected < control.Items.Count ? selected : 0;
            control.SelectionChanged += (sender, e) => {
                // SelectionChanged bubbles up from combo boxes and grids inside the tabs; the
                // OriginalSource check keeps those events from overwriting the saved tab.
                if (ReferenceEquals(e.OriginalSource, control)) _tabStates[key] = control.SelectedIndex;
            };
            return control;
        }

        // Приспособление. Първи път се строи и оттам нататък само се обновява.
        private FrameworkElement Widget(UiWidget widget) {
            // An explicit key wins. Otherwise the key is built from kind and label, so two unnamed
            // number widgets labelled Count get "п:Number:Count" and "п:Number:Count#2".
            var key = string.IsNullOrEmpty(widget.Key)
                ? Occurrence("п:" + widget.Kind.ToString() + ":" + widget.Label)
                : widget.Key;
            _usedWidgets.Add(key);
            WidgetEntry entry;
            // New controls are built when the key is new or its kind changed. Otherwise the cached
            // container is detached from the previous page, because a WPF element can have only
            // one parent.
            if (!_widgets.TryGetValue(key, out entry) || entry.Kind != widget.Kind) {
                entry = CreateWidget(widget.Kind, key);
                _widgets[key] = entry;
            } else {
                Detach(entry.Container);
            }
            // The definition is stored before UpdateWidget, which reads it. The event handlers
            // also read entry.Widget when they fire, so they always see the latest definition.
            entry.Widget = widget;
            UpdateWidget(entry);
            return entry.Container;
        }

        /// <summary>
        /// Builds the controls for one kind and wires their handlers once. The handlers capture the
        /// entry and the key, so later renders only change what they read through entry.Widget.
        /// </summary>
        private WidgetEntry CreateWidget(WidgetKind kind, string key) {
            var entry = new WidgetEntry { Kind = kind, Key = key };
            switch (kind) {
                case WidgetKind.Choice: {
                    var combo = new ComboBox { Width = 300, HorizontalAlignment = HorizontalAlignment.Left };
                    combo.SelectionChanged += (sender, e) => {
                        // Ignores changes made during updates, changes made before a definition
                        // exists, and indexes with no matching option value. It reports the
                        // OptionValues item at the same index as the OptionTexts item shown.
                        if (_updating || entry.Widget == null || combo.SelectedIndex < 0 || combo.SelectedIndex >= entry.Widget.OptionValues.Count) {
                            return;
                        }
                        RaiseValue(key, entry.Widget.OptionValues[combo.SelectedIndex]);
                    };
                    entry.Input = combo;
                    entry.Container = Labeled(entry, combo);
                    break;
                }
                case WidgetKind.NumberField: {
                    var box = new TextBox { Width = 180, HorizontalAlignment = HorizontalAlignment.Left };
                    // Runs on Enter or when focus is lost. Text is trimmed first, so "  12 "
                    // parses as 12.
                    Action commit = () => {
                        double number;
                        var text = (box.Text ?? string.Empty).Trim();
                        // Empty or unparsable text marks the box with a tooltip and the danger
                        // border and reports nothing, leaving the typed text in place.
                        if (text.Length == 0 || !ValueOps.TryParseNumber(text, out number)) {
                            box.ToolTip = "Въведете число - например 12 или 2,5";
                            box.SetResourceReference(Control.BorderBrushProperty, "PE.Brush.Danger");
                            return;
                        }
                        box.ToolTip = null;
                        box.ClearValue(Control.BorderBrushProperty);
                        double current;
                        // A number within 1e-12 of the current value is not reported, so leaving
                        // the box without changing it raises nothing.
                        if (entry.Widget != null && ValueOps.TryToNumber(entry.Widget.Value, out current) && Math.Abs(current - number) < 1e-12) {
                            return;
                        }
                        RaiseValue(key, number);
                    };
                    HookCommit(box, commit);
                    entry.Input = box;
                    entry.Container = Labeled(entry, box);
                    break;
                }
                case WidgetKind.TextField: {
                    var box = new TextBox { Width = 380, HorizontalAlignment = HorizontalAlignment.Left };
                    Action commit = () => {
                        var text = box.Text ?? string.Empty;
                        // Text is compared ordinally with the current value's text and is not
                        // trimmed, so adding only a trailing space still counts as a change.
                        if (entry.Widget != null && string.Equals(ValueOps.ToText(entry.Widget.Value), text, StringComparison.Ordinal)) {
                            return;
                        }
                        RaiseValue(key, text);
                    };
                    HookCommit(box, commit);
                    entry.Input = box;
                    entry.Container = Labeled(entry, box);
                    break;
                }
                case WidgetKind.Slider: {
                    var slider = new Slider { MinWidth = 80, VerticalAlignment = VerticalAlignment.Center, IsMoveToPointEnabled = true };
                    var value = new TextBlock {
                        MinWidth = 50,
                        Margin = new Thickness(12, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        FontWeight = FontWeights.SemiBold
                    };
                    var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(220) };
                    // Докато се плъзга, стойността се показва веднага, а крайната
                    // се праща 220 мс след спирането.
                    timer.Tick += (sender, e) => {
                        // Stopping the timer in its own tick makes it fire once per pause.
                        timer.Stop();
                        RaiseValue(key, slider.Value);
                    };
                    slider.ValueChanged += (sender, e) => {
                        value.Text = ScriptFormat.Number(slider.Value);
                        // The readout above is updated even during programmatic writes, but those
                        // writes return here before the timer starts, so they are never reported.
                        if (_updating) return;
                        timer.Stop();
                        timer.Start();
                    };
                    var track = new DockPanel { LastChildFill = true };
                    DockPanel.SetDock(value, Dock.Right);
                    track.Children.Add(value);
                    track.Children.Add(slider);
                    var wrap = new Grid();
                    // The track fills the available width up to a 460-pixel cap, so it shrinks in
                    // narrow windows but does not stretch across wide ones.
                    wrap.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 460 });
                    wrap.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    wrap.Children.Add(track);
                    entry.Input = slider;
                    entry.SliderValue = value;
                    entry.SliderTimer = timer;
                    entry.Container = Labeled(entry, wrap);
                    break;
                }
                case WidgetKind.CheckBox: {
                    // A toggle shows its label as the checkbox content, so it is not wrapped by
                    // Labeled; entry.Label stays null and UpdateWidget skips it.
                    var check = new CheckBox {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(0, 2, 0, 12)
                    };
                    RoutedEventHandler changed = (sender, e) => {
                        // Checked and Unchecked share this handler, and a null IsChecked is
                        // reported as false.
                        if (!_updating) RaiseValue(key, check.IsChecked.GetValueOrDefault());
                    };
                    check.Checked += changed;
                    check.Unchecked += changed;
                    entry.Input = check;
                    entry.Container = check;
                    break;
                }
                case WidgetKind.File:
                case WidgetKind.Folder: {
                    // The path box is read-only, so the value changes only through the choose and
                    // clear buttons.
                    var box = new TextBox { IsReadOnly = true, VerticalContentAlignment = VerticalAlignment.Center };
                    var choose = new Button {
                        Content = "Избери…",
                        Margin = new Thickness(8, 0, 0, 0),
                        Padding = new Thickness(12, 4, 12, 4)
                    };
                    var clear = new Button {
                        ToolTip = "Изчисти избора",
                        Margin = new Thickness(4, 0, 0, 0),
                        Visibility = Visibility.Collapsed
                    };
                    Ui.SetIcon(choose, kind == WidgetKind.Folder ? "folder_open" : "file_open");
                    clear.SetResourceReference(FrameworkElement.StyleProperty, "PE.Button.Icon");
                    Ui.SetIcon(clear, "close");
                    choose.Click += (sender, e) => {
                        if (entry.Widget == null) return;
                        // The dialog is chosen by the kind fixed at creation; a cancelled dialog
                        // returns null and nothing is reported.
                        var picked = entry.Kind == WidgetKind.Folder
                            ? PickFolder(entry.Widget, Window.GetWindow(choose))
                            : PickFiles(entry.Widget, Window.GetWindow(choose));
                        if (picked != null) RaiseValue(key, picked);
                    };
                    clear.Click += (sender, e) => {
                        // Clearing reports an empty ScriptList for multiple-selection widgets and
                        // an empty string otherwise.
                        if (entry.Widget != null) RaiseValue(key, entry.Widget.Multiple ? (object)new ScriptList() : string.Empty);
                    };
                    // DockPanel docks children in the order they are added: clear at the far
                    // right, choose to its left, and the path box fills the rest.
                    var row = new DockPanel { LastChildFill = true };
                    DockPanel.SetDock(clear, Dock.Right);
                    DockPanel.SetDock(choose, Dock.Right);
                    row.Children.Add(clear);
                    row.Children.Add(choose);
                    row.Children.Add(box);
                    var fit = new Grid();
                    // As with the slider, the row grows with the window only up to 620 pixels.
                    fit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 620 });
                    fit.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    fit.Children.Add(row);
                    entry.Input = box;
                    entry.Choose = choose;
                    entry.Clear = clear;
                    entry.Container = Labeled(entry, fit);
                    break;
                }
                default: {
                    // Any kind not listed above becomes a primary button that reports its key
                    // through ButtonPressed.
                    var button = new Button {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(0, 2, 0, 12),
                        Padding = new Thickness(16, 6, 16, 6)
                    };
                    button.SetResourceReference(FrameworkElement.StyleProperty, "PE.Button.Primary");
                    button.Click += (sender, e) => {
                        var handler = ButtonPressed;
                        if (handler != null) handler(this, new ScriptButtonEventArgs(key));
                    };
                    entry.Input = button;
                    entry.Container = button;
                    break;
                }
            }
            AutomationName(entry);
            return entry;
        }

        /// <summary>
        /// Writes the current definition into the existing controls. _updating is reset in finally,
        /// so a failing cast or setter cannot leave change reporting switched off.
        /// </summary>
        private void UpdateWidget(WidgetEntry entry) {
            var widget = entry.Widget;
            _updating = true;
            try {
                if (entry.Label != null) entry.Label.Text = widget.Label ?? string.Empty;
                switch (entry.Kind) {
                    case WidgetKind.Choice: {
                        var combo = (ComboBox)entry.Input;
                        // Нов списък само при промяна на съдържанието; ако е същият, пипа се само избраният.
                        var current = combo.ItemsSource as List<string>;
                        // The item list is replaced only when the option texts differ in content
                        // or order; otherwise the existing items stay and only the selection is
                        // set.
                        if (current == null || !current.SequenceEqual(widget.OptionTexts)) {
                            combo.ItemsSource = widget.OptionTexts.ToList();
                        }
                        // The selection always follows the definition, and an index of -1 clears
                        // it.
                        combo.SelectedIndex = widget.SelectedIndex;
                        break;
                    }
                    case WidgetKind.NumberField: {
                        var box = (TextBox)entry.Input;
                        // A box that has focus is left untouched so a redraw does not overwrite
                        // what is being typed. A value that is not a number shows as empty.
                        if (!box.IsKeyboardFocusWithin) {
                            double number;
                            box.Text = ValueOps.TryToNumber(widget.Value, out number) ? ScriptFormat.Number(number) : string.Empty;
                        }
                        break;
                    }
                    case WidgetKind.TextField: {
                        var box = (TextBox)entry.Input;
                        if (!box.IsKeyboardFocusWithin) box.Text = ValueOps.ToText(widget.Value);
                        break;
                    }
                    case WidgetKind.Slider: {
                        var slider = (Slider)entry.Input;
                        // Minimum defaults to 0 and maximum to 100; the maximum is never below the
                        // minimum, so min 10 and max 5 gives a range of 10 to 10.
                        slider.Minimum = widget.Minimum.GetValueOrDefault();
                        slider.Maximum = Math.Max(slider.Minimum, widget.Maximum.GetValueOrDefault(100));
                        // A step is applied only when it is positive; it sets tick spacing, small
                        // change and snapping together.
                        if (widget.Step.HasValue && widget.Step.Value > 0) {
                            slider.TickFrequency = widget.Step.Value;
                            slider.SmallChange = widget.Step.Value;
                            slider.IsSnapToTickEnabled = true;
                        }
                        double number;
                        // The script's value is written only while no debounce is pending, so an
                        // unsent drag position is not pulled back to the old value. The readout is
                        // refreshed afterwards, so it shows the value as the slider holds it.
                        if (!entry.SliderTimer.IsEnabled && ValueOps.TryToNumber(widget.Value, out number)) slider.Value = number;
                        entry.SliderValue.Text = ScriptFormat.Number(slider.Value);
                        break;
                    }
                    case WidgetKind.CheckBox: {
                        var check = (CheckBox)entry.Input;
                        check.Content = widget.Label ?? string.Empty;
                        check.IsChecked = ValueOps.IsTruthy(widget.Value);
                        break;
                    }
                    case WidgetKind.File:
                    case WidgetKind.Folder: {
                        var box = (TextBox)entry.Input;
                        // With no paths the box is empty, one path is shown in full, and several
                        // are shown as a count followed by file names; the tooltip lists all paths
                        // one per line, or a hint when nothing is chosen.
                        var paths = Paths(widget.Value);
                        box.Text = paths.Count == 0 ? string.Empty
                            : paths.Count == 1 ? paths[0]
                            : paths.Count + " файла: " + string.Join(", ", paths.Select(x => ScriptPaths.FileName(x)));
                        box.ToolTip = paths.Count > 0 ? string.Join("\n", paths) : entry.Kind == WidgetKind.Folder
                            ? "Не е избрана папка - „Избери…“" : "Не е избран файл - „Избери…“";
                        entry.Clear.Visibility = paths.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                        AutomationProperties.SetName(entry.Choose, "Избери: " + (widget.Label ?? string.Empty));
                        AutomationProperties.SetName(entry.Clear, "Изчисти: " + (widget.Label ?? string.Empty));
                        break;
                    }
                    default:
                        ((Button)entry.Input).Content = widget.Label ?? string.Empty;
                        break;
                }
                AutomationName(entry);
            } finally {
                _updating = false;
            }
        }

        /// <summary>
        /// Sets the input's accessible name to the widget label, and only when both the input and a
        /// definition exist.
        /// </summary>
        private static void AutomationName(WidgetEntry entry) {
            if (entry.Input != null && entry.Widget != null) {
                AutomationProperties.SetName(entry.Input, entry.Widget.Label ?? string.Empty);
            }
        }

        /// <summary>
        /// Creates the label above the input and stores it in the entry so UpdateWidget can change
        /// its text on later renders.
        /// </summary>
        private static FrameworkElement Labeled(WidgetEntry entry, FrameworkElement input) {
            var label = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 5) };
            label.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkBody");
            entry.Label = label;
            return new StackPanel {
                Margin = new Thickness(0, 0, 0, 14),
                Children = { label, input }
            };
        }

        private static void HookCommit(TextBox box, Action commit) {
            box.KeyDown += (sender, e) => {
                // Enter commits and is marked handled so the key does not travel further up the
                // tree; losing keyboard focus commits as well.
                if (e.Key == System.Windows.Input.Key.Return) {
                    commit();
                    e.Handled = true;
                }
            };
            box.LostKeyboardFocus += (sender, e) => commit();
        }

        private void RaiseValue(string key, object value) {
            // The handler is copied to a local before the null check and the call.
            var handler = ValueChanged;
            if (handler != null) handler(this, new ScriptValueEventArgs(key, value));
        }

        /// <summary>
        /// Accepts a ScriptList or a single value, turns each item into text, trims it and drops
        /// empty results, so " C:\a.txt " gives one path and an empty string gives none.
        /// </summary>
        private static List<string> Paths(object value) {
            var list = value as ScriptList;
            var items = list == null ? new List<object> { value } : list.Items;
            return items.Select(x => ValueOps.ToText(x).Trim()).Where(x => x.Length > 0).ToList();
        }

        // Първо папката на текущия избор, после последно използваната.
        private static string StartFolder(object value, bool isFolder) {
            // For a file widget each path's containing folder is tried; the first folder that
            // exists wins, then the last used folder if it still exists, and otherwise null, which
            // leaves the dialog's own default.
            foreach (var path in Paths(value)) {
                var folder = isFolder ? path : ScriptPaths.Folder(path);
                if (folder.Length > 0 && System.IO.Directory.Exists(folder)) return folder;
            }
            return _lastFolder != null && System.IO.Directory.Exists(_lastFolder) ? _lastFolder : null;
        }

        /// <summary>
        /// The dialog title falls back to a generic one when there is no label. Multiple selection
        /// follows the widget, and only existing files can be chosen.
        /// </summary>
        private static object PickFiles(UiWidget widget, Window owner) {
            var dialog = new OpenFileDialog {
                Title = string.IsNullOrEmpty(widget.Label) ? "Избор на файл" : widget.Label,
                Filter = FileFilter(widget.FileTypes),
                Multiselect = widget.Multiple,
                CheckFileExists = true
            };
            var start = StartFolder(widget.Value, false);
            if (start != null) dialog.InitialDirectory = start;
            // The dialog is modal to the owning window when one is found; a cancel or close
            // returns null.
            if (!(owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()).GetValueOrDefault()) return null;
            // The folder of FileName, which is the first selected file, becomes the shared start
            // folder.
            _lastFolder = ScriptPaths.Folder(dialog.FileName);
            // Multiple selection returns a ScriptList of every chosen path, and single selection
            // returns one path string.
            return widget.Multiple ? new ScriptList(dialog.FileNames.Select(x => (object)x)) : (object)dialog.FileName;
        }

        private static object PickFolder(UiWidget widget, Window owner) {
            var folder = FolderDialog.Pick(
                string.IsNullOrEmpty(widget.Label) ? "Избор на папка" : widget.Label,
                StartFolder(widget.Value, true), owner);
            // A cancelled folder dialog returns null and leaves the remembered folder unchanged.
            if (folder == null) return null;
            _lastFolder = folder;
            return folder;
        }

        // Филтър за диалога според типовете; в заглавието се показват разпознатите видове файлове.
        internal static string FileFilter(IList<string> types) {
            // With no types, the filter offers only all files.
            if (types == null || types.Count == 0) return "Всички файлове (*.*)|*.*";
            // Kind names are de-duplicated, so several extensions of the same kind name it once
            // while each pattern is still listed.
            var names = types.Select(KindName).Distinct().ToList();
            var label = string.Join(", ", names);
            // Only the first letter of the joined names is upper-cased, using ValueOps.Culture.
            label = char.ToUpper(label[0], ValueOps.Culture) + label.Substring(1);
            // Types are used as suffixes after "*", so ".csv" becomes "*.csv". The result has two
            // filter pairs: the script's types, then all files.
            return label + " (" + string.Join("; ", types.Select(x => "*" + x)) + ")|"
                + string.Join(";", types.Select(x => "*" + x)) + "|Всички файлове (*.*)|*.*";
        }

        private static string KindName(string type) {
            // Classifies an extension by asking ScriptPaths.KindOf about a made-up file name with
            // that extension; unmatched kinds get the generic word for files.
            switch (ScriptPaths.KindOf("файл" + type)) {
                case ScriptFileKind.Estimate: return "сметки";
                case ScriptFileKind.Quantities: return "количества";
                case ScriptFileKind.Schedule: return "графици";
                case ScriptFileKind.Database: return "бази";
                case ScriptFileKind.Excel: return "Excel";
                default: return "файлове";
            }
        }

        /// <summary>
        /// Sets inheritable text properties on an element: a fixed normal weight plus a body size
        /// and ink taken from theme resources.
        /// </summary>
        private static void TextElementFont(FrameworkElement element) {
            element.SetValue(TextElement.FontWeightProperty, FontWeights.Normal);
            element.SetResourceReference(TextElement.FontSizeProperty, "PE.FontSize.Body");
            element.SetResourceReference(TextElement.ForegroundProperty, "PE.Brush.Ink");
        }

        private static StackPanel Stack() {
            return new StackPanel { Orientation = Orientation.Vertical };
        }

        private static void Add(Panel panel, FrameworkElement element) {
            // Add detaches the element first because a cached widget container may still sit in
            // the previous page tree, and WPF allows only one parent.
            if (element == null) return;
            Detach(element);
            panel.Children.Add(element);
        }

        private static void Detach(FrameworkElement element) {
            // The logical parent is used when there is one, and the visual parent otherwise. The
            // element is then removed from a Panel, ContentControl or Decorator; any other kind of
            // parent is left as it is.
            var parent = element.Parent ?? System.Windows.Media.VisualTreeHelper.GetParent(element);
            var panel = parent as Panel;
            if (panel != null) panel.Children.Remove(element);
            else {
                var content = parent as ContentControl;
                if (content != null) content.Content = null;
                else {
                    var decorator = parent as Decorator;
                    if (decorator != null) decorator.Child = null;
                }
            }
        }

        /// <summary>
        /// The first time a name is seen it is returned unchanged; the nth time it gets "#n". For
        /// example, the third "р:X" in one render becomes "р:X#3".
        /// </summary>
        private string Occurrence(string name) {
            int count;
            _occurrences.TryGetValue(name, out count);
            _occurrences[name] = count + 1;
            return count == 0 ? name : name + "#" + (count + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Holds the cached state of one widget key. Container is what goes into the page and Input
        /// is the control used for focus and lookup. SliderValue and SliderTimer are set only for
        /// sliders, Choose and Clear only for file and folder pickers, and Label stays null for
        /// toggles and buttons.
        /// </summary>
        private sealed class WidgetEntry {
            public WidgetKind Kind;
            public string Key;
            public FrameworkElement Container;
            public Control Input;
            public TextBlock Label;
            public TextBlock SliderValue;
            public DispatcherTimer SliderTimer;
            public Button Choose;
            public Button Clear;
            public UiWidget Widget;
        }

        // Стойността на клетката се показва чрез ScriptFormat.Cell.
        private sealed class CellConverter : IValueConverter {
            /// <summary>
            /// The converter holds no state, so every table column shares this single instance.
            /// </summary>
            public static readonly CellConverter Instance = new CellConverter();
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
                return ScriptFormat.Cell(value);
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
                return Binding.DoNothing;
            }
        }
    }
}
