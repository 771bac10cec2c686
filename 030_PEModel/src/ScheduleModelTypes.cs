/*
 * Defines which text a schedule bar shows, plus a structure for a range of days.
 */
using PECore;

namespace PEModel
{
    public enum ScheduleBarTextType
    {
        None,
        Name,
        Number,
        Workers,
        Duration,
        StartDate,
        FinishDate,
    }

    /// <summary>
    /// Holds the first and last day indexes of a range together with its length.
    /// </summary>
    public struct ScheduleDayRange
    {
        public int First;
        public int Last;
        public double Length;
    }
}
