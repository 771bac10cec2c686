/*
 * Collects a price factor, the resource kinds to change and the scope (whole file or the selected
 * row) for rescaling resource prices. ApplyButton_Click checks the factor and the kinds, then
 * stores the factor; for division it stores the reciprocal, so the caller always multiplies by
 * Factor. The caller should read Factor, Kinds and OnlySelectedRow only after a true DialogResult.
 */
using VelsaVo;
using VelsaVo.Editing;
using PETheme.Controls;
using PECommon.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace VelsaVoEditing
{
    /// <summary>
    /// Изпълнява <see cref="XdbMultiplyDialog.xaml"/>, с който цените на ресурсите в БДКСС се умножават или
    /// делят с число
    /// </summary>
    public partial class XdbMultiplyDialog : DialogWindow
    {
        /// <summary>
        /// Stays 1 until a successful apply, so a cancelled dialog reports a factor that leaves
        /// prices unchanged.
        /// </summary>
        private decimal _factor = decimal.One;
        /// <summary>
        /// Числото, с което да се умножават (или делят, ако е отметнато „да се раздели с“) цените
        /// </summary>
        public decimal Factor => _factor;

        /// <summary>
        /// Родовете ресурси (<see cref="XdbResourceKind"/>), чиито цени да се умножат, според
        /// отметнатите квадратчета
        /// </summary>
        public IList<XdbResourceKind> Kinds
        {
            get
            {
                // A new list is built from the checkboxes on every read, always in the order Work,
                // Material, Mechanization, Service.
                List<XdbResourceKind> kinds = new List<XdbResourceKind>();
                if (WorkCheck.IsChecked == true) kinds.Add(XdbResourceKind.Work);
                if (MaterialCheck.IsChecked == true) kinds.Add(XdbResourceKind.Material);
                if (MechanizationCheck.IsChecked == true) kinds.Add(XdbResourceKind.Mechanization);
                if (ServiceCheck.IsChecked == true) kinds.Add(XdbResourceKind.Service);
                return kinds;
            }
        }

        /// <summary>
        /// Дали цените да се умножат само в избрания ред (анализ или цена), а не във всички
        /// </summary>
        public bool OnlySelectedRow => SelectedRowRadio.IsChecked == true;

        /// <summary>
        /// Създава диалога
        /// </summary>
        /// <param name="selectedRow">Избраният ред или null, когато няма избран ред</param>
        public XdbMultiplyDialog(XdbEditorRow selectedRow)
        {
            InitializeComponent();
            // With no selected row the row option cannot be chosen, and since the whole-file
            // option is checked by default, OnlySelectedRow stays false.
            SelectedRowRadio.IsEnabled = selectedRow != null;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            decimal factor;
            // Spaces are removed and a comma becomes a point before an invariant parse that allows
            // only a decimal point: "1 234,5" becomes 1234.5, while "-2" and "1,234.5" (which
            // turns into "1.234.5") fail, and zero fails the positive check.
            if (!decimal.TryParse((FactorBox.Text ?? string.Empty).Trim().Replace(" ", string.Empty).Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out factor) ||
                factor <= decimal.Zero)
            {
                DialogService.Alert("Въведете положително число за коефициент.", "Умножаване на цените", 400);
                return;
            }

            // Both checks run before DialogResult is set, so a failed check keeps the dialog open
            // with its input intact.
            if (Kinds.Count == 0)
            {
                DialogService.Alert("Изберете поне един вид ресурси.", "Умножаване на цените", 400);
                return;
            }

            // Dividing by 4 stores 0.25; dividing by 3 stores 1/3 rounded to decimal precision.
            _factor = DivideRadio.IsChecked == true ? decimal.One / factor : factor;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
