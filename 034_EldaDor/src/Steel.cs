/*
 * Turns each steel markup in a document into a SteelResult. The profile label is resolved to a
 * section, and the result holds cut lengths, unit mass, weight, coated surface and counts, or a
 * problem message when the label, item kind or page calibration does not fit. Apply builds the
 * document's catalog, runs Calculate over every markup with one resolution cache for the run, and
 * then RememberUserProfiles writes the distinct hand-entered profiles back into the document.
 * Calculate branches on markup type: line markups need a section and a calibrated page, polygon
 * areas need a plate, and counts need a piece or rod. SteelScheduleRow holds one row of the steel
 * schedule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace EldaDor
{
    /// <summary>
    /// Изчисляващото сърце за метал. Маркировката носи само
    /// „Steel: UPE 300", единицата и дължините ѝ по чертежа — а теглото,
    /// повърхността и бройката извеждаме от профила в библиотеката.
    /// </summary>
    public static class SteelTakeoff
    {
        /// <summary>
        /// Precision used to round every single cut length, so a segment of 3.14159 m is stored as
        /// 3.14.
        /// </summary>
        public const int LengthDecimals = 2;

        public static void Apply(QuantitiesDocumentModel document)
        {
            if (document == null)
            {
                return;
            }

            // The order matters: RememberUserProfiles reads markup.Steel.Section.Profile, which
            // only exists after this call has set every markup.Steel.
            Apply(document, SteelCatalog.ForDocument(document));
            RememberUserProfiles(document);
        }

        /// <summary>
        /// Профилите, въведени на ръка, попадат в паметта на документа.
        /// Сравнява, преди да замени: връща true само ако списъкът се е променил.
        /// </summary>
        public static bool RememberUserProfiles(QuantitiesDocumentModel document)
        {
            // Distinct relies on the equality of the profile objects themselves; the ordinal sort
            // by family, then name, gives a stable order so the element-wise comparison below does
            // not report a change just because markups were reordered.
            var map = document.Markups
                .Where(x => x.Steel != null && x.Steel.Section != null
                    && x.Steel.Section.Profile != null
                    && x.Steel.Section.Profile.IsUser)
                .Select(x => x.Steel.Section.Profile)
                .Distinct()
                .Select(SteelCatalog.ToRecord)
                .OrderBy(x => x.Family, StringComparer.Ordinal)
                .ThenBy(x => x.Name, StringComparer.Ordinal)
                .ToList();

            var unchanged = document.SteelProfiles;
            // The lists count as equal only if they have the same length and every position
            // matches on family, name and the four numeric fields; then the document is left
            // untouched.
            if (map.Count == unchanged.Count
                && map.Zip(unchanged, (a, b) => a.Family == b.Family && a.Name == b.Name
                    && a.G == b.G && a.A == b.A && a.AL == b.AL && a.T == b.T)
                .All(x => x))
            {
                return false;
            }

            document.SteelProfiles = map;
            return true;
        }

        public static void Apply(QuantitiesDocumentModel document, SteelCatalog catalog)
        {
            if (document == null)
            {
                return;
            }

            // Keyed by the trimmed label with ordinal comparison, so each distinct label is
            // resolved once per call, while "UPE 300" and "upe 300" are resolved separately.
            var cache = new Dictionary<string, SteelSection>(StringComparer.Ordinal);
            foreach (var markup in document.Markups)
            {
                markup.Steel = Calculate(document, markup, catalog, cache);
            }
        }

        /// <summary>
        /// Извежда стойностите на ЕДНА маркировка от етикета и геометрията ѝ.
        /// Връща null за всичко, което не е стомана.
        /// </summary>
        public static SteelResult Calculate(QuantitiesDocumentModel document, MarkupModel markup, SteelCatalog catalog, IDictionary<string, SteelSection> cache)
        {
            if (markup == null || !IsSteel(markup))
            {
                return null;
            }

            // A null label becomes empty, and trimming lets " UPE 300 " share a cache entry with
            // "UPE 300".
            var profile = (markup.Profile ?? string.Empty).Trim();
            SteelSection section;
            // A null cache is allowed; then the label is resolved again on every call.
            if (cache == null || !cache.TryGetValue(profile, out section))
            {
                section = SteelNotation.Resolve(profile, catalog);
                if (cache != null)
                {
                    cache[profile] = section;
                }
            }

            // A zero or negative density falls back to 7850.
            var density = markup.Density > 0 ? markup.Density : SteelCatalog.ReferenceDensity;
            // A grade on the markup wins over the section's grade; without a document, MarkCount
            // is 1.
            var result = new SteelResult
            {
                Section = section,
                Grade = string.IsNullOrWhiteSpace(markup.Grade) ? (section.Grade ?? string.Empty) : markup.Grade.Trim(),
                Density = density,
                MarkCount = document != null ? document.MarkCount(markup.Mark) : 1,
                UnitMassUnit = "kg/m"
            };

            // Unknown sections still return a result carrying section, grade and density, but all
            // quantities stay zero; a generic message is used when the section gives none.
            if (!section.IsKnown)
            {
                result.Problem = section.Problem.Length > 0 ? section.Problem : "непознат профил";
                return result;
            }

            switch (markup.Type)
            {
                case MarkupType.Length:
                case MarkupType.Polyline:
                case MarkupType.Series:
                    if (section.Kind != SteelItemKind.Section)
                    {
                        result.Problem = "„" + section.Label + "“ не е профил за линия";
                        return result;
                    }

                    // Scale yields 0 when the page has no calibration, which stops the calculation
                    // here.
                    var scale = Scale(document, markup);
                    if (scale <= 0)
                    {
                        result.Problem = "страницата не е калибрирана";
                        return result;
                    }

                    // Записваме всяка резка поотделно, не само сбора им.
                    foreach (var piece in PieceLengths(markup, scale))
                    {
                        result.Pieces.Add(piece);
                    }

                    // Length sums pieces that were already rounded, so pieces 2.50 and 3.25 give
                    // 5.75 m, and at 10 kg/m the weight per mark is 57.5 kg. A NaN surface per
                    // metre counts as no coated surface.
                    result.Length = result.Pieces.Sum();
                    result.UnitMass = section.MassAt(density);
                    result.WeightPerMark = result.Length * result.UnitMass;
                    result.SurfacePerMark = double.IsNaN(section.Surface) ? 0 : result.Length * section.Surface;
                    break;

                case MarkupType.PolygonArea:
                    if (section.Kind != SteelItemKind.Plate)
                    {
                        result.Problem = "площта иска лист с дебелина („PL 10“)";
                        return result;
                    }

                    // A negative measured area is clamped to 0.
                    result.Area = Math.Max(0, markup.Measurement.Area);
                    // Thickness is in millimetres, so a 10 mm plate at 7850 kg/m³ gives 10 × 7850
                    // / 1000 = 78.5 kg/m².
                    result.UnitMass = section.Thickness * density / 1000.0;
                    result.UnitMassUnit = "kg/m²";
                    result.WeightPerMark = result.Area * result.UnitMass;
                    // Both faces are counted, and with SteelPlateEdges set the rim is added as
                    // perimeter × thickness in metres: a 2 m² plate with a 6 m perimeter and 10 mm
                    // thickness gives 4 + 6 × 0.01 = 4.06 m².
                    result.SurfacePerMark = 2 * result.Area + (document != null && document.SteelPlateEdges ? Math.Max(0, markup.Measurement.Length) * section.Thickness / 1000.0 : 0);
                    break;

                case MarkupType.Count:
                    if (section.Kind != SteelItemKind.Piece && section.Kind != SteelItemKind.Rod)
                    {
                        result.Problem = "броят иска болт, гайка, шайба или анкер („M16x60“)";
                        return result;
                    }

                    result.Count = Math.Max(0, markup.Measurement.Count);
                    // Rod mass is scaled linearly from the reference density 7850, so it is
                    // unchanged at 7850 and doubles at 15700; pieces use PieceMassAt instead.
                    result.UnitMass = section.Kind == SteelItemKind.Rod
                        ? section.PieceMass * density / SteelCatalog.ReferenceDensity
                        : section.PieceMassAt(density);
                    result.UnitMassUnit = "kg/бр";
                    result.WeightPerMark = result.Count * result.UnitMass;
                    break;
            }

            return result;
        }

        /// <summary>Стомана е маркировка от линеен, площен или бройков вид,
        /// чийто материал е стомана, или е без избран материал, но с профил.</summary>
        public static bool IsSteel(MarkupModel markup)
        {
            // A markup with no material still counts as steel once it carries a
            // non-blank profile label.
            return markup != null
                && IsSteelType(markup.Type)
                && (markup.Material == MarkupMaterial.Steel
                    || (markup.Material == MarkupMaterial.None && !string.IsNullOrWhiteSpace(markup.Profile)));
        }

        public static bool IsSteelType(MarkupType type)
        {
            return type == MarkupType.Length
                || type == MarkupType.Polyline
                || type == MarkupType.Series
                || type == MarkupType.PolygonArea
                || type == MarkupType.Count;
        }

        /// <summary>
        /// Returns 0 with no document or no calibration for the markup's page, which Calculate
        /// treats as uncalibrated.
        /// </summary>
        private static double Scale(QuantitiesDocumentModel document, MarkupModel markup)
        {
            var calibration = document != null ? document.FindCalibration(markup.PageNumber) : null;
            return calibration == null ? 0 : calibration.ScaleFactor;
        }

        /// <summary>
        /// Дължините на всяка резка, закръглени до LengthDecimals знака;
        /// нулевите отсечки се пропускат.
        /// </summary>
        public static IEnumerable<double> PieceLengths(MarkupModel markup, double scale)
        {
            // Series lengths come from SeriesGeometry with the scale passed in; markup.SlopeFactor
            // is applied only on the point path below.
            if (markup.Type == MarkupType.Series)
            {
                foreach (var member in SeriesGeometry.BuildMembers(markup, scale))
                {
                    if (member.Length > 1e-06)
                    {
                        yield return Math.Round(member.Length, LengthDecimals);
                    }
                }
                yield break;
            }

            var factor = markup.SlopeFactor;
            // Each consecutive point pair gives one piece, so n points yield at most n − 1 lengths
            // and fewer than two points yield none. The 1e-06 test runs before rounding, so
            // duplicate points are skipped, but a 0.001 m segment passes and is returned as 0.00.
            for (var index = 1; index < markup.Points.Count; index++)
            {
                var length = GeometryHelper.Distance(markup.Points[index - 1], markup.Points[index])
                    * scale * factor;
                if (length > 1e-06)
                {
                    yield return Math.Round(length, LengthDecimals);
                }
            }
        }
    }

    /// <summary>
    /// Every string starts empty in the constructor, so a new row never shows null text.
    /// </summary>
    public sealed class SteelScheduleRow
    {
        public SteelScheduleRow()
        {
            Mark = string.Empty;
            Label = string.Empty;
            Family = string.Empty;
            Grade = string.Empty;
            UnitMassUnit = string.Empty;
            Pages = string.Empty;
            Notes = string.Empty;
        }

        public SteelScheduleSection Section { get; set; }

        /// <summary>
        /// Computed from Section on every read, so it always follows the current section.
        /// </summary>
        public string SectionTitle
        {
            get { return SteelSchedule.SectionTitle(Section); }
        }

        public int Number { get; set; }

        public Guid MarkupId { get; set; }

        public string Mark { get; set; }

        public int MarkCount { get; set; }

        public string Label { get; set; }

        public string Family { get; set; }

        public string Grade { get; set; }

        public int Count { get; set; }

        /// <summary>Дължина на едно парче.</summary>
        public double PieceLength { get; set; }

        /// <summary>
        /// PieceLength is one piece, while Length is meant for the row's total length.
        /// </summary>
        public double Length { get; set; }

        public double Area { get; set; }

        public double UnitMass { get; set; }

        public string UnitMassUnit { get; set; }

        /// <summary>
        /// Empty while UnitMass is zero or negative; otherwise, for example, 78.5 with "kg/m²"
        /// shows as "78.5 kg/m²", with at most three decimals and the current culture's decimal
        /// separator.
        /// </summary>
        public string UnitMassText
        {
            get
            {
                return UnitMass > 0
                    ? string.Format(CultureInfo.CurrentCulture, "{0:0.###} {1}", UnitMass, UnitMassUnit)
                    : string.Empty;
            }
        }

        public double Weight { get; set; }

        public double Surface { get; set; }

        /// <summary>
        /// Marks a summary row rather than one tied to a single markup.
        /// </summary>
        public bool IsTotal { get; set; }

        public string Pages { get; set; }

        public string Notes { get; set; }
    }
}
