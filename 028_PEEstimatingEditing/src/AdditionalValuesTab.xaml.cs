/*
 * Ribbon tab with the estimate's additional-cost percentages (the named custom types included),
 * profit and add-ons, the selected row's "Спец." toggle and the profit and add-on definition
 * dialogs; its DataContext is the AdditionalValuesViewModel.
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
