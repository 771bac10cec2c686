/*
 * Shows the comparison of the open estimate with a file: a count of new, removed and changed
 * positions above a grid whose rows are coloured by their status.
 */
namespace PEEstimatingEditing
{
    using System.Collections.Generic;
    using System.Linq;
    using PETheme.Controls;

    /// <summary>
    /// Съпоставка на отворената сметка с файл.
    /// </summary>
    public partial class CompareEstimatingView : DialogWindow
    {
        public CompareEstimatingView(List<ComparisonLine> lines, string otherFileName)
        {
            this.InitializeComponent();
            this.Header = string.Format("Сравнение с „{0}“", otherFileName);
            this.SummaryText.Text = string.Format("Нови позиции тук: {0}   Липсващи тук: {1}   Променени: {2}   Еднакви: {3}",
                lines.Count(l => l.Status == ComparisonStatus.New),
                lines.Count(l => l.Status == ComparisonStatus.Removed),
                lines.Count(l => l.Status == ComparisonStatus.Changed),
                lines.Count(l => l.Status == ComparisonStatus.Same));
            this.LinesTable.ItemsSource = lines;
        }
    }
}
