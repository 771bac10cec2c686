/*
 * The New page: a new estimate, a new document of each secondary program, and the Excel imports.
 * The commands come from FileSystemViewModel through the window's data context; the secondary
 * documents are handed over by the main window once they exist.
 */
using PECommon.Services;
using PETheme.Controls;

namespace PEFiles
{
    public partial class NewBackstageView : BackstageItem
    {
        public NewBackstageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One button per document, in the order given; each starts its document through
        /// NewSecondaryCommand.
        /// </summary>
        public void SetDocuments(params ISecondaryDocument[] documents)
        {
            Documents.ItemsSource = documents;
        }
    }
}
