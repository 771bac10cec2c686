/*
 * Saves the estimate or the active secondary document under a new name. Not a page: the Backstage closes and runs
 * FileSystemViewModel.SaveAsCommand when the entry is activated.
 */
using PETheme.Controls;

namespace PEFiles
{
    public partial class SaveAsBackstageView : BackstageItem
    {
        public SaveAsBackstageView()
        {
            InitializeComponent();
        }
    }
}
