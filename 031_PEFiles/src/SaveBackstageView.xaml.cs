/*
 * Saves the estimate or the active secondary document; one with no file on disk asks where. Not
 * a page: the Backstage closes and runs FileSystemViewModel.SaveCommand when the entry is
 * activated.
 */
using PETheme.Controls;

namespace PEFiles
{
    public partial class SaveBackstageView : BackstageItem
    {
        public SaveBackstageView()
        {
            InitializeComponent();
        }
    }
}
