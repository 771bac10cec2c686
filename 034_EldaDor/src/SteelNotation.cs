/*
 * Turns a free-text steel notation into a SteelSection by cleaning the text, stripping the
 * material grade and then trying three resolvers in turn. Normalize folds symbol variants and
 * Cyrillic look-alikes into one Latin uppercase form, and Numbers pulls the dimensions out of it.
 * ExtractGrade removes the first grade token before any size lookup. Resolve then asks
 * ResolveFastener, ResolveCatalog and ResolveShape in that order and stops at the first non-null
 * answer. Shape resolvers search SteelCatalog by measured dimensions and, for bars, tubes, angles
 * and plates, fall back to a SteelFormulas section that Parametric labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EldaDor
{
    /// <summary>
    /// Нормализация и определяне на стоманен профил от свободен текст.
    /// Детерминирано: без мрежа.
    /// Неразпознатото се връща ЧЕСТНО (Problem), никога с измислени размери.
    /// </summary>
    public static class SteelNotation
    {
        /// <summary>
        /// Каноничен запис.
        /// </summary>
        public static string Normalize(string text)
        {
            // Null, empty and whitespace-only input all give an empty string; Resolve rejects an
            // empty label before it gets here.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            StringBuilder builder = new StringBuilder(text.Length);
            string source = text.Trim();
            for (int index = 0; index < source.Length; index++)
            {
                // A comma between two digits becomes a decimal point, so "2,5" reads as 2.5, while
                // any other comma is kept. A Cyrillic ф counts as a diameter sign only when
                // IsDiameterSign agrees, so "ф16" gives "Ø16" but a word starting with ф stays a
                // letter.
                char character = source[index];
                // Each character is mapped on its own so that later regexes need only one
                // spelling: multiplication signs, the asterisk and Cyrillic or Latin x all become
                // X. For example "L 50×50×5" becomes "L 50X50X5".
                if (character == '\u00D7' || character == '*' || character == '\u0445'
                    || character == '\u0425' || character == 'x' || character == 'X')
                    builder.Append('X');
                else if (character == '\u2205' || character == '\u00F8' || character == '\u00D8'
                    || character == '\u2300' || character == '\u03A6' || character == '\u03C6'
                    || ((character == '\u0444' || character == '\u0424') && IsDiameterSign(source, index)))
                    builder.Append('\u00D8');
                else if (character == '\u221F' || character == '\u2514')
                    builder.Append('L');
                else if (character == '[' || character == '\u228F')
                    builder.Append('U');                                 // швелер
                else if (character == '\u2116' || character == '#')
                    builder.Append(' ');                                 // числов знак
                else if (character == ',' && index > 0 && index + 1 < source.Length
                    && char.IsDigit(source[index - 1]) && char.IsDigit(source[index + 1]))
                    builder.Append('.');
                else if (character == '\u2013' || character == '\u2014' || character == '\u2212')
                    builder.Append('-');
                else if (LookAlikes.TryGetValue(character, out char replacement))
                    builder.Append(replacement);
                else if (char.IsWhiteSpace(character))
                    builder.Append(' ');
                else builder.Append(char.ToUpperInvariant(character));
            }
            // Whitespace runs, including those produced from # and № signs, collapse to one space
            // and the ends are trimmed, so "IPE  #200" ends as "IPE 200".
            return Regex.Replace(builder.ToString(), @"\s+", " ").Trim();
        }

        /// <summary>
        /// Числата по ред. Серия точки без оператор е дата, а не едно число.
        /// </summary>
        public static List<double> Numbers(string normalized)
        {
            List<double> values = new List<double>();
            if (string.IsNullOrEmpty(normalized))
                return values;
            // An X or / between digits marks a list of dimensions; without one, a run of three or
            // more dot-separated numbers is read as one serial value and split at its dots.
            bool hasOperator = Regex.IsMatch(normalized, @"\d\s*[X/]\s*\d");
            Match serial = Regex.Match(normalized, @"\d+(\.\d+){2,}");
            // Otherwise every integer or decimal is taken in text order, so "RHS 100X50X4" gives
            // 100, 50 and 4.
            if (!hasOperator && serial.Success)
            {
                string[] serialParts = serial.Value.Split('.');
                if (serialParts.Length == 4)
                    serialParts = new[] { serialParts[0], serialParts[1], serialParts[2] + "." + serialParts[3] };
                foreach (string part in serialParts)
                    values.Add(double.Parse(part, CultureInfo.InvariantCulture));
            }
            else foreach (Match match in Regex.Matches(normalized, @"\d+(\.\d+)?"))
                values.Add(double.Parse(match.Value, CultureInfo.InvariantCulture));
            return values;
        }

        /// <summary>
        /// Определя профила от текста срещу каталога.
        /// </summary>
        public static SteelSection Resolve(string text, SteelCatalog catalog)
        {
            if (catalog == null) throw new ArgumentNullException(nameof(catalog));
            // The label keeps the caller's trimmed original text, so empty or unrecognised input
            // is reported with what was typed.
            SteelSection section = new SteelSection { Label = (text ?? string.Empty).Trim() };
            if (section.Label.Length == 0)
            {
                section.Problem = "няма профил";
                return section;
            }
            // Keyword checks in the resolvers run on this lowercased raw text, not on the
            // normalized form, so Cyrillic words such as "гайка" still match there.
            string lower = section.Label.ToLowerInvariant();
            // The grade is taken out before resolving, so "IPE 200 S355J2" is looked up as "IPE
            // 200" with grade "S355J2".
            string normalized = ExtractGrade(Normalize(text), out string grade);
            // Order matters here. A fastener resolver that recognises the text but finds no entry
            // returns a section with a Problem rather than null, and that ends the chain before
            // the catalog and shape resolvers run.
            SteelSection resolved = ResolveFastener(lower, normalized, catalog)
                ?? ResolveCatalog(normalized, catalog) ?? ResolveShape(lower, normalized, catalog);
            if (resolved == null)
            {
                section.Grade = grade;
                section.Problem = "непознат профил";
                return section;
            }
            // A resolver's own grade wins; otherwise the extracted one is attached, including to
            // sections that carry a Problem.
            if (string.IsNullOrEmpty(resolved.Grade))
                resolved.Grade = grade;
            return resolved;
        }

        /// <summary>
        /// Only the listed structural grades count, with any qualifier such as J2 or +N kept. The
        /// lookbehind rejects a preceding letter, digit or dot, and the lookahead rejects a
        /// following digit, slash, dot or X.
        /// </summary>
        static readonly Regex SteelGradePattern = new Regex(
            @"(?<![A-Z0-9.])S(185|235|275|355|420|450|460|500|550|620|690|700|960)[A-Z0-9+]*(?![0-9/.X])",
            RegexOptions.CultureInvariant);
        /// <summary>
        /// Bolt property classes such as 8.8 or 10.9, not preceded by a digit, a dot or an X
        /// dimension separator and not followed by a digit.
        /// </summary>
        static readonly Regex BoltGradePattern = new Regex(
            @"(?<![0-9.])(?<!X\s*)(4\.6|4\.8|5\.6|5\.8|6\.8|8\.8|10\.9|12\.9)(?![0-9])",
            RegexOptions.CultureInvariant);
        /// <summary>
        /// Stainless fastener classes such as A2-70 or A4-80.
        /// </summary>
        static readonly Regex StainlessGradePattern = new Regex(
            @"(?<![A-Z0-9])(A[2-5]-(50|70|80))(?![0-9])",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Captures a metric diameter and an optional length: "M16X60" gives 16 and 60, while "M20"
        /// gives 20 and leaves group 2 unmatched.
        /// </summary>
        static readonly Regex MetricPattern = new Regex(
            @"M\s*(\d+(?:\.\d+)?)(?:\s*X\s*(\d+(?:\.\d+)?))?",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Обозначението на материала се маха от записа, едва после се търси профилът.
        /// </summary>
        static string ExtractGrade(string normalized, out string grade)
        {
            grade = string.Empty;
            // Steel grades are tried first, then stainless, then bolt classes. Only the first
            // match of the first pattern that hits is removed, and the gap it leaves is collapsed.
            foreach (Regex pattern in new[] { SteelGradePattern, StainlessGradePattern, BoltGradePattern })
            {
                Match match = pattern.Match(normalized);
                if (match.Success)
                {
                    grade = match.Value;
                    return Regex.Replace(normalized.Remove(match.Index, match.Length), @"\s+", " ").Trim();
                }
            }
            // With no grade the text is returned unchanged and grade stays empty.
            return normalized;
        }

        static SteelSection ResolveCatalog(string normalized, SteelCatalog catalog)
        {
            // The whole normalized text is tried as a catalog name first.
            SteelProfile profile = catalog.FindProfile(normalized);
            if (profile == null)
            {
                // Failing that, a trailing suffix is moved in front of the size, so "HE 200 B" is
                // retried as "HEB200" and "IPE 200 A" as "IPEA200".
                Match match = Regex.Match(normalized, @"^(IPE|HE)\s*(\d+)\s*(A|AA|O|B|M)$");
                if (match.Success)
                    profile = catalog.FindProfile(match.Groups[1].Value + match.Groups[3].Value + match.Groups[2].Value);
            }
            if (profile == null)
                return null;
            return FromProfile(profile);
        }

        public static SteelSection FromProfile(SteelProfile profile)
        {
            // A profile without a family gets an empty shape, so no surface formula applies, and
            // FamilyName falls back to FamilyId.
            SteelFamily family = profile.Family;
            string shape = family != null ? family.Shape : string.Empty;
            double thickness = profile.Dimension("t");
            double surface = profile.Surface;
            string formula = string.Empty;
            // A surface is estimated only when the catalog gives none (NaN), per metre and from
            // millimetre sizes. For example, a FLAT with b = 100 and t = 10 gives 2·110/1000 =
            // 0.22 m²/m. The formula text is kept so the estimate can be shown.
            if (double.IsNaN(surface))
            {
                if (shape == "FLAT" && profile.Dimension("b") > 0.0)
                {
                    surface = 2.0 * (profile.Dimension("b") + profile.Dimension("t")) / 1000.0;
                    formula = "AL = 2(b + t)";
                }
                else if (shape == "SQUARE" && SizeOf(profile) > 0.0)
                {
                    surface = 4.0 * SizeOf(profile) / 1000.0;
                    formula = "AL = 4a";
                }
                else if (shape == "ROUND" && SizeOf(profile) > 0.0)
                {
                    surface = Math.PI * SizeOf(profile) / 1000.0;
                    formula = "AL = π·d";
                }
                else if (shape == "T" && profile.Dimension("h") > 0.0)
                {
                    surface = 2.0 * (profile.Dimension("h") + profile.Dimension("b")) / 1000.0;
                    formula = "AL = 2(h + b), без радиусите";
                }
            }
            // Thin-walled C, Z and sigma shapes that still lack a surface get one from mass and
            // thickness. Shapes that match no branch keep NaN.
            if (double.IsNaN(surface) && thickness > 0.0)
            {
                if (shape == "C" || shape == "Z" || shape == "SIGMA")
                {
                    surface = SteelFormulas.ThinWalledSurface(profile.Mass, thickness);
                    formula = "AL = 2·G/(t·7,85)";
                }
            }
            // A plate is counted per square metre, ignoring the catalog mass and surface. Its mass
            // is t·7850/1000, so t = 10 gives 78.5 kg/m², and its surface is 2 m² for both faces.
            bool plate = shape == "PLATE";
            return new SteelSection
            {
                Kind = plate ? SteelItemKind.Plate : SteelItemKind.Section,
                FamilyId = profile.FamilyId,
                FamilyName = family != null ? FamilyTitle(family) : profile.FamilyId,
                FamilyOrder = family != null ? family.Order : int.MaxValue,
                Label = profile.Name,
                Area = profile.Area,
                Mass = plate ? profile.Dimension("t") * SteelCatalog.ReferenceDensity / 1000.0 : profile.Mass,
                Surface = plate ? 2.0 : surface,
                Thickness = thickness,
                Profile = profile,
                Formula = formula
            };
        }

        static double SizeOf(SteelProfile profile)
        {
            // The size comes from a, then d, then D. When none is positive, a name with exactly
            // one number supplies it, so "RD 20" gives 20. Any other name gives 0, which turns off
            // the surface formula.
            double size = profile.Dimension("a") > 0.0 ? profile.Dimension("a")
                : profile.Dimension("d") > 0.0 ? profile.Dimension("d") : profile.Dimension("D");
            if (size > 0.0)
                return size;
            List<double> numbers = Numbers(Normalize(profile.Name));
            if (numbers.Count != 1)
                return 0.0;
            return numbers[0];
        }

        static string FamilyTitle(SteelFamily family)
        {
            // An empty or null Title falls back to the family Name.
            if (!string.IsNullOrEmpty(family.Title))
                return family.Title;
            return family.Name;
        }

        public static string LabelFor(SteelFastener fastener)
        {
            if (fastener == null) return string.Empty;
            // Sizes go through Format, so a diameter of 16.0 shows as M16. A zero or negative
            // length leaves the label without an x part.
            string size = "M" + Format(fastener.Diameter);
            string body = fastener.Length > 0.0 ? "x" + Format(fastener.Length) : string.Empty;
            switch (fastener.FamilyId)
            {
                case "ISO4014": return size + body;
                case "ISO4017": return size + body + " ISO 4017";
                case "EN14399_BOLT": return "HV " + size + body;
                case "ISO4032": return "гайка " + size;
                case "EN14399_NUT": return "HV гайка " + size;
                case "ISO7089": return "шайба " + size;
                case "ISO7091": return "шайба " + size + " ISO 7091";
                case "EN14399_WASHER": return "HV шайба " + size;
                case "DIN976": return "анкер " + size + "x";
                // Unknown family ids use the fastener's own name as the label.
                default: return fastener.Name;
            }
        }

        static SteelSection ResolveFastener(string lower, string normalized, SteelCatalog catalog)
        {
            // HV counts only as a standalone token, not as part of a word, or when the raw text
            // contains a 14399 standard number.
            bool hv = Regex.IsMatch(normalized, @"(^|[^A-Z])HV([^A-Z]|$)") || lower.Contains("14399");
            // These kind flags come from the lowercased raw text and may overlap. The checks below
            // give a nut precedence over a washer, a washer over an anchor, and an anchor over a
            // plain bolt.
            bool nut = lower.Contains("гайк") || lower.Contains("nut") || lower.Contains("4032") || lower.Contains("4033");
            bool washer = lower.Contains("шайб") || lower.Contains("washer") || lower.Contains("7089") || lower.Contains("7091") || lower.Contains("14399-6");
            bool anchor = lower.Contains("шпилк") || lower.Contains("анкер") || lower.Contains("976") || lower.Contains("rod") || lower.Contains("anchor");
            // Номерата на стандартите не са размери: "14399-4" не е дължина.
            string head = Regex.Replace(normalized, @"ISO\s*\d+|DIN\s*\d+(-\d+)?|EN\s*14399(-\d+)?|HV", " ");
            // "Болт M16x60 8.8" reaches this point as "БOЛT M16X60", so the match gives diameter
            // 16 and length 60.
            Match metric = MetricPattern.Match(head);
            // An M-size counts as a bolt only when the text starts with M and a digit or with a
            // bolt word. Otherwise an M-number with no nut, washer or anchor keyword gives null,
            // and the profile resolvers get their turn.
            bool measure = Regex.IsMatch(head, @"^\s*M\s*\d")
                || lower.StartsWith("болт") || lower.StartsWith("bolt") || lower.StartsWith("винт");
            if (!metric.Success || !(nut || washer || anchor || measure))
                return null;
            double diameter = double.Parse(metric.Groups[1].Value, CultureInfo.InvariantCulture);
            double length = metric.Groups[2].Success
                ? double.Parse(metric.Groups[2].Value, CultureInfo.InvariantCulture) : 0.0;
            // Nuts, washers and rods are named in the catalog by diameter alone, such as "M16".
            string name = "M" + Format(diameter);
            // Nuts and washers are looked up by diameter only. A missing catalog entry returns an
            // unresolved section that names the size, instead of null.
            if (nut)
                return FromFastener(catalog, hv ? "EN14399_NUT" : "ISO4032", name, SteelItemKind.Piece,
                    (hv ? "HV гайка " : "гайка ") + name) ?? Unresolved(normalized, "няма маса за гайка " + name);
            // ISO 7091 is chosen only when the raw text mentions 7091, and an HV washer takes
            // precedence over it.
            if (washer)
                return FromFastener(catalog, hv ? "EN14399_WASHER" : lower.Contains("7091") ? "ISO7091" : "ISO7089", name, SteelItemKind.Piece,
                    (hv ? "HV шайба " : "шайба ") + name) ?? Unresolved(normalized, "няма маса за шайба " + name + (lower.Contains("7091") ? " по ISO 7091" : string.Empty));
            if (anchor)
            {
                SteelSection section = FromFastener(catalog, "DIN976", name, SteelItemKind.Rod, null);
                // Rods hold a mass per metre, so a length is required. When both the length and
                // the catalog entry are missing, the missing length is the reason reported.
                if (section == null || length <= 0.0)
                    return Unresolved(normalized, length <= 0.0 ? "шпилката/анкерът е без дължина (M16x500)" : "няма маса за " + name);
                // The label prefix follows the raw text: text containing хим gives the chemical
                // anchor label first, then anchor wording gives "анкер", and anything else gives
                // "шпилка".
                section.Label = (lower.Contains("хим") ? "хим. анкер "
                    : lower.Contains("анкер") || lower.Contains("anchor") ? "анкер " : "шпилка ")
                    + name + "x" + Format(length);
                section.PieceLength = length;
                // The piece mass is per metre times length, so 1.5 kg/m and l = 500 mm give
                // 1.5·500/1000 = 0.75 kg.
                section.PieceMass = section.Mass * length / 1000.0;
                section.Formula = "DIN 976: kg/m × l";
                return section;
            }
            // Bolt entries are named by both diameter and length, such as "M16x60", so a bolt
            // without a length cannot be looked up.
            if (length <= 0.0)
                return Unresolved(normalized, "болтът е без дължина (M16x60)");
            string full = name + "x" + Format(length);
            // An explicit 4017 or 4014 in the raw text selects that standard. With neither, ISO
            // 4014 is tried before ISO 4017 and the first hit wins.
            string[] candidates = hv ? new[] { "EN14399_BOLT" }
                : lower.Contains("4017") ? new[] { "ISO4017" }
                : lower.Contains("4014") ? new[] { "ISO4014" }
                : new[] { "ISO4014", "ISO4017" };
            foreach (string candidate in candidates)
            {
                SteelSection bolt = FromFastener(catalog, candidate, full, SteelItemKind.Piece, (hv ? "HV " : string.Empty) + full);
                if (bolt != null)
                {
                    // The bolt length is stored alongside the per-piece mass taken from the
                    // catalog.
                    bolt.PieceLength = length;
                    return bolt;
                }
            }
            return Unresolved(normalized, "няма маса за болт " + full);
        }

        static SteelSection FromFastener(SteelCatalog catalog, string familyId, string name,
            SteelItemKind kind, string label)
        {
            // Returns null when the family has no entry with this exact name, which leaves the
            // error message to the caller.
            SteelFastener fastener = catalog.FindFastener(familyId, name);
            if (fastener == null)
                return null;
            SteelFamily family = catalog.FindFamily(familyId);
            string completeLabel = label ?? fastener.Name;
            // Rods carry their mass per metre in Mass and no PieceMass. Every other kind carries
            // the catalog mass as PieceMass and leaves Mass at 0.
            return new SteelSection
            {
                Kind = kind, FamilyId = familyId, FamilyName = family != null ? FamilyTitle(family) : familyId,
                FamilyOrder = family != null ? family.Order : int.MaxValue,
                Label = completeLabel,
                Mass = kind == SteelItemKind.Rod ? fastener.Mass : 0.0,
                PieceMass = kind == SteelItemKind.Rod ? 0.0 : fastener.Mass,
                Fastener = fastener
            };
        }

        /// <summary>Честно неразпознато = с причина.</summary>
        static SteelSection Unresolved(string normalized, string problem)
        {
            // Kind is left unset, and the label is the normalized text rather than the caller's
            // original.
            return new SteelSection { Label = normalized, Problem = problem };
        }

        static SteelSection ResolveShape(string lower, string normalized, SteelCatalog catalog)
        {
            // Standard references such as "EN 10219" or "DIN 1025-5" are cut out so their numbers
            // are not counted as dimensions. The pattern is spelled as the text looks after
            // Normalize, where Cyrillic look-alike letters are already Latin.
            string physical = Regex.Replace(normalized,
                @"(ГOCT|GOST|EN|DIN|ISO|БДC)\s*\d+([\s.-]\d+)?(:\d{4})?", " ").Trim();
            List<double> numbers = Numbers(physical);
            if (numbers.Count == 0)
                return null;

            // Hot-finished tubes are recognised from EN 10210, a hot-rolled wording or an HF
            // prefix. Without any of these, cold-formed tables are tried first.
            bool hot = lower.Contains("10210") || lower.Contains("горещ") || Regex.IsMatch(normalized, @"\bHF");
            bool gost = lower.Contains("гост") || lower.Contains("gost");
            // The round and rectangular tests run before the other shape rules, so a tube or
            // diameter marker outranks any of them.
            bool round = normalized.Contains("Ø") || normalized.Contains("CHS") || lower.Contains("кр.тр");
            bool rect = normalized.Contains("□") || normalized.Contains("SHS")
                || normalized.Contains("RHS") || lower.Contains("тръб")
                || lower.Contains("кв.тр") || lower.Contains("пр.тр") || lower.Contains("кух");

            if (round)
            {
                // One number with no CHS or tube wording is a solid round bar, such as "Ø20". Two
                // or more numbers are the D and t of a tube.
                if (numbers.Count == 1 && !normalized.Contains("CHS") && !lower.Contains("тръб"))
                    return Bar(catalog, "RD", "RD " + Format(numbers[0]), "d", numbers[0],
                        SteelFormulas.RoundBar(numbers[0]));
                if (numbers.Count >= 2)
                    return Circular(catalog, numbers[0], numbers[1], hot);
                return null;
            }
            if (rect)
            {
                // A □ prefix with one number is a solid square bar. Two numbers are a square
                // tube's side and wall, so "SHS 100X5" gives 100×100×5, and three numbers give h,
                // b and t.
                if (numbers.Count == 1 && normalized.StartsWith("□", StringComparison.Ordinal))
                    return Bar(catalog, "SQ", "SQ " + Format(numbers[0]), "a", numbers[0],
                        SteelFormulas.SquareBar(numbers[0]));
                if (numbers.Count == 2)
                    return Rectangular(catalog, numbers[0], numbers[0], numbers[1], hot);
                if (numbers.Count >= 3)
                    return Rectangular(catalog, numbers[0], numbers[1], numbers[2], hot);
                return null;
            }
            // Plates are recognised by prefix words, a Δ or δ prefix, "T =", or a leading dash
            // with one number. Within this branch, one number is a plate thickness and two numbers
            // are a flat bar.
            if (Regex.IsMatch(normalized, @"^(PL|BL|Δ|T\s*=)") || lower.StartsWith("δ")
                || lower.StartsWith("лист") || lower.StartsWith("ламарин")
                || (normalized.StartsWith("-", StringComparison.Ordinal) && numbers.Count == 1))
            {
                if (numbers.Count == 1)
                    return Plate(catalog, numbers[0]);
                if (numbers.Count == 2)
                    return FlatBar(catalog, numbers[0], numbers[1]);
                return null;
            }
            // A leading dash with two numbers reaches this branch, so "-100X10" is a 100×10 flat
            // bar.
            if (Regex.IsMatch(normalized, @"^(FLA|FL|FB)(?=[\s\d])")
                || lower.StartsWith("шина") || lower.StartsWith("полоса")
                || normalized.StartsWith("-", StringComparison.Ordinal))
            {
                if (numbers.Count == 2)
                    return FlatBar(catalog, numbers[0], numbers[1]);
                return null;
            }
            // Two numbers mean an equal angle, so "L50X5" is 50×50×5; three numbers give both legs
            // and the thickness.
            if (normalized.StartsWith("L", StringComparison.Ordinal) || lower.StartsWith("ъгъл"))
            {
                if (numbers.Count == 2)
                    return AngleSection(catalog, numbers[0], numbers[0], numbers[1], gost);
                if (numbers.Count >= 3)
                    return AngleSection(catalog, numbers[0], numbers[1], numbers[2], gost);
                return null;
            }
            // Cold-formed C, Z and sigma sections need a height and a thickness after X or /, such
            // as "Z 200X2", with an optional + or H and an optional ECO. ColdFormed has no formula
            // fallback.
            Match cold = Regex.Match(physical,
                @"^(C|Z|S|Σ|SIGMA)\s*(\+|H)?\s*(\d+)\s*(ECO)?\s*[X/]\s*(\d+(\.\d+)?)$");
            if (cold.Success)
                return ColdFormed(catalog, cold);
            // T sections are tried by name both with and without the space, so "T 50" is tried
            // first and then "T50".
            Match cshape = Regex.Match(physical, @"^T\s*(\d+)");
            if (cshape.Success)
                return FirstByName(catalog, "T", new[] { "T " + cshape.Groups[1].Value, "T" + cshape.Groups[1].Value });
            Match classic = Regex.Match(physical, @"^(I|U)\s*(\d+(?:\.\d+)?)\s*(A)?\s*(У|П|Y|P)?$");
            if (classic.Success)
                return LegacyBeam(catalog, classic);
            // Anything else returns null, and Resolve then reports the text as unknown.
            return null;
        }

        static SteelSection Rectangular(SteelCatalog catalog, double height, double width, double t, bool hot)
        {
            // The larger side is always treated as h, so "RHS 50X100X4" is matched and labelled as
            // 100x50x4.
            double big = Math.Max(height, width);
            double small = Math.Min(height, width);
            bool square = Math.Abs(big - small) < 1e-9;
            // Hot input searches only the hot tables; otherwise the cold tables are tried before
            // the hot ones.
            foreach (string candidate in hot ? new[] { square ? "SHS_H" : "RHS_H" }
                : new[] { square ? "SHS_C" : "RHS_C", square ? "SHS_H" : "RHS_H" })
            {
                SteelProfile profile = catalog.ProfilesOf(candidate).FirstOrDefault(x =>
                    Same(x.Dimension("h"), big) && Same(x.Dimension("b"), small) && Same(x.Dimension("t"), t));
                if (profile != null)
                    return FromProfile(profile);
            }
            // Without a catalog hit, a formula section is returned in the hot or cold family, and
            // its label gets an HF prefix when hot.
            string fallback = hot ? (square ? "SHS_H" : "RHS_H") : (square ? "SHS_C" : "RHS_C");
            SteelSection formula = SteelFormulas.RectangularHollow(big, small, t, hot);
            return Parametric(catalog, formula, fallback,
                (hot ? "HF" : string.Empty) + (square ? "SHS " : "RHS ")
                + Format(big) + "x" + Format(small) + "x" + Format(t));
        }

        static SteelSection Circular(SteelCatalog catalog, double diameter, double t, bool hot)
        {
            foreach (string candidate in hot ? new[] { "CHS_H" } : new[] { "CHS_C", "CHS_H" })
            {
                // The outside diameter may differ by up to 0.6 mm and the closest one wins, so
                // "CHS 48X3.2" finds a 48.3 tube. The wall must match within Same.
                SteelProfile profile = catalog.ProfilesOf(candidate)
                    .Where(x => Math.Abs(x.Dimension("D") - diameter) <= 0.6 && Same(x.Dimension("t"), t))
                    .OrderBy(x => Math.Abs(x.Dimension("D") - diameter))
                    .FirstOrDefault();
                if (profile != null)
                    return FromProfile(profile);
            }
            return Parametric(catalog, SteelFormulas.CircularHollow(diameter, t, hot),
                hot ? "CHS_H" : "CHS_C",
                (hot ? "HFCHS " : "CHS ") + Format(diameter) + "x" + Format(t));
        }

        static SteelSection Bar(SteelCatalog catalog, string familyId, string label,
            string key, double size, SteelSection formula)
        {
            // The first profile whose key dimension matches within Same is used; otherwise the
            // given formula section is labelled and returned.
            SteelProfile profile = catalog.ProfilesOf(familyId)
                .FirstOrDefault(x => Same(x.Dimension(key), size));
            if (profile == null)
                return Parametric(catalog, formula, familyId, label);
            return FromProfile(profile);
        }

        static SteelSection FlatBar(SteelCatalog catalog, double first, double second)
        {
            // The order of the two numbers does not matter because the larger one is the width, so
            // "FL 10X100" looks up b = 100 and t = 10.
            double width = Math.Max(first, second);
            double t = Math.Min(first, second);
            SteelProfile profile = catalog.ProfilesOf("FL").FirstOrDefault(
                x => Same(x.Dimension("b"), width) && Same(x.Dimension("t"), t));
            if (profile == null)
                return Parametric(catalog, SteelFormulas.Flat(width, t), "FL", "FL " + Format(width) + "x" + Format(t));
            return FromProfile(profile);
        }

        static SteelSection Plate(SteelCatalog catalog, double t)
        {
            // Plates are never looked up in the catalog; the formula section always gets a label
            // such as "PL 12".
            SteelSection formula = SteelFormulas.Plate(t);
            return Parametric(catalog, formula, "PL", "PL " + Format(t));
        }

        static SteelSection AngleSection(SteelCatalog catalog, double legA, double legB, double t, bool gost)
        {
            double big = Math.Max(legA, legB), small = Math.Min(legA, legB);
            bool equal = Math.Abs(big - small) < 1e-9;
            foreach (string candidate in gost ? new[] { equal ? "GOST_L" : "GOST_LU" }
                : new[] { equal ? "L" : "LU" })
            {
                // Catalog entries without b are equal angles, so h stands in for the second leg.
                SteelProfile profile = catalog.ProfilesOf(candidate).FirstOrDefault(x =>
                    Same(x.Dimension("h"), big) && Same(x.Dimension("b") > 0 ? x.Dimension("b") : x.Dimension("h"), small)
                    && Same(x.Dimension("t"), t));
                if (profile != null)
                    return FromProfile(profile);
            }
            SteelSection formula = SteelFormulas.Angle(big, small, t);
            // A missing angle falls back to the formula in family L or LU, labelled with the
            // larger leg first.
            return Parametric(catalog, formula, equal ? "L" : "LU",
                "L " + Format(big) + "x" + Format(small) + "x" + Format(t));
        }

        static SteelSection ColdFormed(SteelCatalog catalog, Match match)
        {
            string letter = match.Groups[1].Value;
            // Any letter other than C or Z (that is S, Σ or SIGMA) uses the sigma family, and its
            // wanted name starts with S.
            string family = letter == "C" ? "CF_C" : letter == "Z" ? "CF_Z" : "CF_SIGMA";
            string prefix = (letter == "Σ" || letter == "SIGMA" ? "S" : letter) + match.Groups[2].Value;
            double height = double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
            double t = double.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture);
            bool eco = match.Groups[4].Success && match.Groups[4].Value.Length > 0;
            // Both names pass through SteelCatalog.Compact before the prefix test. For example, "Z
            // 200X2" wants a name that begins like "Z 200/" and a t within Same of 2.
            SteelProfile profile = catalog.ProfilesOf(family).FirstOrDefault(x =>
            {
                string name = SteelCatalog.Compact(x.Name);
                string wanted = SteelCatalog.Compact(prefix + " " + Format(height)
                    + (eco ? " ECO" : string.Empty) + "/");
                return name.StartsWith(wanted, StringComparison.Ordinal) && Same(x.Dimension("t"), t);
            });
            if (profile == null)
                return null;
            return FromProfile(profile);
        }

        static SteelSection LegacyBeam(SteelCatalog catalog, Match match)
        {
            string letter = match.Groups[1].Value;
            double major = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            // An A suffix is written as a lowercase a in the GOST names, so "I 20A" looks for
            // "I20a".
            string size = match.Groups[2].Value + (match.Groups[3].Success ? "a" : string.Empty);
            string grade = match.Groups[4].Value;
            // A plain size of 50 or more, with no A and no series letter, goes to IPN or UPN, so
            // "I 200" becomes "IPN 200". Smaller or suffixed sizes go to the GOST tables.
            if (major >= 50.0 && size == match.Groups[2].Value && grade.Length == 0)
                return FirstByName(catalog, letter == "I" ? "IPN" : "UPN", new[] { (letter == "I" ? "IPN " : "UPN ") + match.Groups[2].Value });
            if (letter == "I")
                return FirstByName(catalog, "GOST_I", new[] { "I" + size });
            // A U without a series letter tries the У series first and then П.
            if (grade.Length == 0)
                return FirstByName(catalog, "GOST_U_Y", new[] { "U" + size + "У" })
                    ?? FirstByName(catalog, "GOST_U_P", new[] { "U" + size + "П" });
            // Latin P is accepted as П; every other letter, including Y, selects У.
            return grade == "П" || grade == "P"
                ? FirstByName(catalog, "GOST_U_P", new[] { "U" + size + "П" })
                : FirstByName(catalog, "GOST_U_Y", new[] { "U" + size + "У" });
        }

        static SteelSection FirstByName(SteelCatalog catalog, string familyId, IEnumerable<string> names)
        {
            // Names are tried in order, and the first profile that exists is converted with
            // FromProfile.
            foreach (string name in names)
            {
                SteelProfile profile = catalog.FindProfile(familyId, name);
                if (profile != null)
                    return FromProfile(profile);
            }
            return null;
        }

        static SteelSection Parametric(SteelCatalog catalog, SteelSection section, string familyId, string label)
        {
            // An unknown family keeps its id as the name and sorts last through int.MaxValue.
            SteelFamily family = catalog.FindFamily(familyId);
            section.FamilyId = familyId;
            section.FamilyName = family != null ? FamilyTitle(family) : familyId;
            section.FamilyOrder = family != null ? family.Order : int.MaxValue;
            section.Label = label;
            return section;
        }

        static bool Same(double first, double second)
        {
            // Values within 0.051 count as equal, so 2.95 matches 3 but 2.9 does not.
            return Math.Abs(first - second) < 0.051;
        }

        /// <summary>
        /// Cyrillic letters that look like Latin ones are mapped to them, so "НЕВ 200" typed in
        /// Cyrillic becomes "HEB 200".
        /// </summary>
        static readonly Dictionary<char, char> LookAlikes = new Dictionary<char, char>
        {
            { 'А', 'A' }, { 'В', 'B' }, { 'Е', 'E' }, { 'К', 'K' }, { 'М', 'M' },
            { 'Н', 'H' }, { 'О', 'O' }, { 'Р', 'P' }, { 'С', 'C' }, { 'Т', 'T' },
            { 'Х', 'X' }, { 'І', 'I' }, { 'Ј', 'J' }, { 'Ѕ', 'S' },
            { 'а', 'A' }, { 'в', 'B' }, { 'е', 'E' }, { 'к', 'K' }, { 'м', 'M' },
            { 'н', 'H' }, { 'о', 'O' }, { 'р', 'P' }, { 'с', 'C' }, { 'т', 'T' },
            { 'х', 'X' }, { 'і', 'I' }, { 'ѕ', 'S' }
        };

        public static string Format(double value)
        {
            // Keeps at most three decimals in invariant culture: 16.0 gives "16", 2.5 gives "2.5"
            // and 1.23456 gives "1.235".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        static bool IsDiameterSign(string text, int index)
        {
            // A preceding letter means ф is inside a word. Otherwise spaces are skipped and a
            // digit must follow, so "ф 16" counts and "ф." does not.
            if (index > 0 && char.IsLetter(text[index - 1]))
                return false;
            int after = index + 1;
            while (after < text.Length && char.IsWhiteSpace(text[after]))
                after++;
            return after < text.Length && char.IsDigit(text[after]);
        }
    }
}
