/*
 * Code-behind for a status user control; its constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace PEActsView
{
    public partial class ActsStatusView : UserControl
    {
        public ActsStatusView() => InitializeComponent();
    }
}
