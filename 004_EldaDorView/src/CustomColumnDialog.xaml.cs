/*
 * Implements the dialog that defines one new custom report column as text, number or formula, with
 * a live formula check. The kind combo box drives which help text is shown and whether the formula
 * panel is visible. Formula edits are re-checked on every keystroke through FormulaEvaluator
 * against the existing columns. Field tokens and operator snippets are inserted at the caret. On
 * apply, the name and the formula are validated and the result is exposed through Column, which
 * stays null when the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldaDor;

namespace EldaDorView
{
    public partial class CustomColumnDialog : PETheme.Controls.DialogWindow
    {
        /// <summary>
        /// Columns that already exist, never null after construction. They feed the field list,
        /// formula validation, the duplicate-name check and the new column key.
        /// </summary>
        private readonly IList<CustomColumnModel> _existing;
        /// <summary>
        /// Stays false while the constructor sets initial selections, so the change handlers skip
        /// their work until ApplyKind has been called once explicitly.
        /// </summary>
        private bool _isLoaded;

        public CustomColumnDialog(CustomColumnKind kind, IList<CustomColumnModel> existing)
        {
            InitializeComponent();
            _existing = existing ?? new List<CustomColumnModel>();

            // The field list includes the existing columns, so numeric columns can be referenced
            // in a formula. Selecting index 0 fires FieldsList_SelectionChanged, which fills the
            // token, description and example panel right away.
            FieldsList.ItemsSource = FormulaEvaluator.GetAvailableFields(_existing);
            FieldsList.SelectedIndex = 0;
            // The enum value is used as the combo index. This relies on the enum order matching
            // the XAML item order of Text, Number, Formula.
            KindBox.SelectedIndex = (int)kind;

            _isLoaded = true;
            ApplyKind();
            // Focus is deferred to Loaded because the header box cannot take focus before the
            // window is shown.
            Loaded += (s, e) => HeaderBox.Focus();
        }

        public CustomColumnModel Column { get; private set; }

        private CustomColumnKind SelectedKind
        {
            // With no selection (index -1) the kind falls back to Text.
            get { return KindBox.SelectedIndex >= 0 ? (CustomColumnKind)KindBox.SelectedIndex : CustomColumnKind.Text; }
        }

        private void KindBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isLoaded)
                ApplyKind();
        }

        private void ApplyKind()
        {
            var kind = SelectedKind;
            // The formula panel is only collapsed, so any typed formula text survives a kind
            // switch. ApplyButton_Click drops that text for non-formula kinds.
            FormulaPanel.Visibility = kind == CustomColumnKind.Formula ? Visibility.Visible : Visibility.Collapsed;

            switch (kind)
            {
                case CustomColumnKind.Number:
                    KindHelp.Text = "Число, въведено на ръка за всяка маркировка (например дебелина или коефициент). Ползва се във формулите като [Име].";
                    break;
                case CustomColumnKind.Formula:
                    KindHelp.Text = "Пресмята се за всяка маркировка от полетата ѝ и числовите колони. В справките колоните с формули се сумират.";
                    break;
                default:
                    KindHelp.Text = "Свободен текст - код по КСС, етаж, помещение, бележка. По него може да се групира справката.";
                    break;
            }

            // Refreshes the status line when switching into Formula, because no TextChanged event
            // fires on a kind change.
            UpdateFormulaStatus();
        }

        private void Inputs_Changed(object sender, TextChangedEventArgs e)
        {
            if (!_isLoaded)
                return;

            // Any edit hides the error left by the last apply attempt.
            ErrorText.Visibility = Visibility.Collapsed;
            UpdateFormulaStatus();
        }

        private void UpdateFormulaStatus()
        {
            // The status line is left untouched for other kinds, since it is hidden with the
            // formula panel.
            if (SelectedKind != CustomColumnKind.Formula)
                return;

            var formula = FormulaBox.Text ?? string.Empty;
            if (string.IsNullOrWhiteSpace(formula))
            {
                FormulaStatus.Text = "Въведете формула или вмъкнете поле от списъка.";
                // An empty formula is a hint in the muted brush, not an error.
                FormulaStatus.Foreground = (System.Windows.Media.Brush)FindResource("PE.Brush.InkMuted");
                return;
            }

            double value;
            string error;
            // The preview evaluates against sample field values and shows the sample result, for
            // example "Формулата е вярна. Върху примерна маркировка: " followed by the formatted
            // number.
            if (FormulaEvaluator.TryEvaluatePreview(formula, _existing, out value, out error))
            {
                FormulaStatus.Text = "Формулата е вярна. Върху примерна маркировка: " + QuantitiesText.FormatNumber(value);
                FormulaStatus.Foreground = (System.Windows.Media.Brush)FindResource("PE.Brush.Primary");
            }
            else
            {
                FormulaStatus.Text = "Грешка: " + error;
                FormulaStatus.Foreground = (System.Windows.Media.Brush)FindResource("PE.Brush.Danger");
            }
        }

        private void FieldsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var field = FieldsList.SelectedItem as FormulaFieldModel;
            // When nothing is selected, all three detail texts are cleared instead of keeping the
            // previous field's details.
            FieldToken.Text = field != null ? field.Token : string.Empty;
            FieldDescription.Text = field != null ? field.Description : string.Empty;
            FieldExample.Text = field != null ? "Пример: " + field.Example + "   (примерна стойност " + field.SampleValue + ")" : string.Empty;
        }

        private void FieldsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InsertSelectedField();
        }

        private void InsertField_Click(object sender, RoutedEventArgs e)
        {
            InsertSelectedField();
        }

        private void InsertSelectedField()
        {
            var field = FieldsList.SelectedItem as FormulaFieldModel;
            if (field != null)
                InsertText(field.Token);
        }

        private void Operator_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
                return;

            // Each operator button carries its insert text in Tag. Arithmetic operators are padded
            // with spaces and parentheses are not.
            InsertText(button.Tag as string);
        }

        private void ClearFormula_Click(object sender, RoutedEventArgs e)
        {
            FormulaBox.Text = string.Empty;
            FormulaBox.Focus();
        }

        private void InsertText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            var caret = FormulaBox.CaretIndex;
            var current = FormulaBox.Text ?? string.Empty;
            // The caret is clamped into the text range before inserting.
            caret = Math.Max(0, Math.Min(caret, current.Length));

            // Setting Text resets the caret, so it is moved to just after the inserted text.
            // Example: with "LEN" and the caret at 3, inserting " * " gives "LEN * " with the
            // caret at 6.
            FormulaBox.Text = current.Insert(caret, text);
            FormulaBox.CaretIndex = caret + text.Length;
            FormulaBox.Focus();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            var header = (HeaderBox.Text ?? string.Empty).Trim();
            var kind = SelectedKind;

            if (header.Length == 0)
            {
                ShowError("Въведете име на колоната.");
                HeaderBox.Focus();
                return;
            }

            // Brackets are rejected because formulas reference columns as [Name], and a bracket
            // inside a name would break that reference.
            if (header.IndexOf('[') >= 0 || header.IndexOf(']') >= 0)
            {
                ShowError("Името не може да съдържа квадратни скоби - те ограждат колоните във формулите.");
                return;
            }

            // Names are compared case-insensitively in the current culture, so "Етаж" and "етаж"
            // count as duplicates.
            if (_existing.Any(x => string.Equals(x.Header, header, StringComparison.CurrentCultureIgnoreCase)))
            {
                ShowError("Вече има колона със същото име.");
                return;
            }

            var formula = (FormulaBox.Text ?? string.Empty).Trim();
            if (kind == CustomColumnKind.Formula)
            {
                string error;
                // Only formula columns need a non-empty formula that TryValidate accepts. The
                // message reuses the status line text computed by the live check.
                if (formula.Length == 0 || !FormulaEvaluator.TryValidate(formula, _existing, out error))
                {
                    ShowError(formula.Length == 0 ? "Въведете формула." : "Формулата е невалидна: " + FormulaStatus.Text);
                    return;
                }
            }

            // The key is generated from the existing columns. Formula is stored only for the
            // Formula kind and is empty otherwise. The new column starts visible.
            Column = new CustomColumnModel
            {
                Key = QuantitiesReports.CreateColumnKey(_existing),
                Header = header,
                Kind = kind,
                Formula = kind == CustomColumnKind.Formula ? formula : string.Empty,
                IsVisible = true
            };

            // Setting DialogResult closes the modal window, and the caller then reads Column.
            DialogResult = true;
        }

        private void ShowError(string message)
        {
            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves Column null.
            DialogResult = false;
        }
    }
}
