/*
 * Describes what a printed or exported schedule contains: table columns, each with a function that
 * turns an activity into cell text, and an options object with its default values. Also gives the
 * page size and the export resolution for each paper format. Page sizes are in the 1/96 inch units
 * WPF uses for layout.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PETheme;
using Brushes = System.Windows.Media.Brushes;

namespace PESchedulingView
{
    /// <summary>
    /// Колона в печатания линеен график.
    /// </summary>
    public class PrintColumn
    {
        public string UniqueName;
        public string Header;
        public double Width;
        public TextAlignment Alignment;
        /// <summary>
        /// Produces the cell text of this column for one activity row.
        /// </summary>
        public Func<PEModel.ScheduleActivityModel, string> Value;
    }

    /// <summary>
    /// Настройки на печатания линеен график.
    /// </summary>
    public class SchedulePrintOptions
    {
        public PrintPaperFormat Paper;
        public PrintOrientation Orientation;
        public GanttTimeScaleType? Scale;
        public double ScalePercent = 100;
        public double TablePercent = 35;
        public bool IncludeTable = true;
        public bool IncludeWorkforce = true;
        public SchedulingView.GanttProgressKind ProgressKind;
        /// <summary>
        /// Starts empty, so a caller must add columns for the printed table to have any.
        /// </summary>
        public List<PrintColumn> Columns = new List<PrintColumn>();
        public string Title = "Линеен график";
        public List<SchedulingView.GanttProgressMarker> ProgressMarkers = new List<SchedulingView.GanttProgressMarker>();
    }

    /// <summary>
    /// Общи метрики на страницата за печат и експорт на линейния график.
    /// </summary>
    internal static class PrintPageMetrics
    {
        // Размер на страницата в единици от 1/96 инча.
        internal static Size PageSizeOf(PrintPaperFormat paper, PrintOrientation orientation)
        {
            double width, height;
            // Any format not listed here, including A4 itself, falls to the default branch and
            // gets the A4 size.
            switch (paper)
            {
                case PrintPaperFormat.A0: width = 3178.6; height = 4494.0; break;
                case PrintPaperFormat.A1: width = 2245.0; height = 3178.6; break;
                case PrintPaperFormat.A2: width = 1587.4; height = 2245.0; break;
                case PrintPaperFormat.A3: width = 1122.5; height = 1587.4; break;
                default: width = 793.7; height = 1122.5; break; // A4
            }

            // The table stores portrait sizes, and landscape just swaps the sides, for example A1
            // landscape gives 3178.6 by 2245.0.
            return orientation == PrintOrientation.Portrait
                ? new Size(width, height)
                : new Size(height, width);
        }

        // Резолюция при експорт според формата – по-големите формати
        // се растеризират с по-ниска резолюция.
        internal static double ExportDpiOf(PrintPaperFormat paper)
        {
            // A3, A4 and any other format not listed get 200.
            switch (paper)
            {
                case PrintPaperFormat.A0: return 96;
                case PrintPaperFormat.A1: return 120;
                case PrintPaperFormat.A2: return 150;
                default: return 200;
            }
        }
    }
}
