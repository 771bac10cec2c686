/*
 * The estimate's results in a modal window; the caller sets the EstimatingModel as DataContext.
 */
namespace PEEstimatingEditing
{
    using PETheme.Controls;

    /// <summary>
    /// Крайните резултати на сметката: преки и допълнителни разходи по видове, печалба,
    /// човеко-часове, човеко-дни, брой клонове и редове.
    /// </summary>
    public partial class EstimatingResultView : DialogWindow
    {
        public EstimatingResultView()
        {
            this.InitializeComponent();
        }
    }
}
