/*
 * Ribbon tab whose DataContext is an ExportTabViewModel reached through ViewModel; the setter
 * ignores null, so this property can never clear an existing context.
 */
using PETheme.Controls;

namespace PEExportView
{
    /// <summary>
    /// Interaction logic for ExportTabView.xaml
    /// </summary>
    public partial class ExportTabView : RibbonTab
    {
        public ExportTabViewModel ViewModel
        {
            get
            {
                return (ExportTabViewModel)DataContext;
            }
            set
            {
                if (value != null)
                {
                    DataContext = value;
                }
            }
        }
        public ExportTabView()
        {
            InitializeComponent();
        }
    }
}
