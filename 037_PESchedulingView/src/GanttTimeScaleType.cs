/*
 * Units a Gantt chart time scale can be laid out in, from days to years.
 */
namespace PESchedulingView
{
    /// <summary>
    /// Единица протяжённости временной шкалы диаграммы Ганта.
    /// </summary>
    public enum GanttTimeScaleType
    {
        Days,
        Weeks,
        TenDays,
        Months,
        Quarters,
        Years
    }
}
