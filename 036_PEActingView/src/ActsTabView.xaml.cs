/*
 * Code-behind for the Acts ribbon tab, whose XAML binds the act and report commands.
 */
using PETheme.Controls;

namespace PEActingView
{
    /// <summary>
    /// Таб на лентата за работа с актове.
    /// </summary>
    public partial class ActsTabView : RibbonTab
    {
        public ActsTabView()
        {
            InitializeComponent();
        }
    }
}
