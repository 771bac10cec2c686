/*
 * A ribbon tab of the database editor whose constructor only loads its XAML; its buttons are bound
 * to the commands of XdbEditorViewModel, which is the tab's DataContext.
 */
using PETheme.Controls;

namespace VelsaVoEditing
{
    public partial class XdbViewsTabView : RibbonTab
    {
        public XdbViewsTabView()
        {
            InitializeComponent();
        }
    }
}
