namespace PECore
{
    /// <summary>
    ///   Whether task durations are counted in working days or calendar days.
    /// </summary>
    public enum ScheduleCalendarType
    {
        // Task lengths are counted in working days; non-working days carry no time.
        WorkingDays,

        // Task lengths are counted in consecutive calendar days.
        CalendarDays
    }
}
