/*
 * Extends a single-line text box with a completion popup and parse-error reporting. Typing while
 * focused, or pressing Ctrl+Space at any time, asks QueryCompletion for suggestions at the caret.
 * The suggestions appear in a non-focusable list placed under the replaced text, so keyboard focus
 * stays in the box. While the list is open, arrow and page keys move the selection, and Tab or
 * Return apply the chosen item through the stored completion result. Escape, loss of focus or a
 * caret move away from the replaced span close the list. Every text change and focus gain reparses
 * the text and exposes the first error through ErrorText and the tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SysaRio;

namespace EldaDorView
{
    /// <summary>Single-line query editor with a completion list and parse error text.</summary>
    public class QueryTextBox : TextBox
    {
        /// <summary>
        /// Has no default value, so until a context is set UpdateCompletion closes the popup
        /// instead of suggesting.
        /// </summary>
        public static readonly DependencyProperty CompletionContextProperty =
            DependencyProperty.Register(nameof(CompletionContext), typeof(CompletionContext), typeof(QueryTextBox));

        /// <summary>
        /// Written by UpdateError, and holds an empty string when the text is blank or parses
        /// without errors.
        /// </summary>
        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register(nameof(ErrorText), typeof(string), typeof(QueryTextBox),
                new PropertyMetadata(string.Empty));

        private readonly Popup _popup;
        private readonly ListBox _list;
        /// <summary>
        /// Result of the last completion request, kept while the popup is open for Accept and for
        /// the caret check in OnSelectionChanged; Close resets it to null.
        /// </summary>
        private CompletionResult _completion;
        /// <summary>
        /// Set while Accept writes Text and CaretIndex, so the resulting text and selection change
        /// events neither start a new completion nor close the popup mid-update.
        /// </summary>
        private bool _isApplying;

        public QueryTextBox()
        {
            // Focusable is false so clicks and key navigation never pull keyboard focus out of the
            // text box, which would close the popup through OnLostKeyboardFocus.
            _list = new ListBox
            {
                Focusable = false,
                MaxHeight = 260,
                MinWidth = 320,
                MaxWidth = 560,
                BorderThickness = new Thickness(0)
            };
            _list.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            _list.ItemTemplate = CreateItemTemplate();
            _list.ItemContainerStyle = CreateItemStyle();
            // Uses a preview handler so a click is turned into an accept before the list handles
            // it as an ordinary selection.
            _list.PreviewMouseLeftButtonDown += List_PreviewMouseLeftButtonDown;

            var border = new Border
            {
                Child = _list,
                Padding = new Thickness(4),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(1)
            };
            border.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Surface");
            border.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Border");

            // StaysOpen is true, so the popup does not close on outside clicks by itself and Close
            // must be called explicitly; Relative placement measures the offsets set in
            // UpdateCompletion from this box's top-left corner.
            _popup = new Popup
            {
                Child = border,
                PlacementTarget = this,
                Placement = PlacementMode.Relative,
                StaysOpen = true,
                AllowsTransparency = true
            };

            this.SetResourceReference(FontFamilyProperty, "PE.Font.Mono");
            AcceptsReturn = false;
            TextWrapping = TextWrapping.NoWrap;
        }

        public CompletionContext CompletionContext
        {
            get { return (CompletionContext)GetValue(CompletionContextProperty); }
            set { SetValue(CompletionContextProperty, value); }
        }

        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        /// <summary>Whether the completion popup is open.</summary>
        public bool IsCompletionOpen { get { return _popup.IsOpen; } }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateError();
            // Completion follows typing only while the box has focus, so text set by code or
            // bindings while unfocused does not open the popup, and _isApplying stops accepted
            // text from triggering a new request.
            if (!_isApplying && IsKeyboardFocusWithin)
            {
                UpdateCompletion(false);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            UpdateError();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // The popup stays open on its own, so losing focus must close it here.
            Close();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Checked before the open-popup keys and requires Control as the only modifier, so
            // Ctrl+Shift+Space falls through; it runs an explicit request whether or not the popup
            // is already showing.
            if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
            {
                UpdateCompletion(true);
                e.Handled = true;
                return;
            }

            if (_popup.IsOpen)
            {
                switch (e.Key)
                {
                    case Key.Down:
                        MoveSelection(1);
                        e.Handled = true;
                        return;
                    case Key.Up:
                        MoveSelection(-1);
                        e.Handled = true;
                        return;
                    case Key.PageDown:
                        MoveSelection(8);
                        e.Handled = true;
                        return;
                    case Key.PageUp:
                        MoveSelection(-8);
                        e.Handled = true;
                        return;
                    case Key.Tab:
                    // With no completion item selected the key falls through to the base handler,
                    // so Tab and Return behave as in a plain text box.
                    case Key.Return:
                        if (_list.SelectedItem is CompletionItem)
                        {
                            Accept((CompletionItem)_list.SelectedItem);
                            e.Handled = true;
                            return;
                        }
                        break;
                    case Key.Escape:
                        Close();
                        e.Handled = true;
                        return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_popup.IsOpen && !_isApplying && _completion != null)
            {
                // The caret may sit anywhere from ReplaceStart to one past the end of the replaced
                // span; for ReplaceStart 5 and ReplaceLength 3, positions 5 to 9 keep the list
                // open while 4 or 10 close it.
                if (CaretIndex < _completion.ReplaceStart ||
                    CaretIndex > _completion.ReplaceStart + _completion.ReplaceLength + 1)
                {
                    Close();
                }
            }
        }

        private void UpdateCompletion(bool explicitRequest)
        {
            var ctx = CompletionContext;
            if (ctx == null)
            {
                Close();
                return;
            }

            // The explicit flag is passed through to QueryCompletion; a result with no items
            // closes the popup instead of showing an empty list.
            _completion = QueryCompletion.Complete(Text, CaretIndex, ctx, explicitRequest);
            if (_completion.Items.Count == 0)
            {
                Close();
                return;
            }

            _list.ItemsSource = _completion.Items;
            // The first suggestion is preselected so Tab or Return can accept it straight away.
            _list.SelectedIndex = 0;
            _list.ScrollIntoView(_list.SelectedItem);
            // The start index is clamped into the text; an infinite rectangle, as before layout
            // has run, falls back to the left edge and the bottom of the box.
            var r = GetRectFromCharacterIndex(Math.Max(0, Math.Min(_completion.ReplaceStart, Text.Length)));
            _popup.HorizontalOffset = double.IsInfinity(r.Left) ? 0 : r.Left;
            _popup.VerticalOffset = double.IsInfinity(r.Bottom) ? ActualHeight : r.Bottom + 2;
            _popup.IsOpen = true;
        }

        private void MoveSelection(int step)
        {
            int count = _list.Items.Count;
            if (count == 0)
            {
                return;
            }

            // Clamps rather than wraps: with 10 items at index 5, PageDown gives 13, clamped to 9,
            // and with no selection (-1), Up gives -2, clamped to 0.
            int next = Math.Max(0, Math.Min(count - 1, _list.SelectedIndex + step));
            _list.SelectedIndex = next;
            _list.ScrollIntoView(_list.SelectedItem);
        }

        private void Accept(CompletionItem item)
        {
            if (_completion == null || item == null)
            {
                return;
            }

            int caret;
            // Apply builds the new text from the current one and reports where the caret belongs;
            // the caret is clamped in case it lies beyond the new text.
            string next = _completion.Apply(Text, item, out caret);
            _isApplying = true;
            try
            {
                Text = next;
                CaretIndex = Math.Min(caret, Text.Length);
            }
            finally
            {
                _isApplying = false;
            }
            // The popup is closed only after the edit is written, and the error state is then
            // recomputed against the final text.
            Close();
            UpdateError();
        }

        private void Close()
        {
            _popup.IsOpen = false;
            _list.ItemsSource = null;
            _completion = null;
        }

        private void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element, such as a TextBlock in the item
            // template, to its ListBoxItem; clicks on the list's border or padding find none and
            // are ignored.
            var o = e.OriginalSource as DependencyObject;
            while (o != null && !(o is ListBoxItem))
            {
                o = System.Windows.Media.VisualTreeHelper.GetParent(o);
            }

            var item = o as ListBoxItem;
            if (item == null)
            {
                return;
            }

            Accept(item.DataContext as CompletionItem);
            // Marking the event handled stops the click from going on to the list item after the
            // accept.
            e.Handled = true;
        }

        private void UpdateError()
        {
            string text = Text ?? string.Empty;
            // Blank or whitespace-only text counts as no error and is not parsed.
            if (text.Trim().Length == 0)
            {
                ErrorText = string.Empty;
                ToolTip = null;
                return;
            }

            var diags = new List<ScriptDiagnostic>();
            ScriptParser.ParseEstimateQuery(text, diags);
            // Only the first diagnostic with Error severity is shown, so diagnostics of other
            // severities never reach ErrorText.
            var err = diags.FirstOrDefault(x => x.Severity == DiagnosticSeverity.Error);
            // A column above zero is placed before the message by the format string, and a column
            // of zero or less shows the message alone.
            ErrorText = err == null ? string.Empty : (err.Column > 0
                ? string.Format("Колона {0}: {1}", err.Column, err.Message)
                : err.Message);
            // The tooltip mirrors ErrorText and is removed when there is no error.
            ToolTip = string.IsNullOrEmpty(ErrorText) ? null : ErrorText;
        }

        private static DataTemplate CreateItemTemplate()
        {
            // The detail text is appended first and docked right, so the label, as the DockPanel's
            // last child, fills the remaining width and trims with an ellipsis.
            var panel = new FrameworkElementFactory(typeof(DockPanel));

            var detail = new FrameworkElementFactory(typeof(TextBlock));
            detail.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Detail"));
            detail.SetValue(DockPanel.DockProperty, Dock.Right);
            detail.SetValue(FrameworkElement.MarginProperty, new Thickness(14, 0, 0, 0));
            detail.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            detail.SetValue(FrameworkElement.MaxWidthProperty, 280.0);
            detail.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            detail.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            detail.SetResourceReference(TextBlock.FontFamilyProperty, "PE.Font.Text");

            var label = new FrameworkElementFactory(typeof(TextBlock));
            label.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Label"));
            label.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            label.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            panel.AppendChild(detail);
            panel.AppendChild(label);
            return new DataTemplate { VisualTree = panel };
        }

        private static System.Windows.Style CreateItemStyle()
        {
            // Non-focusable items keep focus in the text box, and stretched content lets the
            // DockPanel span the whole row so details line up at the right edge.
            return new System.Windows.Style(typeof(ListBoxItem))
            {
                Setters =
                {
                    new Setter(FocusableProperty, false),
                    new Setter(Control.PaddingProperty, new Thickness(8, 4, 8, 4)),
                    new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch)
                }
            };
        }
    }
}
