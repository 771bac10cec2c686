/*
 * Code-behind for a ribbon tab; its constructor only loads the tab's XAML content.
 */
using PETheme.Controls;

namespace PEActsView
{
    public partial class ActsSketchTabView : RibbonTab
    {
        public ActsSketchTabView()
        {
            InitializeComponent();
        }
    }
}
