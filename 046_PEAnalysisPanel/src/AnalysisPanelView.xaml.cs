/*
 * The analysis drawer of the main window: the selected row's resources in an editable grid
 * (AnalisysTable), bound through the window's EstimatingModel. The window subscribes to the
 * grid's RowEditEnded and keeps its grouping with GroupDescriptorHelper.
 */
using System.Windows.Controls;

namespace PEAnalysisPanel
{
    public partial class AnalysisPanelView : UserControl
    {
        public AnalysisPanelView()
        {
            InitializeComponent();
        }
    }
}
