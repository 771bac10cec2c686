/*
 * Ribbon tab of estimating tools; its buttons and layout come entirely from its XAML markup.
 */
namespace PEEstimatingEditing
{
    using PETheme.Controls;

    /// <summary>
    /// Interaction logic for EstimatingInformationTab.xaml
    /// </summary>
    public partial class EstimatingInformationTab : RibbonTab
    {
        public EstimatingInformationTab()
        {
            this.InitializeComponent();
        }
    }
}
