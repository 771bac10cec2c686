/*
 * Items of the schedule's selectors: time scale, financial period, duration source and the table's
 * columns. Text is the visible label; a column option reports changes of IsVisible, which the view
 * copies onto the column of the same UniqueName.
 */
using PECore;
using PEModel;

namespace PESchedulingView
{
    public class TimeScaleOption
    {
        public GanttTimeScaleType Scale { get; set; }
        public string Text { get; set; }
    }

    public class FinancialPeriodOption
    {
        public FinancialPeriodType Period { get; set; }
        public string Text { get; set; }
    }

    public class DurationSourceOption
    {
        public DurationSourceType Source { get; set; }
        public string Text { get; set; }
    }

    public class ColumnOption : ViewModelBase
    {
        private bool isVisible = true;

        public string UniqueName { get; set; }
        public string Header { get; set; }

        /// <summary>Columns start visible unless the option says otherwise.</summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }
    }
}
