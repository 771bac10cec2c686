/*
 * Lists the estimate's variants (snapshots kept in the file) and saves the current estimate as a
 * new one, restores the selected one into the estimate or deletes it, all through VariantsService.
 * The list is a plain List, so the grid is refilled after every change.
 */
namespace PEEstimatingEditing
{
    using System.Linq;
    using System.Windows;
    using PEModel;
    using PETheme.Controls;

    /// <summary>
    /// Варианти на сметката: запис, разглеждане и възстановяване.
    /// </summary>
    public partial class VariantsView : DialogWindow
    {
        private readonly EstimatingModel _estimatingModel;

        public VariantsView(EstimatingModel estimatingModel)
        {
            this.InitializeComponent();
            _estimatingModel = estimatingModel;
            this.Refresh();
        }

        private void Refresh()
        {
            this.VariantsTable.ItemsSource = _estimatingModel.Variants.ToList();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            string name = MessageDialog.Prompt("Име на варианта:", "Нов вариант", "Вариант " + (_estimatingModel.Variants.Count + 1));
            if (name == null)
                return;

            VariantsService.SnapshotCurrent(_estimatingModel, name.Trim());
            // The variant travels with the file, so the estimate has to be saved again.
            _estimatingModel.IsModelChanged = true;
            this.Refresh();
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.VariantsTable.SelectedItem is VariantModel variant && VariantsService.LoadVariant(_estimatingModel, variant))
                this.Close();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.VariantsTable.SelectedItem is VariantModel variant)
            {
                VariantsService.DeleteVariant(_estimatingModel, variant);
                this.Refresh();
            }
        }
    }
}
