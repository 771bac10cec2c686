/*
 * Status bar control that only loads its XAML and adds no behavior.
 */
using System.Windows.Controls;



namespace EldaDorView
{
    /// <summary>Status bar view.</summary>
    public partial class QuantitiesStatusView : UserControl
    {
        public QuantitiesStatusView()
        {
            InitializeComponent();
        }
    }
}
