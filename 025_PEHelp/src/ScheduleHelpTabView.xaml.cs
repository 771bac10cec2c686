/*
 * Code-behind for another help ribbon tab, with its layout defined in XAML.
 */
using PETheme.Controls;

namespace PEHelp
{
    public partial class ScheduleHelpTabView : RibbonTab
    {
        public ScheduleHelpTabView()
        {
            InitializeComponent();
        }
    }
}
