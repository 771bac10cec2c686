/*
 * Code-behind that only loads the calculations ribbon tab from XAML.
 */
using PEModel;

namespace PESchedulingView
{
    public partial class ScheduleCalculationsTabView
    {
        public ScheduleCalculationsTabView()
        {
            InitializeComponent();
        }
    }
}
