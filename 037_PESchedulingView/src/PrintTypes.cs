/*
 * Print job options: sheet size, sheet orientation, and which schedule view is printed. Sheet size
 * and orientation set the renderer's page size, and sheet size sets its export resolution.
 */
namespace PESchedulingView
{
    /// <summary>
    /// Формат листа печати.
    /// </summary>
    public enum PrintPaperFormat
    {
        A4,
        A3,
        A2,
        A1,
        A0
    }

    /// <summary>
    /// Ориентация листа печати.
    /// </summary>
    public enum PrintOrientation
    {
        Landscape,
        Portrait
    }

    /// <summary>
    /// Что именно печатается.
    /// </summary>
    public enum SchedulePrintMode
    {
        Gantt,
        Network,
        Workforce,
        MachineSchedule,
        MachineDiagrams,
        MaterialDiagrams,
        Financial,
        ExecutionProgress,
        ActingProgress
    }
}
