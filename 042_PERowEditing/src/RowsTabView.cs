/*
 * Code-behind of the ribbon tab; the constructor only loads the XAML, where all its buttons and
 * menu items are declared.
 */
using PECore;
using PEModel;
using System.Windows;
using System.Windows.Controls;

namespace PERowEditing
{
    /// <summary>
    /// Interaction logic for RowsTabView.xaml
    /// </summary>
    public partial class RowsTabView : PETheme.Controls.RibbonTab
    {
        public RowsTabView()
        {
            InitializeComponent();
        }
    }
}
