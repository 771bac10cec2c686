/*
 * The Open page: the open dialog, the recent files from FileSystemViewModel.History and, beside
 * them, the start content the main window puts there (the start-screen plugins).
 */
using PETheme.Controls;

namespace PEFiles
{
    public partial class OpenAdvancedBackstageView : BackstageItem
    {
        public OpenAdvancedBackstageView()
        {
            InitializeComponent();
        }

        public object StartContent
        {
            get { return StartContentHost.Content; }
            set { StartContentHost.Content = value; }
        }
    }
}
