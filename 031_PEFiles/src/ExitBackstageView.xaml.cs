/*
 * Closes the program after the unsaved-changes prompt. Not a page: the Backstage closes and runs
 * FileSystemViewModel.ExitCommand when the entry is activated.
 */
using PETheme.Controls;

namespace PEFiles
{
    public partial class ExitBackstageView : BackstageItem
    {
        public ExitBackstageView()
        {
            InitializeComponent();
        }
    }
}
