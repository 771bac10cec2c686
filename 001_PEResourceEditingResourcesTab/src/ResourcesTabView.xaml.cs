/*
 * Code-behind of the resources ribbon tab; the constructor only loads the XAML, where all its
 * buttons and menu items are declared and bound to ResourcesTabViewModel.
 */
namespace PEResourceEditing.ResourcesTab
{
    /// <summary>
    /// Interaction logic for ResourcesTabView.xaml
    /// </summary>
    public partial class ResourcesTabView : PETheme.Controls.RibbonTab
    {
        public ResourcesTabView()
        {
            InitializeComponent();
        }
    }
}
