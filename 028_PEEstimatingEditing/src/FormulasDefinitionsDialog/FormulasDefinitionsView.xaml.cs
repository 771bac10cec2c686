/*
 * Code-behind for the five-column formula dialog. The constructor fills the field and function
 * lists from FormulaParser, creates any missing formula slot and hands the model to a new view
 * model. After that the radio buttons pick which slot is shown. The expression box is not bound:
 * each edit is copied by hand into the selected slot and checked at once by compiling it and
 * running it against the view model's sample row. Run shows the window modally and returns the
 * view model's model only when the dialog was accepted.
 */
using PECore;
using PEModel;
using System;
using System.Windows;
using System.Windows.Input;
using PETheme.Controls;

namespace PEEstimatingEditing.FormulasDefinitionsDialog
{
    public partial class FormulasDefinitionsView : DialogWindow
    {
        public FormulasDefinitionsViewModel ViewModel
        {
            get { return (FormulasDefinitionsViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Вдигнат, докато формулата се зарежда в полето. Използва се, за да не се записва
        /// при презареждането ѝ при смяна на бутона.
        /// </summary>
        private bool _showingFormula;

        public FormulasDefinitionsView(FormulasDefinitionsModel formulasDefinitionsModel)
        {
            InitializeComponent();

            // The field list shows the fields FormulaParser reports for RowModel, the same type
            // Validate parses against, so any field inserted from the list resolves there.
            FieldsList.ItemsSource = FormulaParser.GetFields(typeof(RowModel));
            FunctionsList.ItemsSource = FormulaParser.Functions;

            // Empty slots are filled in the caller's model itself, before the view model clones
            // it, so every slot chosen later is non-null.
            if (formulasDefinitionsModel.Formula01 == null)
            {
                formulasDefinitionsModel.Formula01 = new FormulaModel();
            }
            if (formulasDefinitionsModel.Formula02 == null)
            {
                formulasDefinitionsModel.Formula02 = new FormulaModel();
            }
            if (formulasDefinitionsModel.Formula03 == null)
            {
                formulasDefinitionsModel.Formula03 = new FormulaModel();
            }
            if (formulasDefinitionsModel.Formula04 == null)
            {
                formulasDefinitionsModel.Formula04 = new FormulaModel();
            }
            if (formulasDefinitionsModel.Formula05 == null)
            {
                formulasDefinitionsModel.Formula05 = new FormulaModel();
            }

            ViewModel = new FormulasDefinitionsViewModel(
                formulasDefinitionsModel,
                new Action(() =>
            {
                // Accept and cancel both set DialogResult before closing, which is what Run reads
                // after ShowDialog returns.
                DialogResult = true;
                Close();
            }),
                new Action(() =>
            {
                DialogResult = false;
                Close();
            })
            );

            // Escape closes without setting DialogResult, so it stays null and Run returns null,
            // the same as cancel.
            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };

            // The view model has already selected column 1, so the first slot's text is loaded and
            // validated before the window is shown.
            ShowSelectedFormula();
        }

        /// <summary>
        /// Формулата, която в момента е избрана и се показва/редактира.
        /// </summary>
        private FormulaModel SelectedFormula
        {
            // Slots 2 to 5 are checked first, and column 1 is the fallback whenever none of them
            // is flagged.
            get
            {
                FormulasDefinitionsModel model = ViewModel.FormulasDefinitionsModel;
                if (ViewModel.Formula02Selected) return model.Formula02;
                if (ViewModel.Formula03Selected) return model.Formula03;
                if (ViewModel.Formula04Selected) return model.Formula04;
                if (ViewModel.Formula05Selected) return model.Formula05;
                return model.Formula01;
            }
        }

        /// <summary>
        /// Зарежда в полето израза на избраната колона и актуализира проверката.
        /// </summary>
        private void ShowSelectedFormula()
        {
            // While the flag is raised, ExpressionBox_TextChanged neither writes the text back nor
            // validates it. Validate then runs once, after the load.
            _showingFormula = true;
            ExpressionBox.Text = SelectedFormula != null ? SelectedFormula.Text : string.Empty;
            _showingFormula = false;
            Validate();
        }

        /// <summary>
        /// Смяна на избраната колона.
        /// </summary>
        private void FormulaChanged(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still building the controls, before
            // ExpressionBox exists or a view model is assigned.
            if (ExpressionBox == null || ViewModel == null)
            {
                return;
            }
            ShowSelectedFormula();
        }

        // --- Вписване във формулата ---

        private void ExpressionBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Text set by ShowSelectedFormula is skipped here. Typing and Insert both pass
            // through, and the whole text is written into the selected slot.
            if (_showingFormula || ViewModel == null)
            {
                return;
            }

            FormulaModel selected = SelectedFormula;
            if (selected != null)
            {
                selected.Text = ExpressionBox.Text;
            }
            Validate();
        }

        /// <summary>
        /// Проверява формулата веднага при писане и показва резултата от нея за празен ред.
        /// </summary>
        private void Validate()
        {
            string text = ExpressionBox.Text;

            // An empty or whitespace-only formula counts as valid and only shows an informational
            // note, so it is never parsed.
            if (string.IsNullOrWhiteSpace(text))
            {
                SetStatus("info", (System.Windows.Media.Brush)FindResource("PE.Brush.InkFaint"),
                    "Празна формула - колоната няма да се показва.");
                return;
            }

            try
            {
                // DynamicInvoke runs the compiled formula on the view model's sample row. An
                // exception thrown inside the formula arrives wrapped, which is why the general
                // handler below uses GetBaseException.
                object result = FormulaParser.Parse(text, typeof(RowModel)).Compile().DynamicInvoke(ViewModel.SampleRow);
                SetStatus("check_circle", (System.Windows.Media.Brush)FindResource("PE.Brush.Primary"),
                    "Формулата е вярна. За празна позиция: " +
                    (result is double ? ((double)result).ToString("N2") : Convert.ToString(result)));
            }
            catch (FormulaException ex)
            {
                // Position is zero-based, so an error at position 0 is reported as character 1.
                SetStatus("error", (System.Windows.Media.Brush)FindResource("PE.Brush.Danger"),
                    ex.Message + " (знак " + (ex.Position + 1) + ")");
            }
            catch (Exception ex)
            {
                // GetBaseException returns the innermost exception, so the message shown is the
                // root cause and not the invocation wrapper.
                SetStatus("error", (System.Windows.Media.Brush)FindResource("PE.Brush.Danger"),
                    ex.GetBaseException().Message);
            }
        }

        private void SetStatus(string icon, System.Windows.Media.Brush brush, string message)
        {
            StatusIcon.Kind = icon;
            StatusIcon.Foreground = brush;
            StatusText.Foreground = brush;
            StatusText.Text = message;
        }

        // --- Вмъкване в полето ---

        private void FieldsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FormulaField field = FieldsList.SelectedItem as FormulaField;
            if (field != null)
            {
                Insert(field.Name, 0);
            }
        }

        private void FunctionsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FormulaFunction function = FunctionsList.SelectedItem as FormulaFunction;
            if (function != null)
            {
                // A caretBack of 1 leaves the caret between the parentheses. For example, "F()"
                // inserted at position 4 puts the caret at 4 + 3 - 1 = 6, just after "(".
                Insert(function.Name + "()", 1);
            }
        }

        /// <summary>
        /// Вмъква текста на курсора и слага курсора след него.
        /// </summary>
        private void Insert(string value, int caretBack)
        {
            int position = ExpressionBox.SelectionStart;
            // Assigning SelectedText replaces the current selection. It also raises TextChanged,
            // so the inserted text is saved and validated.
            ExpressionBox.SelectedText = value;
            ExpressionBox.SelectionLength = 0;
            ExpressionBox.CaretIndex = position + value.Length - caretBack;
            ExpressionBox.Focus();
        }

        public static FormulasDefinitionsModel Run(FormulasDefinitionsModel formulasDefinitionsModel)
        {
            FormulasDefinitionsView view = new FormulasDefinitionsView(formulasDefinitionsModel);
            view.ShowDialog();
            // DialogResult is true only when the accept command ran. Cancel and Escape both lead
            // to null.
            if (view.DialogResult == true)
            {
                return view.ViewModel.FormulasDefinitionsModel;
            }
            return null;
        }
    }
}
