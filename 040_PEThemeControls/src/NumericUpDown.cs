/*
 * Numeric input control that keeps a nullable double Value clamped to Minimum..Maximum and shows
 * it as invariant-culture text in a template TextBox. Typed text is parsed and committed when
 * focus leaves, on Enter, and before every step. Arrow keys, Page keys, the mouse wheel and the
 * two template buttons then call Step, which rounds the value and assigns it. Assigning Value runs
 * coercion, and then OnValueChanged rewrites the text and raises a bubbling ValueChanged event.
 * The _isSyncingText flag marks the moments when the control writes the text itself, so those
 * writes are never parsed back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PETheme.Controls
{
    /// <summary>
    /// All three template parts are optional and every use is null-checked, so a template without
    /// buttons or without a text box still works with the inputs it has.
    /// </summary>
    [TemplatePart(Name = PartTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PartUp, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartDown, Type = typeof(ButtonBase))]
    public class NumericUpDown : Control
    {
        private const string PartTextBox = "PART_TextBox";
        private const string PartUp = "PART_Up";
        private const string PartDown = "PART_Down";

        private TextBox _textBox;
        private ButtonBase _up;
        private ButtonBase _down;
        /// <summary>
        /// True only while SyncText is writing to the text box; CommitText returns early during
        /// that window.
        /// </summary>
        private bool _isSyncingText;

        // ------------------------------------------------------------------
        // Dependency properties
        // ------------------------------------------------------------------

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceValue));

        /// <summary>
        /// The Minimum and Maximum defaults span the whole double range, so Value is unbounded
        /// until a range is set. Changing either bound re-coerces the current Value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(double.MaxValue, OnRangeChanged));

        /// <summary>
        /// Step size for the arrow keys, the mouse wheel and the two buttons.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(
            "SmallChange", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(1.0));

        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register(
            "LargeChange", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(10.0));

        /// <summary>
        /// Number of decimal places shown in the text and the basis of Step's rounding. It is
        /// ignored while IsInteger is true, and a negative count is treated as 0.
        /// </summary>
        public static readonly DependencyProperty NumberDecimalDigitsProperty = DependencyProperty.Register(
            "NumberDecimalDigits", typeof(int), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(2, OnFormatChanged));

        /// <summary>
        /// When true, the text shows no decimals and committed text is rounded to a whole number.
        /// Values assigned from code are not rounded, only displayed without decimals.
        /// </summary>
        public static readonly DependencyProperty IsIntegerProperty = DependencyProperty.Register(
            "IsInteger", typeof(bool), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(false, OnFormatChanged));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable", typeof(bool), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty ShowButtonsProperty = DependencyProperty.Register(
            "ShowButtons", typeof(bool), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(
            "Unit", typeof(string), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null));

        // ------------------------------------------------------------------
        // Public properties
        // ------------------------------------------------------------------

        /// <summary>The two-way bound value. <c>null</c> renders as empty text.</summary>
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        public int NumberDecimalDigits
        {
            get { return (int)GetValue(NumberDecimalDigitsProperty); }
            set { SetValue(NumberDecimalDigitsProperty, value); }
        }

        public bool IsInteger
        {
            get { return (bool)GetValue(IsIntegerProperty); }
            set { SetValue(IsIntegerProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool ShowButtons
        {
            get { return (bool)GetValue(ShowButtonsProperty); }
            set { SetValue(ShowButtonsProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>The rendered value text. Empty when <see cref="Value"/> is null.</summary>
        public string ContentText
        {
            // Before a template is applied there is no text box, so the text is computed from
            // Value with the same formatting that SyncText uses.
            get { return _textBox != null ? _textBox.Text : Format(Value); }
        }

        // ------------------------------------------------------------------
        // Events
        // ------------------------------------------------------------------

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(NumericValueChangedEventHandler), typeof(NumericUpDown));

        public event NumericValueChangedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        static NumericUpDown()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(typeof(NumericUpDown)));
            // Focus goes to the inner TextBox rather than to the control itself.
            UIElement.FocusableProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(false));
            // Keeps the outer control out of the tab order as well, so Tab moves straight to the
            // inner text box.
            KeyboardNavigation.IsTabStopProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(false));
        }

        public override void OnApplyTemplate()
        {
            // Handlers are detached from the previous template's parts first; otherwise a
            // re-applied template would leave them attached to parts that are no longer shown.
            if (_textBox != null)
            {
                _textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
                _textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }

            if (_up != null)
                _up.Click -= Up_Click;
            if (_down != null)
                _down.Click -= Down_Click;

            base.OnApplyTemplate();

            _textBox = GetTemplateChild(PartTextBox) as TextBox;
            _up = GetTemplateChild(PartUp) as ButtonBase;
            _down = GetTemplateChild(PartDown) as ButtonBase;

            if (_textBox != null)
            {
                _textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                _textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            }
            if (_up != null)
                _up.Click += Up_Click;
            if (_down != null)
                _down.Click += Down_Click;

            // A freshly created text box does not show Value yet, so it is filled with the current
            // Value here.
            SyncText();
        }

        /// <summary>Steps the current value by the given delta, coerced to [Minimum, Maximum]. A null value steps from a positive <see cref="Minimum"/>, otherwise from zero.</summary>
        public void Step(double delta)
        {
            // A null Value starts from Minimum when Minimum is positive, and from 0 otherwise.
            // With Minimum 5, Step(1) yields 6; with the default Minimum, it yields 1.
            var current = Value ?? (Minimum > 0 ? Minimum : 0);
            // Rounding to two places beyond the displayed digits removes binary floating-point
            // residue: with 2 digits, 0.1 + 0.2 gives 0.30000000000000004, which rounds to 0.3 at
            // 4 places. Math.Round accepts at most 15 digits, hence the clamp. The assignment is
            // then coerced into [Minimum, Maximum].
            Value = Math.Round(current + delta, Math.Max(0, Math.Min(15, Digits + 2)));
        }

        // ------------------------------------------------------------------
        // Text handling
        // ------------------------------------------------------------------

        private int Digits { get { return IsInteger ? 0 : Math.Max(0, NumberDecimalDigits); } }

        private string Format(double? value)
        {
            if (!value.HasValue)
                return string.Empty;
            // The F format with the invariant culture always uses '.' as the separator and no
            // grouping: 3.14159 with 2 digits becomes "3.14".
            return value.Value.ToString("F" + Digits, CultureInfo.InvariantCulture);
        }

        /// <summary>Tolerant parse that accepts ',' and '.' regardless of the application culture.</summary>
        public static bool TryParse(string text, out double value)
        {
            // value is 0 whenever the method returns false, including for null text.
            value = 0;
            if (text == null)
                return false;
            // Spaces and non-breaking spaces are removed and ',' becomes '.', so "1 234,5" parses
            // as 1234.5 under the invariant culture.
            var normalized = text.Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Replace(',', '.');
            return double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Parses the TextBox content and applies it, or resets the text to the current value when it is invalid.</summary>
        private void CommitText()
        {
            // Skipped while SyncText is writing, so the control never re-parses its own formatted
            // text.
            if (_textBox == null || _isSyncingText)
                return;

            var text = _textBox.Text;
            // Blank or whitespace-only text sets the value to null rather than to zero.
            if (string.IsNullOrWhiteSpace(text))
            {
                Value = null;
            }
            else
            {
                double parsed;
                // Text that cannot be parsed leaves Value untouched; the SyncText call below then
                // restores the last valid value.
                if (TryParse(text, out parsed))
                {
                    // Math.Round rounds midpoints to even by default, so 2.5 commits as 2 and 3.5
                    // commits as 4.
                    if (IsInteger)
                        parsed = Math.Round(parsed);
                    Value = parsed;
                }
            }

            // The text is always reformatted because OnValueChanged does not fire when the parsed
            // or coerced value equals the current one. Typing "5" over 5 shows "5.00", and typing
            // 500 with Maximum 100 while Value is already 100 shows "100.00".
            SyncText();
        }

        private void SyncText()
        {
            if (_textBox == null)
                return;
            // The flag is cleared in finally, so an exception while setting the text cannot leave
            // CommitText disabled.
            _isSyncingText = true;
            try
            {
                _textBox.Text = Format(Value);
            }
            finally
            {
                _isSyncingText = false;
            }
        }

        // ------------------------------------------------------------------
        // Input
        // ------------------------------------------------------------------

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the text box commits whatever was typed.
            CommitText();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter commits the text and selects all of it so the next keystrokes replace it.
                // The key is not marked handled, so it continues to route to other handlers.
                case Key.Return:
                    CommitText();
                    _textBox.SelectAll();
                    break;
                // Each step first commits the typed text, so the step starts from what the user
                // sees rather than from the last committed value. Marking the key handled stops
                // the text box from also processing it.
                case Key.Up:
                    CommitText();
                    Step(SmallChange);
                    e.Handled = true;
                    break;
                case Key.Down:
                    CommitText();
                    Step(-SmallChange);
                    e.Handled = true;
                    break;
                // The Page keys use LargeChange, which defaults to 10, instead of SmallChange.
                case Key.PageUp:
                    CommitText();
                    Step(LargeChange);
                    e.Handled = true;
                    break;
                case Key.PageDown:
                    CommitText();
                    Step(-LargeChange);
                    e.Handled = true;
                    break;
                // Escape discards the pending edit by rewriting the text from the current Value.
                case Key.Escape:
                    SyncText();
                    break;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // The control reacts only when keyboard focus is inside it, so wheeling over an
            // unfocused box leaves the event unhandled for enclosing elements.
            if (!e.Handled && IsKeyboardFocusWithin && IsEnabled)
            {
                CommitText();
                // A positive Delta, with the wheel turned away from the user, steps up. Each event
                // moves by exactly one SmallChange, whatever the size of Delta.
                Step(e.Delta > 0 ? SmallChange : -SmallChange);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The buttons commit typed text before stepping, the same way the key handlers do.
        /// </summary>
        private void Up_Click(object sender, RoutedEventArgs e)
        {
            CommitText();
            Step(SmallChange);
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            CommitText();
            Step(-SmallChange);
        }

        // ------------------------------------------------------------------
        // Property callbacks
        // ------------------------------------------------------------------

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            // Runs on every assignment and whenever the range changes. Null passes through
            // unchanged; other values are clamped, so 150 with Maximum 100 becomes 100.
            var control = (NumericUpDown)d;
            var value = (double?)baseValue;
            if (!value.HasValue)
                return null;
            if (value.Value < control.Minimum)
                value = control.Minimum;
            if (value.Value > control.Maximum)
                value = control.Maximum;
            return value;
        }

        /// <summary>
        /// e.NewValue is the coerced value. The text is synced before the event is raised, so
        /// handlers already see the new ContentText.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            control.SyncText();
            control.RaiseEvent(new NumericValueChangedEventArgs(ValueChangedEvent, (double?)e.OldValue, (double?)e.NewValue));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-coerce the current value against the new range.
            d.CoerceValue(ValueProperty);
        }

        /// <summary>
        /// Only the text is reformatted when the digit count or IsInteger changes; Value itself is
        /// not rounded.
        /// </summary>
        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown)d).SyncText();
        }
    }
}
