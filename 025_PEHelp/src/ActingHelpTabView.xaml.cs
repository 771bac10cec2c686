/*
 * Code-behind for a help ribbon tab, whose content is defined in its XAML.
 */
using PETheme.Controls;

namespace PEHelp
{
    public partial class ActingHelpTabView : RibbonTab
    {
        public ActingHelpTabView()
        {
            InitializeComponent();
        }
    }
}
