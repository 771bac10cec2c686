/*
 * The timber schedule: every markup of material timber becomes rows of the schedule. Lines,
 * polylines and series are members of section b×h (the markup's width and height) cut into pieces
 * (one per segment or series member); rows merge equal subject, section and piece length across
 * markups. Polygon areas are boards measured by area, with the height as their thickness. Totals
 * sum the rows per section. FindSuspects lists the markups without material whose subject names a
 * timber element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EldaDor
{
    /// <summary>
    /// One row of the timber schedule, or one total per section when it is in Totals.
    /// </summary>
    public sealed class TimberScheduleRow
    {
        public TimberScheduleRow()
        {
            Subject = string.Empty;
            Pages = string.Empty;
            SectionText = string.Empty;
        }

        public int Number { get; set; }
        public Guid MarkupId { get; set; }
        public TimberRowKind Kind { get; set; }

        public string KindName
        {
            get { return Kind == TimberRowKind.Board ? "Дъски" : "Греди"; }
        }

        public string Subject { get; set; }
        public string Pages { get; set; }

        /// <summary>Сечение b×h в cm; при дъските - дебелината.</summary>
        public string SectionText { get; set; }
        public double PieceLength { get; set; }
        public int Count { get; set; }
        public double TotalLength { get; set; }
        public double Area { get; set; }
        public double Volume { get; set; }
    }

    public sealed class TimberSchedule
    {
        /// <summary>
        /// Subjects that name a timber element: beams, boards, battens, rafters, joists, planks.
        /// </summary>
        private static readonly Regex TimberWords = new Regex(
            "дърв|дъск|гред|летв|ребр|мертек|талп|обшив|бичм|шперплат|osb",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private TimberSchedule()
        {
            Rows = new List<TimberScheduleRow>();
            Totals = new List<TimberScheduleRow>();
        }

        public IList<TimberScheduleRow> Rows { get; private set; }
        public IList<TimberScheduleRow> Totals { get; private set; }

        public double TotalVolume
        {
            get { return Rows.Sum(x => x.Volume); }
        }

        /// <param name="pageNumber">0 = всички страници; > 0 = само тази страница.</param>
        public static TimberSchedule Build(QuantitiesDocumentModel document, int pageNumber = 0)
        {
            var schedule = new TimberSchedule();
            if (document == null)
            {
                return schedule;
            }

            var markups = document.Markups
                .Where(x => x.Material == MarkupMaterial.Timber && IsTimberType(x.Type)
                    && (pageNumber <= 0 || x.PageNumber == pageNumber))
                .ToList();

            // Members: one row per subject, section and piece length, longest pieces first.
            var pieces = markups.Where(x => x.Type != MarkupType.PolygonArea)
                .SelectMany(x => SteelTakeoff.PieceLengths(x, Scale(document, x)).Select(length => new { Markup = x, Length = length }))
                .GroupBy(x => new { Subject = (x.Markup.Subject ?? string.Empty).Trim(), x.Markup.Width, x.Markup.Height, x.Length })
                .OrderBy(x => x.Key.Width).ThenBy(x => x.Key.Height)
                .ThenBy(x => x.Key.Subject, StringComparer.CurrentCultureIgnoreCase)
                .ThenByDescending(x => x.Key.Length);
            foreach (var group in pieces)
            {
                var count = group.Count();
                schedule.Rows.Add(new TimberScheduleRow
                {
                    MarkupId = group.First().Markup.Id,
                    Kind = TimberRowKind.Member,
                    Subject = group.Key.Subject,
                    Pages = SteelSchedule.DescribePages(group.Select(x => x.Markup)),
                    SectionText = Section(group.Key.Width, group.Key.Height),
                    PieceLength = group.Key.Length,
                    Count = count,
                    TotalLength = group.Key.Length * count,
                    Volume = group.Key.Length * count * Math.Max(0, group.Key.Width) * Math.Max(0, group.Key.Height)
                });
            }

            // Boards: one row per subject and thickness, the area summed over the markups.
            var boards = markups.Where(x => x.Type == MarkupType.PolygonArea)
                .GroupBy(x => new { Subject = (x.Subject ?? string.Empty).Trim(), x.Height })
                .OrderBy(x => x.Key.Height)
                .ThenBy(x => x.Key.Subject, StringComparer.CurrentCultureIgnoreCase);
            foreach (var group in boards)
            {
                var area = group.Sum(x => x.Measurement.Area);
                schedule.Rows.Add(new TimberScheduleRow
                {
                    MarkupId = group.First().Id,
                    Kind = TimberRowKind.Board,
                    Subject = group.Key.Subject,
                    Pages = SteelSchedule.DescribePages(group),
                    SectionText = Thickness(group.Key.Height),
                    Count = group.Count(),
                    Area = area,
                    Volume = area * Math.Max(0, group.Key.Height)
                });
            }

            for (var i = 0; i < schedule.Rows.Count; i++)
            {
                schedule.Rows[i].Number = i + 1;
            }

            foreach (var group in schedule.Rows.GroupBy(x => new { x.Kind, x.SectionText }))
            {
                schedule.Totals.Add(new TimberScheduleRow
                {
                    Kind = group.Key.Kind,
                    SectionText = group.Key.SectionText,
                    Count = group.Sum(x => x.Count),
                    TotalLength = group.Sum(x => x.TotalLength),
                    Area = group.Sum(x => x.Area),
                    Volume = group.Sum(x => x.Volume)
                });
            }

            return schedule;
        }

        /// <summary>
        /// Markups of a timber type without material, not steel by profile, whose subject names a
        /// timber element.
        /// </summary>
        public static List<MarkupModel> FindSuspects(QuantitiesDocumentModel document)
        {
            if (document == null)
            {
                return new List<MarkupModel>();
            }

            return document.Markups
                .Where(x => x.Material == MarkupMaterial.None && IsTimberType(x.Type)
                    && string.IsNullOrWhiteSpace(x.Profile)
                    && !string.IsNullOrWhiteSpace(x.Subject) && TimberWords.IsMatch(x.Subject))
                .ToList();
        }

        private static bool IsTimberType(MarkupType type)
        {
            return type == MarkupType.Series || type == MarkupType.Length
                || type == MarkupType.Polyline || type == MarkupType.PolygonArea;
        }

        private static double Scale(QuantitiesDocumentModel document, MarkupModel markup)
        {
            var calibration = document.FindCalibration(markup.PageNumber);
            return calibration == null ? 0 : calibration.ScaleFactor;
        }

        /// <summary>Width and height in metres shown in centimetres: 0.05 and 0.1 give "5×10".</summary>
        private static string Section(double width, double height)
        {
            if (width <= 0 && height <= 0)
            {
                return string.Empty;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0:0.#}×{1:0.#}", width * 100, height * 100);
        }

        private static string Thickness(double height)
        {
            return height > 0 ? string.Format(CultureInfo.CurrentCulture, "δ {0:0.#}", height * 100) : string.Empty;
        }
    }
}
