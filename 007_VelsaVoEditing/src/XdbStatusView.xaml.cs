/*
 * Code-behind that only loads the status bar of the database editor: the counts of the base, the
 * figures of the selected position and the result of the last validation.
 */
namespace VelsaVoEditing
{
    public partial class XdbStatusView
    {
        public XdbStatusView()
        {
            InitializeComponent();
        }
    }
}
