/*
 * Code-behind for the tasks and notes backstage page; it only loads its markup.
 */
using PETheme.Controls;

namespace PETaskEditing
{
    public partial class TaskBackstageView : BackstageItem
    {
        public TaskBackstageView()
        {
            InitializeComponent();
        }
    }
}
