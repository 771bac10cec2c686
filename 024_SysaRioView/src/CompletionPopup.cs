/*
 * Shows completion candidates in a popup under the caret without ever taking keyboard focus, so
 * typing stays in the editor while the owner drives the list with Show, Move and Hide. Show
 * rebuilds all rows from a CompletionResult and tries to keep the previously selected item. A
 * panel below the list shows the selected item's detail. Each row carries its CompletionItem in
 * Tag, which Selected reads back, and a double-click raises Accepted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SysaRio;

namespace SysaRioView
{
    /// <summary>
    /// Изскачащият списък с думи за довършване: под позицията на курсора, цветна буква за вида
    /// (К/П/Т/Ф/x), описанието на избраното — отдолу. Не взема фокуса от редактора.
    /// </summary>
    internal sealed class CompletionPopup
    {
        private readonly Popup _popup;
        private readonly ListBox _list;
        private readonly TextBlock _detail;

        public CompletionPopup(FrameworkElement target)
        {
            _list = new ListBox
            {
                MaxHeight = 248,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Focusable = false,
                Padding = new Thickness(4)
            };
            ScrollViewer.SetHorizontalScrollBarVisibility(_list, ScrollBarVisibility.Disabled);
            // Virtualization creates visuals only for visible rows, which matters for long
            // candidate lists.
            VirtualizingPanel.SetIsVirtualizing(_list, true);
            _list.SelectionChanged += (s, e) => ShowDetail();
            _list.MouseDoubleClick += (s, e) =>
            {
                // Accepted is raised only when a row is selected.
                if (Accepted != null && Selected != null) Accepted(this, EventArgs.Empty);
            };
            _detail = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(12, 8, 12, 10),
                MaxWidth = 520
            };
            _detail.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            _detail.SetResourceReference(TextBlock.FontSizeProperty, "PE.FontSize.Small");
            var divider = new Border { Height = 1 };
            divider.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Divider");
            var inner = new DockPanel { Width = 540 };
            DockPanel.SetDock(_detail, Dock.Bottom);
            DockPanel.SetDock(divider, Dock.Bottom);
            inner.Children.Add(_detail);
            inner.Children.Add(divider);
            // Detail and divider are docked to the bottom before the list is added, so the list
            // fills the space above them.
            inner.Children.Add(_list);
            var surface = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Child = inner,
                Margin = new Thickness(0, 0, 8, 8)
            };
            surface.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Surface");
            surface.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Border");
            surface.SetResourceReference(UIElement.EffectProperty, "PE.Shadow.Popup");
            _popup = new Popup
            {
                PlacementTarget = target,
                Placement = PlacementMode.Bottom,
                StaysOpen = true,
                AllowsTransparency = true,
                Focusable = false,
                Child = surface
            };
        }

        public bool IsOpen => _popup.IsOpen;
        public CompletionResult Result { get; private set; }
        public event EventHandler Accepted;
        /// <summary>
        /// Null when nothing is selected or the row's Tag is not a CompletionItem.
        /// </summary>
        public CompletionItem Selected => (_list.SelectedItem as ListBoxItem)?.Tag as CompletionItem;

        public void Show(CompletionResult result, Rect caret)
        {
            Result = result;
            // Read before Items.Clear, which removes the selected row.
            var previous = Selected;
            _list.Items.Clear();
            foreach (var item in result.Items) _list.Items.Add(Row(item));
            var keep = 0;
            // Matched by label and kind; when several match, the last one wins, and with none the
            // first row is chosen. Example: a choice that moves from index 4 to index 1 after
            // filtering is selected again at 1.
            if (previous != null)
                for (var i = 0; i < result.Items.Count; i++)
                    if (result.Items[i].Label == previous.Label && result.Items[i].Kind == previous.Kind)
                        keep = i;
            _list.SelectedIndex = keep;
            if (_list.SelectedItem != null) _list.ScrollIntoView(_list.SelectedItem);
            // Поставя се ПОД текущата позиция — прозорецът не затулва изписаното.
            _popup.PlacementRectangle = caret;
            _popup.IsOpen = true;
            // Called directly because keeping the same index may not fire SelectionChanged.
            ShowDetail();
        }

        public void Hide()
        {
            _popup.IsOpen = false;
            Result = null;
        }

        public void Move(int delta)
        {
            if (_list.Items.Count == 0) return;
            // Clamped to the list's ends with no wrap. Example: 5 items at index 3 with delta +10
            // gives 4; no selection (-1) with delta +1 gives 0.
            var index = Math.Max(0, Math.Min(_list.Items.Count - 1, _list.SelectedIndex + delta));
            _list.SelectedIndex = index;
            _list.ScrollIntoView(_list.SelectedItem);
        }

        private void ShowDetail()
        {
            var item = Selected;
            _detail.Text = item != null && item.Detail.Length > 0 ? item.Detail : string.Empty;
            // The panel collapses when there is nothing to say, so the popup shrinks.
            _detail.Visibility = _detail.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static ListBoxItem Row(CompletionItem item)
        {
            var badge = new Border
            {
                Width = 20,
                Height = 20,
                CornerRadius = new CornerRadius(5),
                Margin = new Thickness(0, 0, 10, 0),
                Background = KindBrush(item.Kind),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = KindLetter(item.Kind),
                    Foreground = Brushes.White,
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            var label = new TextBlock
            {
                Text = item.Label,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0)
            };
            label.SetResourceReference(TextBlock.FontFamilyProperty, "PE.Font.Mono");
            var detail = new TextBlock
            {
                Text = item.Detail,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            detail.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkFaint");
            detail.SetResourceReference(TextBlock.FontSizeProperty, "PE.FontSize.Small");
            var row = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(badge, Dock.Left);
            DockPanel.SetDock(label, Dock.Left);
            row.Children.Add(badge);
            row.Children.Add(label);
            // Badge and label are docked left; the detail, added last, fills the rest,
            // right-aligned and cut with an ellipsis when too long.
            row.Children.Add(detail);
            return new ListBoxItem
            {
                Content = row,
                Tag = item,
                Focusable = false,
                Padding = new Thickness(6, 3, 8, 3),
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
        }

        private static string KindLetter(CompletionKind kind)
        {
            switch (kind)
            {
                case CompletionKind.Keyword: return "К";
                case CompletionKind.Function: return "Ф";
                case CompletionKind.Field: return "П";
                case CompletionKind.Table: return "Т";
                case CompletionKind.Variable: return "x";
                case CompletionKind.Subject: return "„";
                case CompletionKind.Column: return "[";
                // Any kind not listed gets a middle dot.
                default: return "·";
            }
        }

        /// <summary>
        /// Badge colors reuse the syntax colors so a badge matches how that kind looks in the text;
        /// Subject borrows Text, and Variable and any other kind
        /// use Name.
        /// </summary>
        private static Brush KindBrush(CompletionKind kind)
        {
            switch (kind)
            {
                case CompletionKind.Keyword: return SyntaxColors.For(SyntaxKind.Keyword);
                case CompletionKind.Function: return SyntaxColors.For(SyntaxKind.Function);
                case CompletionKind.Field: return SyntaxColors.For(SyntaxKind.Field);
                case CompletionKind.Table: return SyntaxColors.For(SyntaxKind.Table);
                case CompletionKind.Subject: return SyntaxColors.For(SyntaxKind.Text);
                case CompletionKind.Column: return SyntaxColors.For(SyntaxKind.Column);
                default: return SyntaxColors.For(SyntaxKind.Name);
            }
        }
    }
}
