/*
 * The Excel import window. The caller shows it modally and then reads EstimatingModel: the estimate
 * built when Import was pressed, or null when the window was closed or cancelled.
 */
using System.Windows;
using PEDimesionService;
using PEModel;
using PETheme.Controls;

namespace PEImportView
{
    public partial class ImportFromExeclView : DialogWindow
    {
        private readonly ImportViewModel _viewModel;

        /// <summary>
        /// Stays null unless Import is pressed.
        /// </summary>
        public EstimatingModel EstimatingModel { get; private set; }

        public ImportFromExeclView(DimensionService dimensionService)
        {
            InitializeComponent();

            _viewModel = new ImportViewModel(dimensionService);
            DataContext = _viewModel;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            EstimatingModel = _viewModel.Import();
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
