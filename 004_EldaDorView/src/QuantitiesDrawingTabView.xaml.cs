/*
 * Ribbon tab of the quantities document; its buttons bind to QuantitiesViewModel, the DataContext
 * given by QuantitiesHost.
 */
using PETheme.Controls;

namespace EldaDorView
{
    public partial class QuantitiesDrawingTabView : RibbonTab
    {
        public QuantitiesDrawingTabView()
        {
            InitializeComponent();
        }
    }
}
