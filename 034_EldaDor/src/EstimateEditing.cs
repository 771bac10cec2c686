/*
 * Edits an estimate's section and row lists in place and proposes row codes. A new or duplicated
 * row takes its code from the previous row's code, incremented by NextCode; FreeCode falls back to
 * ".n" suffixes when that code is already used. Rows are located by scanning sections with
 * FindSection, which returns the first section that contains the row. Copied rows, whether
 * duplicated or taken from a template, always get a fresh Id so they stay distinct from their
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace EldaDor
{
    public static class EstimateEditing
    {
        public const string NewSectionName = "НОВ РАЗДЕЛ";

        /// <summary>
        /// Increments the last run of digits in the code, keeping any text around it and any zero
        /// padding. For example, "А.09b" skips "b", reads "09", and gives "А.10b"; "1.099" gives
        /// "1.100"; "9" grows to "10". A code with no digits, or a digit run that long cannot
        /// parse, gives an empty string.
        /// </summary>
        public static string NextCode(string code)
        {
            code = (code ?? string.Empty).Trim();
            int end = code.Length;
            while (end > 0 && !char.IsDigit(code[end - 1])) end--;
            if (end == 0) return string.Empty;
            int start = end;
            while (start > 0 && char.IsDigit(code[start - 1])) start--;
            long number;
            if (!long.TryParse(code.Substring(start, end - start), NumberStyles.None, CultureInfo.InvariantCulture, out number))
                return string.Empty;
            string next = (number + 1).ToString(CultureInfo.InvariantCulture);
            // Pads only when the incremented number is shorter than the original digit run, so
            // leading zeros survive but the width never shrinks.
            if (next.Length < end - start) next = next.PadLeft(end - start, '0');
            return code.Substring(0, start) + next + code.Substring(end);
        }

        /// <summary>Suggest a code the estimate does not already use.</summary>
        public static string FreeCode(QuantityEstimateModel estimate, string previous)
        {
            // Used codes are trimmed, have commas turned into dots, and are compared
            // case-insensitively, so "1,2" and "1.2" count as the same code.
            var used = new HashSet<string>(estimate.Sections.SelectMany(x => x.Rows).Select(x => NormalizeCode(x.Code))
                .Where(x => x.Length > 0), StringComparer.OrdinalIgnoreCase);
            string next = NextCode(previous);
            if (next.Length == 0 || !used.Contains(NormalizeCode(next))) return next;
            // When the incremented code is taken, this tries the previous code plus ".1" through
            // ".99". For example, with previous "3" and codes {3, 4} in use, "4" is taken, so the
            // result is "3.1". If all suffixes are taken, the result is empty.
            string stem = (previous ?? string.Empty).Trim();
            for (int n = 1; n < 100; n++)
            {
                string suffix = stem + "." + n.ToString(CultureInfo.InvariantCulture);
                if (!used.Contains(NormalizeCode(suffix))) return suffix;
            }
            return string.Empty;
        }

        private static string NormalizeCode(string code)
        {
            return (code ?? string.Empty).Trim().Replace(',', '.');
        }

        public static EstimateSectionModel FindSection(QuantityEstimateModel estimate, EstimateRowModel row)
        {
            return estimate == null || row == null ? null : estimate.Sections.FirstOrDefault(x => x.Rows.Contains(row));
        }

        public static EstimateSectionModel InsertSection(QuantityEstimateModel estimate,
            EstimateSectionModel after, string name = null)
        {
            // A blank name becomes NewSectionName. When after is null or not in the estimate, the
            // section is appended at the end.
            var section = new EstimateSectionModel { Name = string.IsNullOrWhiteSpace(name) ? NewSectionName : name.Trim() };
            int index = after != null ? estimate.Sections.IndexOf(after) : -1;
            if (index < 0) estimate.Sections.Add(section);
            else estimate.Sections.Insert(index + 1, section);
            return section;
        }

        public static EstimateRowModel InsertRow(QuantityEstimateModel estimate,
            EstimateSectionModel section, EstimateRowModel after)
        {
            // The owning section is chosen in this order: the section holding after, then the
            // given section, then the last section, then a newly created section.
            var owner = FindSection(estimate, after) ?? section
                ?? estimate.Sections.LastOrDefault() ?? InsertSection(estimate, null, null);
            int index = after != null ? owner.Rows.IndexOf(after) : -1;
            // When after is null or not in the owner, the row is appended. Its code and unit come
            // from the row it follows; in an empty section both are empty.
            if (index < 0) index = owner.Rows.Count - 1;
            var previous = index >= 0 ? owner.Rows[index] : null;
            var row = new EstimateRowModel
            {
                Code = previous != null ? FreeCode(estimate, previous.Code) : string.Empty,
                Unit = previous != null ? previous.Unit : string.Empty
            };
            owner.Rows.Insert(index + 1, row);
            return row;
        }

        public static EstimateRowModel DuplicateRow(QuantityEstimateModel estimate, EstimateRowModel row)
        {
            var section = FindSection(estimate, row);
            if (section == null) return null;
            // The clone gets a new Id and a free code and is placed directly after the original.
            // Null is returned when the row belongs to no section.
            var copy = row.Clone();
            copy.Id = Guid.NewGuid();
            copy.Code = FreeCode(estimate, row.Code);
            section.Rows.Insert(section.Rows.IndexOf(row) + 1, copy);
            return copy;
        }

        public static void RemoveRows(QuantityEstimateModel estimate, IEnumerable<EstimateRowModel> rows)
        {
            // Snapshotting with ToList lets callers pass a collection that the removals themselves
            // change, such as a section's Rows. Rows not found in any section are ignored.
            foreach (var row in rows.ToList())
            {
                var section = FindSection(estimate, row);
                if (section != null) section.Rows.Remove(row);
            }
        }

        public static void RemoveSection(QuantityEstimateModel estimate, EstimateSectionModel section)
        {
            estimate.Sections.Remove(section);
        }

        /// <summary>
        /// Only the sign of direction matters. At a section edge, the row crosses into the
        /// neighbouring section: moving up appends it to the end of the previous section, and
        /// moving down puts it first in the next one. False is returned at the first or last
        /// section, or when the row is not found.
        /// </summary>
        public static bool MoveRow(QuantityEstimateModel estimate, EstimateRowModel row, int direction)
        {
            var section = FindSection(estimate, row);
            if (section == null || direction == 0) return false;
            int index = section.Rows.IndexOf(row);
            int target = index + Math.Sign(direction);
            if (target >= 0 && target < section.Rows.Count)
            {
                section.Rows.Move(index, target);
                return true;
            }

            int sectionTarget = estimate.Sections.IndexOf(section) + Math.Sign(direction);
            if (sectionTarget < 0 || sectionTarget >= estimate.Sections.Count) return false;
            var other = estimate.Sections[sectionTarget];
            section.Rows.RemoveAt(index);
            if (direction < 0) other.Rows.Add(row); else other.Rows.Insert(0, row);
            return true;
        }

        public static bool MoveSection(QuantityEstimateModel estimate, EstimateSectionModel section, int direction)
        {
            int index = estimate.Sections.IndexOf(section);
            int target = index + Math.Sign(direction);
            // False is returned for an unknown section, a zero direction, or a move past either
            // end.
            if (index < 0 || direction == 0 || target < 0 || target >= estimate.Sections.Count) return false;
            estimate.Sections.Move(index, target);
            return true;
        }

        public static void ApplyTemplate(QuantityEstimateModel estimate,
            QuantityEstimateModel template, bool replace)
        {
            // In replace mode, sections are removed one at a time from the end before the
            // template's sections are appended.
            if (replace)
                while (estimate.Sections.Count > 0)
                    estimate.Sections.RemoveAt(estimate.Sections.Count - 1);
            foreach (var source in template.Sections)
            {
                // New section objects and cloned rows with fresh Ids keep the template's own
                // objects out of the estimate.
                var section = new EstimateSectionModel { Name = source.Name };
                foreach (var row in source.Rows)
                {
                    var copy = row.Clone();
                    copy.Id = Guid.NewGuid();
                    section.Rows.Add(copy);
                }
                estimate.Sections.Add(section);
            }
        }
    }
}
