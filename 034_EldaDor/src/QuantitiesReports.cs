/*
 * Turns a document's markups into summary and grouped report tables, and reads rebar notes into a
 * bar schedule. ReportableMarkups filters the markups first. BuildSummary groups them by a fixed
 * set of fields, while BuildReport filters by subject and groups by one field chosen through
 * GetGroupingValue. Both builders fill custom columns through PopulateAggregatedCustomValues,
 * which only sums values already stored on the markups, so RefreshComputedColumns must run before
 * a report is built for formula values to be current. RebarNotation parses note text into
 * RebarItem values, and RebarSchedule.Build turns every parsed text markup into numbered rows and
 * per-diameter totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EldaDor
{
    /// <summary>
    /// Групиране и подсумиране над списъка с markup-и.
    /// </summary>
    public static class QuantitiesReports
    {
        /// <summary>
        /// Group keys that start with this prefix, in any letter case, name a custom column:
        /// "custom:c3" reads the markup's value stored under key "c3".
        /// </summary>
        public const string CustomGroupPrefix = "custom:";

        /// <summary>
        /// Reports exclude the calibration markups and the "Space" cut-out markups.
        /// </summary>
        public static IEnumerable<MarkupModel> ReportableMarkups(IEnumerable<MarkupModel> markups)
        {
            // The filter is lazy, so the result is evaluated again each time it is enumerated.
            return markups
                .Where(x => x.Type != MarkupType.Calibration)
                .Where(x => x.Type != MarkupType.Space);
        }

        /// <summary>
        /// Builds one row per distinct combination of the key fields below. Null Subject,
        /// DrawingName and Unit become empty strings, so null and empty values share a row. Rows
        /// are ordered by page, then type, then subject.
        /// </summary>
        public static List<QuantitySummaryRowModel> BuildSummary(IEnumerable<MarkupModel> markups, IList<CustomColumnModel> customColumns)
        {
            return ReportableMarkups(markups)
                .GroupBy(x => new
                {
                    // Count markups never merge with any other count markup, so every
                    // one of them keeps its own row (keyed by its unique Id).
                    Id = x.Type == MarkupType.Count ? x.Id : Guid.Empty,
                    x.PageNumber,
                    x.Type,
                    Subject = x.Subject ?? string.Empty,
                    DrawingName = x.DrawingName ?? string.Empty,
                    x.Height,
                    x.Width,
                    Unit = x.Unit ?? string.Empty
                })
                .Select(group =>
                {
                    var row = new QuantitySummaryRowModel
                    {
                        PageNumber = group.Key.PageNumber,
                        Type = group.Key.Type,
                        Subject = group.Key.Subject,
                        DrawingName = group.Key.DrawingName,
                        Height = group.Key.Height,
                        Width = group.Key.Width,
                        Unit = group.Key.Unit
                    };

                    // Each measurement is a plain sum over the group: two markups with lengths 3.5
                    // and 2 and equal key fields give one row with Length 5.5 and MarkupCount 2.
                    row.Length = group.Sum(x => x.Measurement.Length);
                    row.Area = group.Sum(x => x.Measurement.Area);
                    row.Volume = group.Sum(x => x.Measurement.Volume);
                    row.Framing = group.Sum(x => x.Measurement.Framing);
                    row.Quantity = group.Sum(x => x.Quantity);
                    row.MarkupCount = group.Count();
                    // Custom columns are filled last from the same markups, and only formula
                    // columns get a value.
                    PopulateAggregatedCustomValues(row, group.ToList(), customColumns);
                    return row;
                })
                .OrderBy(x => x.PageNumber)
                .ThenBy(x => x.Type)
                .ThenBy(x => x.Subject)
                .ToList();
        }

        /// <summary>
        /// Filters markups by subject, groups them by one field and sums each group into a report
        /// row; rows are ordered by their group label.
        /// </summary>
        public static List<ReportRowModel> BuildReport(IEnumerable<MarkupModel> markups, IList<CustomColumnModel> customColumns, string subjectFilter, bool blankSubjectOnly, string groupFieldKey)
        {
            List<MarkupModel> reportable = ReportableMarkups(markups)
                .Where(x =>
                {
                    // With no subject filter and no blank-only flag, every markup is kept; a
                    // filter made only of whitespace counts as no filter.
                    if (string.IsNullOrWhiteSpace(subjectFilter) && !blankSubjectOnly)
                    {
                        return true;
                    }

                    // With the blank-only flag set, markups without a subject pass here. Markups
                    // with a subject still reach the comparison below, so a non-empty filter
                    // combined with the flag keeps both blank and matching subjects.
                    if (blankSubjectOnly && string.IsNullOrWhiteSpace(x.Subject))
                    {
                        return true;
                    }

                    // The comparison ignores case under the current culture. With an empty filter
                    // and the flag set, a subject with text never equals the filter, so it is
                    // dropped.
                    return string.Equals(x.Subject, subjectFilter, StringComparison.CurrentCultureIgnoreCase);
                })
                .ToList();

            // A blank group key falls back to grouping by drawing name.
            string key = string.IsNullOrWhiteSpace(groupFieldKey) ? "DrawingName" : groupFieldKey;
            // The label is the filter text itself; without a filter, a fixed label tells
            // blank-only reports apart from mixed ones.
            string typeLabel = string.IsNullOrWhiteSpace(subjectFilter)
                ? (blankSubjectOnly ? "Без име" : "Смесен")
                : subjectFilter;

            // Null group keys form their own group, and any blank key is shown under a fixed
            // placeholder label.
            return reportable
                .GroupBy(x => GetGroupingValue(x, key))
                .Select(group =>
                {
                    List<MarkupModel> rows = group.ToList();
                    var row = new ReportRowModel
                    {
                        GroupValue = string.IsNullOrWhiteSpace(group.Key) ? "Без стойност" : group.Key,
                        TypeLabel = typeLabel,
                        Unit = ResolveUnit(rows)
                    };

                    row.Quantity = rows.Sum(x => x.Quantity);
                    row.Length = rows.Sum(x => x.Measurement.Length);
                    row.Area = rows.Sum(x => x.Measurement.Area);
                    row.Volume = rows.Sum(x => x.Measurement.Volume);
                    row.Framing = rows.Sum(x => x.Measurement.Framing);
                    row.MarkupCount = rows.Count;
                    PopulateAggregatedCustomValues(row, rows, customColumns);
                    return row;
                })
                .OrderBy(x => x.GroupValue)
                .ToList();
        }

        /// <summary>
        /// Maps a group field key to the text a markup is grouped under. Keys are matched
        /// case-sensitively, except for the custom prefix. An unknown key returns an empty string,
        /// which puts every markup into one group.
        /// </summary>
        public static string GetGroupingValue(MarkupModel markup, string groupFieldKey)
        {
            switch (groupFieldKey)
            {
                case "Type":
                    return QuantitiesText.Describe(markup.Type);
                case "DrawingName":
                    return markup.DrawingName;
                case "Subject":
                    return markup.Subject;
                case "Unit":
                    return markup.Unit;
                // Height and width are rounded to two decimals in the current culture before
                // grouping, so 2.5 and 2.504 both become "2.5" and share a group.
                case "Height":
                    return markup.Height.ToString("0.##");
                case "Width":
                    return markup.Width.ToString("0.##");
                case "Material":
                    return QuantitiesText.Describe(markup.Material);
                case "Profile":
                    // Steel data, when present, takes the place of the free-text profile and
                    // grade. The text values are trimmed, so surrounding spaces do not split a
                    // group.
                    return markup.Steel != null ? markup.Steel.Label : (markup.Profile ?? string.Empty).Trim();
                case "Grade":
                    return markup.Steel != null ? markup.Steel.Grade : (markup.Grade ?? string.Empty).Trim();
                case "Mark":
                    return (markup.Mark ?? string.Empty).Trim();
                default:
                    // Only the prefix test ignores case; the rest of the key is passed on
                    // unchanged as the column key.
                    if (groupFieldKey != null && groupFieldKey.StartsWith(CustomGroupPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return markup[groupFieldKey.Substring(CustomGroupPrefix.Length)];
                    }

                    return string.Empty;
            }
        }

        /// <summary>
        /// Recomputes every "Формула" custom column of a single markup from
        /// that markup's own field values. Call this when a markup's data or the columns
        /// themselves change.
        /// </summary>
        public static void RefreshComputedColumns(MarkupModel markup, IList<CustomColumnModel> customColumns)
        {
            // A null markup or a null column list leaves everything unchanged.
            if (markup == null || customColumns == null)
            {
                return;
            }

            // Formula columns are evaluated in list order, and each result is stored on the markup
            // before the next column is evaluated.
            foreach (CustomColumnModel column in customColumns.Where(x => x.Kind == CustomColumnKind.Formula))
            {
                string value;
                try
                {
                    // The number passes through FormatNumber, so it is stored as the same text
                    // that the reports later read back with ParseNumber.
                    value = QuantitiesText.FormatNumber(FormulaEvaluator.Evaluate(column.Formula, markup, customColumns));
                }
                catch (Exception)
                {
                    // Any exception from evaluating or formatting leaves this cell empty, and the
                    // remaining columns and markups are still refreshed.
                    value = string.Empty;
                }

                // The result always replaces whatever the markup held under that key.
                markup[column.Key] = value;
            }
        }

        /// <summary>
        /// Refreshes the formula columns on every markup of the document; the document and its
        /// column list must not be null.
        /// </summary>
        public static void RefreshComputedColumns(QuantitiesDocumentModel document)
        {
            // A document without formula columns skips the loop over its markups entirely.
            if (!document.CustomColumns.Any(x => x.Kind == CustomColumnKind.Formula))
            {
                return;
            }

            // The column list is copied once, and that one copy is passed to every markup.
            List<CustomColumnModel> columns = document.CustomColumns.ToList();
            foreach (MarkupModel markup in document.Markups)
            {
                RefreshComputedColumns(markup, columns);
            }
        }

        /// <summary>
        /// Returns the smallest unused key of the form c1, c2, and so on, compared
        /// case-insensitively: with existing keys "c1" and "C2" it returns "c3", and with only "c2"
        /// it returns "c1".
        /// </summary>
        public static string CreateColumnKey(IEnumerable<CustomColumnModel> existing)
        {
            var keys = new HashSet<string>(existing.Select(x => x.Key), StringComparer.OrdinalIgnoreCase);
            int index = 1;
            while (true)
            {
                string key = "c" + index.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (!keys.Contains(key))
                {
                    return key;
                }

                index++;
            }
        }

        /// <summary>
        /// Shared by the summary and report builders; a null column list leaves the row without
        /// custom values.
        /// </summary>
        private static void PopulateAggregatedCustomValues(ReportRowBase row, IList<MarkupModel> markups, IList<CustomColumnModel> customColumns)
        {
            if (customColumns == null)
            {
                return;
            }

            foreach (CustomColumnModel column in customColumns)
            {
                row[column.Key] = ResolveAggregateValue(column, markups);
            }
        }

        private static string ResolveAggregateValue(CustomColumnModel column, IList<MarkupModel> markups)
        {
            // Formula values sum across the group; every other column kind is left blank,
            // because it has no meaningful aggregation.
            if (column.Kind != CustomColumnKind.Formula)
            {
                return string.Empty;
            }

            // Sums the values already stored on each markup, so the result reflects the last
            // refresh: stored values "2" and "3.5" give 5.5, formatted by FormatNumber.
            double sum = markups.Sum(x => QuantitiesText.ParseNumber(x[column.Key]));
            // A zero sum is written as the literal "0" instead of going through FormatNumber.
            return sum != 0d ? QuantitiesText.FormatNumber(sum) : "0";
        }

        private static string ResolveUnit(IEnumerable<MarkupModel> group)
        {
            // The first non-blank unit in group order wins, and the other units in the group are
            // not compared; a group with no unit gets an empty string.
            return group.Select(x => x.Unit).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
        }
    }

    /// <summary>
    /// Една позиция армировка.
    /// </summary>
    public sealed class RebarItem
    {
        public RebarItem()
        {
            // A new item counts once until the parser or the caller sets a multiplier.
            Multiplier = 1;
        }

        /// <summary>Колко пъти се повтаря целият запис (2x N12 × 4000). Не се бърка с Count.</summary>
        public int Multiplier { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// A multiplier of zero or less counts as 1. Count starts at 0, so an item whose Count is
        /// never set totals 0 bars.
        /// </summary>
        public int TotalCount { get { return Math.Max(1, Multiplier) * Count; } }
        public string Mark { get; set; }
        public double Diameter { get; set; }
        public double BarLength { get; set; }

        /// <summary>
        /// For "2xN12x4000", which gives no count, TotalCount is 2 and TotalLength is 2 × 4000 /
        /// 100 = 80.
        /// </summary>
        public double TotalLength { get { return TotalCount * BarLength / 100d; } }
        public double KilogramsPerMeter { get { return RebarNotation.KilogramsPerMeter(Diameter); } }
        /// <summary>
        /// For diameter 12, KilogramsPerMeter is 0.888, so the total length of 80 above weighs
        /// 71.04.
        /// </summary>
        public double Weight { get { return TotalLength * KilogramsPerMeter; } }
    }

    public static class RebarNotation
    {
        /// <summary>
        /// Matches one item: an optional multiplier followed by an x-like sign, an optional count,
        /// one of the listed mark characters, a diameter, another x-like sign and a length, with
        /// optional spaces between them. Diameter and length may use a dot or a comma as the
        /// decimal sign. "2x5N12x350" gives multiplier 2, count 5, mark N, diameter 12 and length
        /// 350.
        /// </summary>
        private static readonly Regex ItemPattern = new Regex(
            @"^(?:(?<multiplier>\d+)\s*[xXхХ×*]\s*)?(?<count>\d+)?\s*(?<mark>[NnНнфФøØ∅])\s*(?<diameter>\d+(?:[.,]\d+)?)\s*[xXхХ×*]\s*(?<length>\d+(?:[.,]\d+)?)$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Items are split on semicolons, plus signs and line breaks, so "5N12x350; 2N8x200" holds
        /// two items.
        /// </summary>
        private static readonly char[] ItemSeparators = new[] { ';', '+', '\n', '\r' };

        public static double KilogramsPerMeter(double diameter)
        {
            // Rounds to three decimals: diameter 12 gives π × 144 / 4 × 0.00785 ≈ 0.8878, which
            // becomes 0.888.
            return Math.Round(Math.PI * diameter * diameter / 4d * 0.00785, 3);
        }

        /// <summary>
        /// Returns true only when every non-empty part parses. The first part that fails the
        /// pattern, or has a zero multiplier, count, diameter or length, makes it return false, and
        /// items parsed before that part stay in the list. Blank text returns false.
        /// </summary>
        public static bool TryParse(string text, out List<RebarItem> items)
        {
            items = new List<RebarItem>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            string[] parts = text.Split(ItemSeparators, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                string trimmed = part.Trim();
                // Parts made only of spaces or tabs are skipped instead of failing the whole text.
                if (trimmed.Length == 0)
                {
                    continue;
                }

                Match match = ItemPattern.Match(trimmed);
                if (!match.Success)
                {
                    return false;
                }

                // A missing multiplier or count means 1, so "N12x350" is one bar.
                int multiplier = match.Groups["multiplier"].Success
                    ? int.Parse(match.Groups["multiplier"].Value, System.Globalization.CultureInfo.InvariantCulture)
                    : 1;
                int count = match.Groups["count"].Success
                    ? int.Parse(match.Groups["count"].Value, System.Globalization.CultureInfo.InvariantCulture)
                    : 1;
                double diameter = ParseNumber(match.Groups["diameter"].Value);
                double length = ParseNumber(match.Groups["length"].Value);
                // The pattern already excludes signs, so this check only rejects zeros, such as
                // "0N12x350" or "N0x350".
                if (multiplier <= 0 || count <= 0 || diameter <= 0 || length <= 0)
                {
                    return false;
                }

                items.Add(new RebarItem
                {
                    Multiplier = multiplier,
                    Count = count,
                    Mark = match.Groups["mark"].Value,
                    Diameter = diameter,
                    BarLength = length
                });
            }

            return items.Count > 0;
        }

        public static string Format(IEnumerable<RebarItem> items)
        {
            // Writes items back in the form TryParse accepts, joined by "; ": multiplier 2, count
            // 5, mark N, diameter 12 and length 350 give "2x5N12x350". A multiplier of 1 is left
            // out, the count is always written, a missing mark becomes N, and diameter and length
            // keep at most one decimal.
            return string.Join("; ", items.Select(x => string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0}{1}{2}{3}x{4}",
                x.Multiplier > 1 ? x.Multiplier.ToString(System.Globalization.CultureInfo.InvariantCulture) + "x" : string.Empty,
                x.Count,
                string.IsNullOrEmpty(x.Mark) ? "N" : x.Mark,
                x.Diameter.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture),
                x.BarLength.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture))));
        }

        public static string Describe(IList<RebarItem> items, string text)
        {
            double totalWeight = items.Sum(x => x.Weight);
            // Appends the summed item weight to the trimmed text with two decimals in the current
            // culture, for example "2xN12x4000 = 71.04" followed by kg.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} = {1:N2} kg", text.Trim(), totalWeight);
        }

        private static double ParseNumber(string value)
        {
            // Both regex groups hold only digits with at most one dot or comma, so replacing the
            // comma with a dot lets a single invariant parse read either form.
            return double.Parse(value.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Един ред от разгъвката — една позиция армировка от един текстов markup.
    /// </summary>
    public sealed class RebarScheduleRow
    {
        public int Number { get; set; }
        public System.Guid MarkupId { get; set; }
        public int PageNumber { get; set; }
        public string DrawingName { get; set; }
        public string Subject { get; set; }
        public string Notation { get; set; }
        public int Multiplier { get; set; }

        /// <summary>Брой на един елемент, преди да се вземе предвид Multiplier.</summary>
        public int CountPerElement { get; set; }
        /// <summary>
        /// The total after applying Multiplier, taken from RebarItem.TotalCount.
        /// </summary>
        public int Count { get; set; }
        public double Diameter { get; set; }
        public RebarShapeModel Shape { get; set; }
        public string ShapeName
        {
            get { return Shape != null ? QuantitiesText.Describe(Shape.Kind) : string.Empty; }
        }

        /// <summary>Всеки стойностен слот с неговия етикет, напр. "A=320".</summary>
        public string Dimensions { get; set; }
        public double BarLength { get; set; }
        /// <summary>
        /// Length, mass and weight are copied from the item when the row is built and are not
        /// recalculated afterwards.
        /// </summary>
        public double TotalLength { get; set; }
        public double KilogramsPerMeter { get; set; }
        public double Weight { get; set; }
    }

    /// <summary>Подсумка по диаметър — редовете с еднакъв диаметър.</summary>
    public sealed class RebarDiameterTotal
    {
        public double Diameter { get; set; }
        public int Count { get; set; }
        public double TotalLength { get; set; }
        public double Weight { get; set; }
    }

    public sealed class RebarSchedule
    {
        /// <summary>
        /// Only Build creates schedules, and both lists exist even when the document is null.
        /// </summary>
        private RebarSchedule()
        {
            Rows = new List<RebarScheduleRow>();
            Totals = new List<RebarDiameterTotal>();
        }

        public IList<RebarScheduleRow> Rows { get; private set; }
        public IList<RebarDiameterTotal> Totals { get; private set; }
        /// <summary>
        /// Computed from the rows on every read, so it equals the sum of the weights in Totals.
        /// </summary>
        public double TotalWeight { get { return Rows.Sum(x => x.Weight); } }

        /// <param name="pageNumber">0 = всички страници в документа; > 0 = само тази страница.</param>
        public static RebarSchedule Build(QuantitiesDocumentModel document, int pageNumber = 0)
        {
            var schedule = new RebarSchedule();
            // A null document gives an empty schedule instead of an error.
            if (document == null)
            {
                return schedule;
            }

            // Text markups are ordered by page and then by their position in the markup list. A
            // page number of zero or less keeps every page.
            IEnumerable<MarkupModel> texts = document.Markups
                .Select((markup, index) => new { markup, index })
                .Where(x => x.markup.Type == MarkupType.Text
                            && (pageNumber <= 0 || x.markup.PageNumber == pageNumber))
                .OrderBy(x => x.markup.PageNumber)
                .ThenBy(x => x.index)
                .Select(x => x.markup);

            foreach (MarkupModel markup in texts)
            {
                List<RebarItem> items;
                // A text whose notation fails in whole or in part adds no rows.
                if (!RebarNotation.TryParse(markup.Text, out items))
                {
                    continue;
                }

                for (int i = 0; i < items.Count; i++)
                {
                    RebarItem item = items[i];
                    // The item's index within its note selects the stored shape, so the second
                    // item of a note uses the shape with Position 1.
                    RebarShapeModel shape = ResolveShape(markup, i, item.BarLength);
                    // Number runs from 1 across the whole schedule, not per page or per markup,
                    // and Notation rewrites the single item with Format.
                    schedule.Rows.Add(new RebarScheduleRow
                    {
                        Number = schedule.Rows.Count + 1,
                        MarkupId = markup.Id,
                        PageNumber = markup.PageNumber,
                        DrawingName = markup.DrawingName ?? string.Empty,
                        Subject = markup.Subject ?? string.Empty,
                        Notation = RebarNotation.Format(new[] { item }),
                        Multiplier = item.Multiplier,
                        CountPerElement = item.Count,
                        Count = item.TotalCount,
                        Diameter = item.Diameter,
                        Shape = shape,
                        Dimensions = DescribeDimensions(shape),
                        BarLength = item.BarLength,
                        TotalLength = item.TotalLength,
                        KilogramsPerMeter = item.KilogramsPerMeter,
                        Weight = item.Weight
                    });
                }
            }

            // Rows are grouped by their exact diameter value and sorted ascending, so two N12
            // items in different notes add into one total for diameter 12.
            foreach (System.Linq.IGrouping<double, RebarScheduleRow> group in schedule.Rows
                         .GroupBy(x => x.Diameter)
                         .OrderBy(x => x.Key))
            {
                schedule.Totals.Add(new RebarDiameterTotal
                {
                    Diameter = group.Key,
                    Count = group.Sum(x => x.Count),
                    TotalLength = group.Sum(x => x.TotalLength),
                    Weight = group.Sum(x => x.Weight)
                });
            }

            return schedule;
        }

        private static RebarShapeModel ResolveShape(MarkupModel markup, int position, double barLength)
        {
            // The first stored shape with the item's position wins. With no stored shapes, or no
            // match, a straight shape built from the position and bar length is used.
            RebarShapeModel shape = markup.RebarShapes != null
                ? markup.RebarShapes.FirstOrDefault(x => x.Position == position)
                : null;
            return shape ?? RebarShapeModel.Straight(position, barLength);
        }

        /// <summary>Всеки стойностен слот с неговия етикет.</summary>
        public static string DescribeDimensions(RebarShapeModel shape)
        {
            if (shape == null)
            {
                return string.Empty;
            }

            // The parameter names depend only on the shape kind, and each name is paired with the
            // parameter at the same index: names A and B with values 320 and 150 give "A=320
            // B=150".
            IList<string> names = RebarShapeModel.ParameterNames(shape.Kind);
            return string.Join(" ", names.Select((name, index) =>
                name + "=" + shape.Parameter(index).ToString("0.#", System.Globalization.CultureInfo.CurrentCulture)));
        }
    }
}
