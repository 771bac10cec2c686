/*
 * Builds the find-and-replace strip in code. It has a find row with a case toggle, previous and
 * next buttons and a match count, an optional replace row, and a close button docked right. The
 * bar does no searching itself: every button, key and text change becomes one of its events. The
 * owner then reads FindText, ReplaceText and MatchCase and reports results back through ShowCount.
 * Open decides whether the replace row is shown, and the bar stays collapsed until then.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>
    /// Лентата за търсене и замяна: търсене или замяна, намерените се оцветяват в текстовия
    /// слой, броят „N от M" — до бутоните за предишно и следващо.
    /// Enter — следващо, Shift+Enter — предишно.
    /// </summary>
    internal sealed class FindBar : Border
    {
        private readonly TextBox _find = new TextBox();
        private readonly TextBox _replace = new TextBox();
        private readonly System.Windows.Controls.Primitives.ToggleButton _matchCase = new System.Windows.Controls.Primitives.ToggleButton();
        private readonly TextBlock _count = new TextBlock();
        private readonly FrameworkElement _replaceRow;

        public FindBar()
        {
            BorderThickness = new Thickness(0, 0, 0, 1);
            Padding = new Thickness(10, 6, 10, 6);
            Visibility = Visibility.Collapsed;
            // Resource references follow theme changes while the program runs.
            SetResourceReference(BackgroundProperty, "PE.Brush.SurfaceAlt");
            SetResourceReference(BorderBrushProperty, "PE.Brush.Divider");

            _find.MinWidth = 220;
            _find.Margin = new Thickness(0, 0, 6, 0);
            Ui.SetPlaceholder(_find, "Търси");
            AutomationProperties.SetName(_find, "Търсене");
            _replace.MinWidth = 220;
            _replace.Margin = new Thickness(0, 0, 6, 0);
            Ui.SetPlaceholder(_replace, "Замени с");
            AutomationProperties.SetName(_replace, "Замяна");
            _matchCase.Content = "Аа";
            _matchCase.ToolTip = "Главни и малки букви";
            _matchCase.MinWidth = 36;
            _matchCase.Margin = new Thickness(0, 0, 6, 0);
            _matchCase.SetResourceReference(StyleProperty, "PE.Button.Tool");
            // Switching case sensitivity changes which text matches, so it raises SearchChanged
            // just like editing the query.
            _matchCase.Checked += (s, e) => RaiseChanged();
            _matchCase.Unchecked += (s, e) => RaiseChanged();
            _count.VerticalAlignment = VerticalAlignment.Center;
            _count.Margin = new Thickness(6, 0, 10, 0);
            _count.MinWidth = 70;
            _count.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            _count.SetResourceReference(TextBlock.FontSizeProperty, "PE.FontSize.Small");

            var previous = ToolButton("keyboard_arrow_up", "Предишно (Shift+F3)", (s, e) => Raise("Previous"));
            var next = ToolButton("keyboard_arrow_down", "Следващо (F3, Enter)", (s, e) => Raise("Next"));
            var close = ToolButton("close", "Затвори (Esc)", (s, e) => Raise("Closed"));
            var replaceButton = new Button { Content = "Замени", Margin = new Thickness(0, 0, 6, 0) };
            replaceButton.SetResourceReference(StyleProperty, "PE.Button.Tool");
            replaceButton.Click += (s, e) => Raise("ReplaceOne");
            var replaceAll = new Button { Content = "Замени всички" };
            replaceAll.SetResourceReference(StyleProperty, "PE.Button.Tool");
            replaceAll.Click += (s, e) => Raise("ReplaceAll");

            var findRow = new StackPanel { Orientation = Orientation.Horizontal };
            findRow.Children.Add(_find);
            findRow.Children.Add(_matchCase);
            findRow.Children.Add(previous);
            findRow.Children.Add(next);
            findRow.Children.Add(_count);
            var replaceRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            replaceRow.Children.Add(_replace);
            replaceRow.Children.Add(replaceButton);
            replaceRow.Children.Add(replaceAll);
            // Kept so Open can show or hide the whole replace row and IsReplaceVisible can report
            // it.
            _replaceRow = replaceRow;
            var stack = new StackPanel();
            stack.Children.Add(findRow);
            stack.Children.Add(replaceRow);

            var grid = new DockPanel();
            DockPanel.SetDock(close, Dock.Right);
            grid.Children.Add(close);
            // The close button is added first and docked right; the stack, added last, fills the
            // remaining width.
            grid.Children.Add(stack);
            Child = grid;

            _find.TextChanged += (s, e) => RaiseChanged();
            // Preview handlers catch Enter before the text box does; marking it handled keeps it
            // from going any further.
            _find.PreviewKeyDown += (s, e) =>
            {
                // Enter — следващо, Shift+Enter — предишно.
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    // Only Shift alone goes backward; Shift with any other modifier still means
                    // Next.
                    Raise(Keyboard.Modifiers == ModifierKeys.Shift ? "Previous" : "Next");
                }
            };
            _replace.PreviewKeyDown += (s, e) =>
            {
                // Enter in the replace box replaces a single match.
                if (e.Key == Key.Return) { e.Handled = true; Raise("ReplaceOne"); }
            };
        }

        public string FindText => _find.Text;
        public string ReplaceText => _replace.Text;
        public bool MatchCase => _matchCase.IsChecked == true;
        public bool IsReplaceVisible => _replaceRow.Visibility == Visibility.Visible;

        public event EventHandler SearchChanged;
        public event EventHandler Next;
        public event EventHandler Previous;
        public event EventHandler ReplaceOne;
        public event EventHandler ReplaceAll;
        public event EventHandler Closed;

        /// <summary>Предпълва полетата; null оставя полето непроменено.</summary>
        internal void SetTexts(string find, string replace)
        {
            // Setting the text raises TextChanged and therefore SearchChanged.
            if (find != null) _find.Text = find;
            if (replace != null) _replace.Text = replace;
        }

        /// <summary>Показва лентата (търсене или замяна) с избрания текст като заявка.</summary>
        public void Open(bool replace, string text)
        {
            _replaceRow.Visibility = replace ? Visibility.Visible : Visibility.Collapsed;
            Visibility = Visibility.Visible;
            // Only non-empty single-line text becomes the query; multi-line text leaves the
            // previous query in place.
            if (!string.IsNullOrEmpty(text) && text.IndexOf('\n') < 0) _find.Text = text;
            _find.Focus();
            // Selecting all lets the user type over the old query right away.
            _find.SelectAll();
        }

        /// <summary>
        /// An empty query shows nothing and no matches shows "няма". current is 1-based, and a
        /// value of 0 or less shows only the total. Example: count 7 and current 3 give "3 от 7".
        /// </summary>
        public void ShowCount(int count, int current) =>
            _count.Text = FindText.Length == 0 ? string.Empty
                : count == 0 ? "няма"
                : current > 0 ? current + " от " + count : count + " намерени";

        private static Button ToolButton(string icon, string tip, RoutedEventHandler click)
        {
            var button = new Button { ToolTip = tip, Margin = new Thickness(0, 0, 4, 0) };
            button.SetResourceReference(StyleProperty, "PE.Button.Icon");
            Ui.SetIcon(button, icon);
            AutomationProperties.SetName(button, tip);
            button.Click += click;
            return button;
        }

        private void RaiseChanged() => Raise("SearchChanged");

        /// <summary>Вдига събитието с даденото име.</summary>
        private void Raise(string name)
        {
            // Every event is raised only when it has subscribers; a name not listed here does
            // nothing.
            switch (name)
            {
                case "SearchChanged": SearchChanged?.Invoke(this, EventArgs.Empty); break;
                case "Next": Next?.Invoke(this, EventArgs.Empty); break;
                case "Previous": Previous?.Invoke(this, EventArgs.Empty); break;
                case "ReplaceOne": ReplaceOne?.Invoke(this, EventArgs.Empty); break;
                case "ReplaceAll": ReplaceAll?.Invoke(this, EventArgs.Empty); break;
                case "Closed": Closed?.Invoke(this, EventArgs.Empty); break;
            }
        }
    }
}
