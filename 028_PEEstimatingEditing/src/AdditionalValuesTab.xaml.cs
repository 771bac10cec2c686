/*
 * Ribbon tab with the estimate's additional-cost percentages, profit and add-ons; its DataContext is
 * the AdditionalValuesViewModel.
 */
namespace PEEstimatingEditing
{
    using PETheme.Controls;

    /// <summary>
    /// Interaction logic for AdditionalValuesTab.xaml
    /// </summary>
    public partial class AdditionalValuesTab : RibbonTab
    {
        public AdditionalValuesTab()
        {
            this.InitializeComponent();
        }
    }
}
