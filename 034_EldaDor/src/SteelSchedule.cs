/*
 * Turns a document's markups into one flat list of numbered schedule rows, each tagged with the
 * section it belongs to. Build runs every markup through SteelTakeoff.Calculate and wraps each
 * non-null result with its markup in an Item. It splits the items into recognized and problem
 * items, then into members, plates and fasteners by kind. The Add methods each append their own
 * section's rows in a fixed order, so the row list is already in section order. Sorting throughout
 * relies on ProfileOrder and NaturalComparer, so profile sizes and grades compare by their numeric
 * value rather than character by character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EldaDor
{
    /// <summary>The actual steel takeoff schedule.</summary>
    public sealed class SteelSchedule
    {
        /// <summary>
        /// Used only by NaturalComparer to compare the text parts of labels, ignoring case.
        /// </summary>
        private static readonly CultureInfo Bulgarian =
            CultureInfo.GetCultureInfo("bg-BG");

        /// <summary>
        /// The constructor is private, so a schedule comes only from Build. A null document
        /// therefore still yields an empty Rows list with zero totals.
        /// </summary>
        private SteelSchedule()
        {
            Rows = new List<SteelScheduleRow>();
        }

        public IList<SteelScheduleRow> Rows { get; private set; }
        public double TotalWeight { get; private set; }
        public double TotalSurface { get; private set; }

        /// <summary>
        /// Filters the one flat row list, which keeps the row order set in Build.
        /// </summary>
        public IEnumerable<SteelScheduleRow> RowsOf(SteelScheduleSection section)
        {
            return Rows.Where(x => x.Section == section);
        }

        /// <summary>
        /// Values not listed, if any, get an empty title instead of an exception.
        /// </summary>
        public static string SectionTitle(SteelScheduleSection section)
        {
            switch (section)
            {
                case SteelScheduleSection.ByMark: return "1. По марка";
                case SteelScheduleSection.ByProfile: return "2. По профил";
                case SteelScheduleSection.ByFamily: return "3. По семейство";
                case SteelScheduleSection.ByGrade: return "4. По клас";
                case SteelScheduleSection.Plates: return "5. Листова стомана";
                case SteelScheduleSection.Fasteners: return "6. Болтове и анкери";
                case SteelScheduleSection.Totals: return "7. Общо";
                case SteelScheduleSection.Problems: return "8. Неразпознати";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the catalog for the document and delegates. A pageNumber of 0 or less means
        /// every page.
        /// </summary>
        public static SteelSchedule Build(QuantitiesDocumentModel document, int pageNumber = 0)
        {
            return Build(document, SteelCatalog.ForDocument(document), pageNumber);
        }

        public static SteelSchedule Build(
            QuantitiesDocumentModel document,
            SteelCatalog catalog,
            int pageNumber = 0)
        {
            SteelSchedule schedule = new SteelSchedule();
            // Returns before any markup is read, leaving no rows and both totals at zero.
            if (document == null) return schedule;

            // One dictionary is passed to every Calculate call of this build, keyed by exact
            // ordinal string.
            Dictionary<string, SteelSection> sections =
                new Dictionary<string, SteelSection>(StringComparer.Ordinal);
            List<Item> items = new List<Item>();

            foreach (var markup in document.Markups)
            {
                // With pageNumber above 0, only markups on that page are counted, so all sections
                // and totals then cover that page alone.
                if (pageNumber > 0 && markup.PageNumber != pageNumber) continue;
                SteelResult result = SteelTakeoff.Calculate(document, markup, catalog, sections);
                // A null result drops the markup entirely; it shows up neither as a row nor as a
                // problem.
                if (result == null) continue;
                items.Add(new Item(markup, result));
            }

            // Only results without a problem feed sections 1 to 7. Items of a kind other than
            // Section, Plate, Piece or Rod still count in the by-mark, by-grade and totals
            // sections.
            var recognized = items.Where(x => !x.Result.HasProblem).ToList();
            var members = recognized.Where(x => x.Kind == SteelItemKind.Section).ToList();
            var plates = recognized.Where(x => x.Kind == SteelItemKind.Plate).ToList();
            var fasteners = recognized.Where(x =>
                x.Kind == SteelItemKind.Piece || x.Kind == SteelItemKind.Rod).ToList();

            // The order of these calls fixes the order of sections in Rows and therefore the row
            // numbers assigned below.
            AddByMark(schedule, recognized);
            AddByProfile(schedule, members);
            AddByFamily(schedule, members);
            AddByGrade(schedule, recognized);
            AddPlates(schedule, plates);
            AddFasteners(schedule, fasteners);
            AddTotals(schedule, recognized);
            AddProblems(schedule, items.Where(x => x.Result.HasProblem));

            // Uses the same item set and the same Weight and Surface values as the overall row
            // written by AddTotals, so the two agree.
            schedule.TotalWeight = recognized.Sum(x => x.Result.Weight);
            schedule.TotalSurface = recognized.Sum(x => x.Result.Surface);

            // Numbers are 1-based and run across all sections without restarting, e.g. if the
            // by-mark section holds 5 rows, the first by-profile row is number 6.
            for (int i = 0; i < schedule.Rows.Count; i++)
                schedule.Rows[i].Number = i + 1;
            return schedule;
        }

        /// <summary>
        /// For each mark, writes its detail rows from Parts and then one total row.
        /// </summary>
        private static void AddByMark(SteelSchedule schedule, List<Item> items)
        {
            // Marks are trimmed, and null counts as empty, so " B1" and "b1" fall into one group
            // under the current culture ignoring case. The empty mark is sorted after all named
            // marks.
            var groups = items.GroupBy(x => (x.Markup.Mark ?? string.Empty).Trim(),
                    StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(x => x.Key.Length == 0 ? 1 : 0)
                .ThenBy(x => x.Key, NaturalComparer.Instance);

            foreach (var group in groups)
            {
                // The label keeps the casing of the first markup in the group. Only the empty key
                // gets the fixed no-mark label.
                string mark = group.Key.Length > 0 ? group.First().Markup.Mark.Trim() : "без марка";
                // The mark count is taken from the first item alone and applied to the whole
                // group.
                int count = group.First().Result.MarkCount;
                // Adds per-mark weights, then multiplies by the count below. For example, 120.5 kg
                // per mark × 4 gives a Weight of 482 kg.
                double totalWeight = group.Sum(x => x.Result.WeightPerMark);

                foreach (var part in Parts(group)) schedule.Rows.Add(part);
                schedule.Rows.Add(new SteelScheduleRow
                {
                    Section = SteelScheduleSection.ByMark,
                    Mark = mark,
                    MarkCount = count,
                    Label = string.Format(CultureInfo.CurrentCulture, "Общо {0}: {1:N2} kg × {2} бр.",
                        mark, totalWeight, count),
                    UnitMass = totalWeight,
                    UnitMassUnit = "kg/марка",
                    Weight = totalWeight * count,
                    Surface = group.Sum(x => x.Result.Surface),
                    Length = group.Sum(x => x.Result.Length) * count,
                    IsTotal = true
                });
            }
        }

        /// <summary>
        /// Builds the detail rows of one mark, grouped by kind, label, grade and density. Its
        /// quantities are per mark and are not multiplied by MarkCount.
        /// </summary>
        private static IEnumerable<SteelScheduleRow> Parts(IEnumerable<Item> mark)
        {
            var rows = new List<SteelScheduleRow>();
            string markText = string.Empty;

            // Groups are ordered by the SteelItemKind enum value first, then by family order and
            // natural label order of the group's first item.
            var groups = mark.GroupBy(x => new
                {
                    x.Kind,
                    Label = x.Result.Label,
                    x.Result.Grade,
                    Density = x.Result.Density
                })
                .OrderBy(x => x.Key.Kind)
                .ThenBy(x => x.First().Order, ProfileOrder.Instance);

            foreach (var group in groups)
            {
                var markup = group.First();
                markText = string.IsNullOrEmpty(markup.Markup.Mark)
                    ? "без марка" : markup.Markup.Mark.Trim();

                if (group.Key.Kind == SteelItemKind.Section)
                {
                    // Merges the piece lengths of every markup in the group and gives one row per
                    // distinct length, longest first. For example, pieces 6.0, 6.0 and 4.5 give a
                    // row of 2 × 6.0 = 12.0 and a row of 1 × 4.5.
                    var pieceGroups = group.SelectMany(x => x.Result.Pieces)
                        .GroupBy(x => x)
                        .OrderByDescending(x => x.Key);

                    foreach (var pieceGroup in pieceGroups)
                    {
                        // Weight is the total length times the first markup's unit mass. A NaN
                        // surface per length on the section becomes 0 instead of spreading NaN
                        // into the sums.
                        rows.Add(new SteelScheduleRow
                        {
                            Section = SteelScheduleSection.ByMark,
                            Mark = markText,
                            MarkCount = markup.Result.MarkCount,
                            MarkupId = markup.Markup.Id,
                            Label = markup.Result.Label,
                            Family = markup.Result.FamilyName,
                            Grade = markup.Result.Grade,
                            Count = pieceGroup.Count(),
                            PieceLength = pieceGroup.Key,
                            Length = pieceGroup.Key * pieceGroup.Count(),
                            UnitMass = markup.Result.UnitMass,
                            UnitMassUnit = markup.Result.UnitMassUnit,
                            Weight = pieceGroup.Key * pieceGroup.Count() * markup.Result.UnitMass,
                            Surface = double.IsNaN(markup.Result.Section.Surface) ? 0
                                : pieceGroup.Key * pieceGroup.Count() * markup.Result.Section.Surface,
                            Pages = DescribePages(group.Select(x => x.Markup))
                        });
                    }
                }
                else
                {
                    // Plates count one per markup. Other kinds add up each result's own Count.
                    rows.Add(new SteelScheduleRow
                    {
                        Section = SteelScheduleSection.ByMark,
                        Mark = markText,
                        MarkCount = markup.Result.MarkCount,
                        MarkupId = markup.Markup.Id,
                        Label = markup.Result.Label,
                        Family = markup.Result.FamilyName,
                        Grade = markup.Result.Grade,
                        Count = group.Key.Kind == SteelItemKind.Plate
                            ? group.Count()
                            : group.Sum(x => x.Result.Count),
                        Area = group.Sum(x => x.Result.Area),
                        UnitMass = markup.Result.UnitMass,
                        UnitMassUnit = markup.Result.UnitMassUnit,
                        Weight = group.Sum(x => x.Result.WeightPerMark),
                        Surface = group.Sum(x => x.Result.SurfacePerMark),
                        Pages = DescribePages(group.Select(x => x.Markup))
                    });
                }
            }

            return rows;
        }

        /// <summary>
        /// Sums members across all marks per label, grade and density, so the same profile with a
        /// different density gets its own row.
        /// </summary>
        private static void AddByProfile(SteelSchedule schedule, List<Item> members)
        {
            var groups = members.GroupBy(x => new
                {
                    Label = x.Result.Label,
                    Grade = x.Result.Grade,
                    Density = x.Result.Density
                })
                .OrderBy(x => x.First().Order, ProfileOrder.Instance)
                .ThenBy(x => x.Key.Grade, NaturalComparer.Instance);

            foreach (var group in groups)
            {
                var first = group.First();
                // Count and Length are scaled by each item's MarkCount; Weight and Surface are
                // summed without it.
                schedule.Rows.Add(new SteelScheduleRow
                {
                    Section = SteelScheduleSection.ByProfile,
                    MarkupId = first.Markup.Id,
                    Label = first.Result.Label,
                    Family = first.Result.FamilyName,
                    Grade = first.Result.Grade,
                    Count = group.Sum(x => x.Result.Pieces.Count * x.Result.MarkCount),
                    Length = group.Sum(x => x.Result.Length * x.Result.MarkCount),
                    UnitMass = first.Result.UnitMass,
                    UnitMassUnit = first.Result.UnitMassUnit,
                    Weight = group.Sum(x => x.Result.Weight),
                    Surface = group.Sum(x => x.Result.Surface),
                    Pages = DescribePages(group.Select(x => x.Markup)),
                    Notes = Note(first.Result)
                });
            }
        }

        /// <summary>
        /// Groups members by family name only, ordered by the family order of the first item in
        /// each group.
        /// </summary>
        private static void AddByFamily(SteelSchedule schedule, List<Item> members)
        {
            var groups = members.GroupBy(x => x.Result.FamilyName)
                .OrderBy(x => x.First().Result.Section.FamilyOrder)
                .ThenBy(x => x.Key, NaturalComparer.Instance);

            foreach (var group in groups)
            {
                schedule.Rows.Add(new SteelScheduleRow
                {
                    Section = SteelScheduleSection.ByFamily,
                    Label = group.Key,
                    Family = group.Key,
                    Count = group.Sum(x => x.Result.Pieces.Count * x.Result.MarkCount),
                    Length = group.Sum(x => x.Result.Length * x.Result.MarkCount),
                    Weight = group.Sum(x => x.Result.Weight),
                    Surface = group.Sum(x => x.Result.Surface)
                });
            }
        }

        /// <summary>
        /// For each grade, writes one row per item kind title. Piece and Rod share a title, so they
        /// fall into one row.
        /// </summary>
        private static void AddByGrade(SteelSchedule schedule, List<Item> items)
        {
            // GradeKey trims and upper-cases grades, so "s355 " and "S355" merge. A missing grade
            // sorts last and is shown with the fixed no-grade label.
            var groups = items.GroupBy(x => GradeKey(x.Result.Grade))
                .OrderBy(x => x.Key.Length == 0 ? 1 : 0)
                .ThenBy(x => x.Key, NaturalComparer.Instance);

            foreach (var group in groups)
            {
                var children = group.GroupBy(x => KindTitle(x.Kind))
                    .OrderBy(x => x.First().Kind);

                foreach (var child in children)
                {
                    // Pieces applies the per-kind counting rule, so sections, plates and fasteners
                    // can be added up in one column.
                    schedule.Rows.Add(new SteelScheduleRow
                    {
                        Section = SteelScheduleSection.ByGrade,
                        Grade = group.Key.Length > 0 ? group.Key : "без клас",
                        Label = child.Key,
                        Count = child.Sum(x => Pieces(x)),
                        Length = child.Sum(x => x.Result.Length * x.Result.MarkCount),
                        Area = child.Sum(x => x.Result.Area * x.Result.MarkCount),
                        Weight = child.Sum(x => x.Result.Weight),
                        Surface = child.Sum(x => x.Result.Surface)
                    });
                }
            }
        }

        /// <summary>
        /// One row per thickness, grade and density, thinnest first, then by natural grade order.
        /// </summary>
        private static void AddPlates(SteelSchedule schedule, List<Item> plates)
        {
            var groups = plates.GroupBy(x => new
                {
                    Thickness = x.Result.Thickness,
                    Grade = x.Result.Grade,
                    Density = x.Result.Density
                })
                .OrderBy(x => x.Key.Thickness)
                .ThenBy(x => x.Key.Grade, NaturalComparer.Instance);

            foreach (var group in groups)
            {
                var first = group.First();
                // Count is the number of plate markups times their mark counts, and Area is scaled
                // the same way.
                schedule.Rows.Add(new SteelScheduleRow
                {
                    Section = SteelScheduleSection.Plates,
                    MarkupId = first.Markup.Id,
                    Label = first.Result.Label,
                    Family = first.Result.FamilyName,
                    Grade = first.Result.Grade,
                    Count = group.Sum(x => x.Result.MarkCount),
                    Area = group.Sum(x => x.Result.Area * x.Result.MarkCount),
                    UnitMass = first.Result.UnitMass,
                    UnitMassUnit = first.Result.UnitMassUnit,
                    Weight = group.Sum(x => x.Result.Weight),
                    Surface = group.Sum(x => x.Result.Surface),
                    Pages = DescribePages(group.Select(x => x.Markup))
                });
            }
        }

        /// <summary>
        /// Pieces and rods are grouped together by label, grade and density, and ordered like
        /// profiles.
        /// </summary>
        private static void AddFasteners(SteelSchedule schedule, List<Item> fasteners)
        {
            var groups = fasteners.GroupBy(x => new
                {
                    Label = x.Result.Label,
                    Grade = x.Result.Grade,
                    Density = x.Result.Density
                })
                .OrderBy(x => x.First().Order, ProfileOrder.Instance)
                .ThenBy(x => x.Key.Grade, NaturalComparer.Instance);

            foreach (var group in groups)
            {
                var first = group.First();
                schedule.Rows.Add(new SteelScheduleRow
                {
                    Section = SteelScheduleSection.Fasteners,
                    MarkupId = first.Markup.Id,
                    Label = first.Result.Label,
                    Family = first.Result.FamilyName,
                    Grade = first.Result.Grade,
                    Count = group.Sum(x => x.Result.Count * x.Result.MarkCount),
                    UnitMass = first.Result.UnitMass,
                    UnitMassUnit = first.Result.UnitMassUnit,
                    Weight = group.Sum(x => x.Result.Weight),
                    Pages = DescribePages(group.Select(x => x.Markup)),
                    Notes = Note(first.Result)
                });
            }
        }

        /// <summary>
        /// Writes one total row per normalized grade, ordered as in AddByGrade, then one overall
        /// row that also carries the piece count.
        /// </summary>
        private static void AddTotals(SteelSchedule schedule, List<Item> items)
        {
            var groups = items.GroupBy(x => GradeKey(x.Result.Grade))
                .OrderBy(x => x.Key.Length == 0 ? 1 : 0)
                .ThenBy(x => x.Key, NaturalComparer.Instance);

            foreach (var group in groups)
            {
                schedule.Rows.Add(new SteelScheduleRow
                {
                    Section = SteelScheduleSection.Totals,
                    Grade = group.Key.Length > 0 ? group.Key : "без клас",
                    Label = "Общо " + (group.Key.Length > 0 ? group.Key : "без клас"),
                    Weight = group.Sum(x => x.Result.Weight),
                    Surface = group.Sum(x => x.Result.Surface),
                    IsTotal = true
                });
            }

            schedule.Rows.Add(new SteelScheduleRow
            {
                Section = SteelScheduleSection.Totals,
                Label = "Общо стомана",
                Count = items.Sum(x => Pieces(x)),
                Weight = items.Sum(x => x.Result.Weight),
                Surface = items.Sum(x => x.Result.Surface),
                IsTotal = true
            });
        }

        /// <summary>
        /// Writes one row per problem item, ordered by page. The note is prefixed with the markup's
        /// trimmed subject when it has one.
        /// </summary>
        private static void AddProblems(SteelSchedule schedule, IEnumerable<Item> items)
        {
            foreach (var item in items.OrderBy(x => x.Markup.PageNumber))
            {
                schedule.Rows.Add(new SteelScheduleRow
                {
                    Section = SteelScheduleSection.Problems,
                    MarkupId = item.Markup.Id,
                    Mark = (item.Markup.Mark ?? string.Empty).Trim(),
                    Label = (item.Markup.Profile ?? string.Empty).Trim(),
                    Grade = item.Result.Grade,
                    Pages = item.Markup.PageNumber.ToString(CultureInfo.InvariantCulture),
                    Notes = string.IsNullOrWhiteSpace(item.Markup.Subject)
                        ? item.Result.Problem
                        : item.Markup.Subject.Trim() + ": " + item.Result.Problem
                });
            }
        }

        /// <summary>
        /// Counts physical pieces for one item across all marks. For example, a section with 3
        /// pieces and MarkCount 2 counts 6, and a plate with MarkCount 2 counts 2.
        /// </summary>
        private static int Pieces(Item item)
        {
            switch (item.Kind)
            {
                case SteelItemKind.Section: return item.Result.Pieces.Count * item.Result.MarkCount;
                case SteelItemKind.Plate: return item.Result.MarkCount;
                default: return item.Result.Count * item.Result.MarkCount;
            }
        }

        private static string KindTitle(SteelItemKind kind)
        {
            switch (kind)
            {
                case SteelItemKind.Section: return "Профили";
                case SteelItemKind.Plate: return "Листова стомана";
                default: return "Болтове и анкери";
            }
        }

        /// <summary>
        /// A null grade becomes the empty key, which callers sort last.
        /// </summary>
        private static string GradeKey(string grade)
        {
            return (grade ?? string.Empty).Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Builds a note from up to two parts joined by "; ", and returns empty when the result has
        /// no section.
        /// </summary>
        private static string Note(SteelResult result)
        {
            SteelSection section = result.Section;
            if (section == null) return string.Empty;
            List<string> notes = new List<string>();
            // Adds the formula note only for a section that is not from the catalog and has a
            // non-empty formula.
            if (!section.FromCatalog && section.Formula.Length > 0) notes.Add("по формула");
            // A density more than 0.5 kg/m³ from 7850 is printed rounded, e.g. 7800 gives "ρ =
            // 7800 kg/m³".
            if (Math.Abs(result.Density - 7850d) > 0.5)
                notes.Add(string.Format(CultureInfo.CurrentCulture, "ρ = {0:0} kg/m³", result.Density));
            return string.Join("; ", notes);
        }

        /// <summary>
        /// Lists distinct page numbers in ascending order, e.g. pages 3, 1, 3 give "1, 3".
        /// </summary>
        public static string DescribePages(IEnumerable<MarkupModel> markups)
        {
            return string.Join<int>(", ", markups.Select(x => x.PageNumber).Distinct().OrderBy(x => x));
        }

        /// <summary>
        /// Pairs a markup with its result and precomputes the sort key used by ProfileOrder.
        /// </summary>
        private sealed class Item
        {
            public Item(MarkupModel markup, SteelResult result)
            {
                Markup = markup;
                Result = result;
                // A result without a section gets int.MaxValue as its family order, so it sorts
                // after every cataloged family.
                Order = new ProfileKey(
                    result.Section != null ? result.Section.FamilyOrder : int.MaxValue,
                    result.Label);
            }

            public MarkupModel Markup { get; private set; }
            public SteelResult Result { get; private set; }
            public SteelItemKind Kind
            {
                // A result without a section is of Unknown kind, which keeps it out of the member,
                // plate and fastener lists in Build.
                get { return Result.Section == null ? SteelItemKind.Unknown : Result.Section.Kind; }
            }
            public ProfileKey Order { get; private set; }
        }

        /// <summary>
        /// The family order and label that rows are sorted by. A null label becomes empty so that
        /// comparing it does not fail.
        /// </summary>
        public sealed class ProfileKey
        {
            public ProfileKey(int familyOrder, string label)
            {
                FamilyOrder = familyOrder;
                Label = label ?? string.Empty;
            }
            public int FamilyOrder { get; private set; }
            public string Label { get; private set; }
        }

        /// <summary>
        /// Sorts by family order, then by label in natural order. For example, within one family
        /// "IPE80" comes before "IPE100".
        /// </summary>
        private sealed class ProfileOrder : IComparer<ProfileKey>
        {
            public static readonly ProfileOrder Instance = new ProfileOrder();
            public int Compare(ProfileKey first, ProfileKey second)
            {
                int result = first.FamilyOrder.CompareTo(second.FamilyOrder);
                if (result == 0) return NaturalComparer.Instance.Compare(first.Label, second.Label);
                return result;
            }
        }

        /// <summary>Orders IPE140 before IPE160 and H200 before H240.</summary>
        public sealed class NaturalComparer : IComparer<string>
        {
            public static readonly NaturalComparer Instance = new NaturalComparer();
            /// <summary>
            /// Splits a string into alternating runs of digits, with an optional decimal part, and
            /// of non-digits. For example, "HEA1.5x" becomes "HEA", "1.5" and "x".
            /// </summary>
            private static readonly Regex Parts = new Regex(@"\d+(\.\d+)?|\D+", RegexOptions.CultureInvariant);

            public int Compare(string first, string second)
            {
                MatchCollection a = Parts.Matches(first ?? string.Empty);
                MatchCollection b = Parts.Matches(second ?? string.Empty);
                // Compares the runs pairwise and stops at the first difference.
                for (int i = 0; i < Math.Min(a.Count, b.Count); i++)
                {
                    string x = a[i].Value;
                    string y = b[i].Value;
                    double xn, yn;
                    int compare;
                    // Only a pair of digit runs is compared numerically, so "140" < "160" and "80"
                    // < "100". Any other pair is compared as trimmed text under the Bulgarian
                    // culture, ignoring case.
                    if (char.IsDigit(x[0]) && char.IsDigit(y[0]) &&
                        double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out xn) &&
                        double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out yn))
                    {
                        compare = xn.CompareTo(yn);
                    }
                    else compare = string.Compare(x.Trim(), y.Trim(), Bulgarian, CompareOptions.IgnoreCase);
                    if (compare != 0) return compare;
                }
                // When all shared runs are equal, the string with fewer runs sorts first, so "HEA"
                // comes before "HEA100".
                return a.Count.CompareTo(b.Count);
            }
        }
    }
}
