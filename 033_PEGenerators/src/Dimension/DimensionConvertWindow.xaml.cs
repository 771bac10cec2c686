/*
 * Hosts the unit-conversion dialog. It makes the view model its DataContext and hands it a
 * delegate that closes the window, so Accept and Cancel can end the dialog from the view model.
 */
using PECore;
using PEDimesionService;
using PEGenerators.Dimension;
using PEModel;
using PETheme.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PEGenerators.Dimension
{
    /// <summary>
    /// Interaction logic for DimensionConvertWindow.xaml
    /// </summary>
    public partial class DimensionConvertWindow : DialogWindow
    {
        public DimensionConvertWindow(DimensionService dimensionService, RowModel selectedRow)
        {
            // Set before InitializeComponent so the XAML bindings find the view model when they
            // load.
            ViewModel = new ViewModel(dimensionService, selectedRow, CloseAction);
            InitializeComponent();
            this.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            };
        }

        public ViewModel ViewModel
        {
            get => (ViewModel)this.DataContext;
            set => this.DataContext = value;
        }

        private void CloseAction()
        {
            this.Close();
        }

    }
}
