/*
 * The notes drawer of the main window: the selected row's notes, edited in place, and whether
 * they go into the export. Bound through the window's EstimatingModel.
 */
using System.Windows.Controls;

namespace PEAnalysisPanel
{
    public partial class UnitResultPane : UserControl
    {
        public UnitResultPane()
        {
            InitializeComponent();
        }
    }
}
