/*
 * Ribbon tab whose constructor loads the markup declaring nine help menu entries.
 */
using PEHelp.Properties;
using System.Windows.Controls;

namespace PEHelp
{
    public partial class QuantitiesHelpTabView : PETheme.Controls.RibbonTab
    {
        public QuantitiesHelpTabView()
        {
            InitializeComponent();
        }
    }
}
