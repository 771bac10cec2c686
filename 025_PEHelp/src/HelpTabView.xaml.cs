/*
 * Code-behind for the main help ribbon tab, whose content is defined in XAML.
 */
using PETheme.Controls;

namespace PEHelp
{
    public partial class HelpTabView : RibbonTab
    {
        public HelpTabView()
        {
            InitializeComponent();
        }
    }
}
