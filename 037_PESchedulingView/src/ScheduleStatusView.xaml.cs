/*
 * Code-behind that only loads the status bar's zoom buttons from XAML.
 */
namespace PESchedulingView
{
    public partial class ScheduleStatusView
    {
        public ScheduleStatusView()
        {
            InitializeComponent();
        }
    }
}
