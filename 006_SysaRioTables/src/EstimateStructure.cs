/*
 * Converts between flat structure lines, transfer rows and estimate models. FromTransfer turns
 * transfer rows into StructureLine items, adding a section line whenever the section text changes
 * and a reset line with Level -1 when it becomes blank. Build replays such lines into a new model
 * using a stack of open clones, then removes empty branches and recalculates. ToQuantities goes
 * the other way, flattening the tree into quantity sections named by the joined clone path.
 * Describe and Plural produce a count summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PEModel;
using EldaDor;
using SysaRio;

namespace SysaRioTables
{
    /// <summary>
    /// One input line for Build: section lines use Name and Level, position lines use the remaining
    /// fields and, optionally, Depth.
    /// </summary>
    public sealed class StructureLine
    {
        public string Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public double Quantity { get; set; }
        public string Note { get; set; }
        public bool IsSection { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// For a position line, closes open sections until at most Depth remain before the row is
        /// added; null leaves the open stack as it is.
        /// </summary>
        public int? Depth { get; set; }
    }

    /// <summary>Структурен превод на сметка: разделите стават клонове, а редовете — позиции.</summary>
    public static class EstimateStructure
    {
        public static EstimatingModel Build(IEnumerable<StructureLine> lines, string title)
        {
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            // Stack of currently open sections; new rows go into the last one, or to the top level
            // when the stack is empty.
            List<CloneModel> open = new List<CloneModel>();
            if (model.InfoModel != null && !string.IsNullOrWhiteSpace(title)) model.InfoModel.Title = title.Trim();
            foreach (StructureLine line in lines)
            {
                if (line == null) continue;
                if (line.IsSection)
                {
                    // A negative level closes every open section, so the positions that follow go
                    // to the top level.
                    if (line.Level < 0) { open.Clear(); continue; }
                    CloneModel section = RowFactory.CreateClone();
                    section.RowName = Clean(line.Name); section.IsExpanded = true;
                    // The level is clamped to 0..open.Count, so a section can nest at most one
                    // step below the innermost open one. Example: with two open sections, Level 5
                    // becomes 2 and the new section goes inside the second; Level 0 clears the
                    // stack and puts it at the top level.
                    int level = Math.Max(0, Math.Min(line.Level, open.Count));
                    while (open.Count > level) open.RemoveAt(open.Count - 1);
                    Add(model, open, section);
                    open.Add(section);
                    continue;
                }
                if (line.Depth.HasValue)
                    while (open.Count > Math.Max(0, line.Depth.Value)) open.RemoveAt(open.Count - 1);
                RowModel row = RowFactory.CreateRow();
                // A blank name falls back to "Позиция"; code, unit and name are trimmed.
                row.Code = Clean(line.Code); row.RowName = Clean(line.Name).Length > 0 ? Clean(line.Name) : "Позиция";
                row.RowDimension = Clean(line.Unit); row.Quantity = line.Quantity; row.Notes = line.Note ?? string.Empty;
                Add(model, open, row);
            }
            // Runs before DeepUpdate, so sections left without positions, including ones holding
            // only empty sections, are gone before totals are computed.
            Prune(model.Rows);
            // The change flag is cleared after the recalculation, so the newly built model is
            // reported as unchanged.
            model.DeepUpdate(); model.IsModelChanged = false;
            return model;
        }

        private static void Add(EstimatingModel model, List<CloneModel> open, RowBase row)
        {
            if (open.Count == 0) model.Rows.Add(row); else open[open.Count - 1].Items.Add(row);
        }

        private static void Prune(IList<RowBase> rows)
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet, and prunes children first so that a clone emptied by pruning is removed too.
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                CloneModel clone = rows[i] as CloneModel;
                if (clone == null) continue;
                Prune(clone.Items);
                if (clone.Items.Count == 0) rows.RemoveAt(i);
            }
        }

        public static List<StructureLine> FromTransfer(EstimateTransfer transfer)
        {
            // Section lines keep the default Level 0, so in Build each new section replaces the
            // previous one at the top level and never nests. Example: sections A, A, blank, B give
            // section A, row, row, reset, row, section B, row.
            List<StructureLine> lines = new List<StructureLine>(); string current = null;
            foreach (EstimateTransferRow row in transfer.Rows)
            {
                string section = Clean(row.Section);
                // The comparison uses the trimmed text and is ordinal; a section that reappears
                // after a different or blank one starts a new section line.
                if (section.Length > 0 && section != current) lines.Add(new StructureLine { Name = section, IsSection = true });
                else if (section.Length == 0 && current != null && current.Length > 0) lines.Add(new StructureLine { IsSection = true, Level = -1 });
                current = section;
                lines.Add(new StructureLine { Code = row.Code, Name = row.Name, Unit = row.Unit, Quantity = row.Quantity, Note = row.Note });
            }
            return lines;
        }

        /// <summary>
        /// A new quantity section starts whenever the path key changes between consecutive
        /// positions, so the same path appearing in two separate runs gives two sections. Top-level
        /// positions share the empty-string key.
        /// </summary>
        public static QuantityEstimateModel ToQuantities(EstimatingModel model)
        {
            List<KeyValuePair<string, RowBase>> rows = new List<KeyValuePair<string, RowBase>>();
            QuantityEstimateModel result = new QuantityEstimateModel();
            EstimateSectionModel section = null;
            Collect(model.Rows, string.Empty, rows);
            foreach (KeyValuePair<string, RowBase> item in rows)
            {
                if (section == null || section.Name != item.Key) { section = new EstimateSectionModel { Name = item.Key }; result.Sections.Add(section); }
                RowBase row = item.Value;
                section.Rows.Add(new EstimateRowModel
                {
                    Code = Clean(row.PathCode), Name = Clean(row.RowName), Unit = Clean(row.RowDimension),
                    Query = ManualQuery(row.Quantity), Note = Clean(row.Notes)
                });
            }
            return result;
        }

        private static void Collect(IEnumerable<RowBase> rows, string section, List<KeyValuePair<string, RowBase>> positions)
        {
            foreach (RowBase row in rows)
            {
                if (row == null || row is EmptyRowModel) continue;
                CloneModel clone = row as CloneModel;
                if (clone == null) { positions.Add(new KeyValuePair<string, RowBase>(section, row)); continue; }
                string name = Clean(clone.RowName);
                // Names are joined with " / " and blank clone names are skipped. Example: clone
                // "Сграда" holding an unnamed clone holding "Покрив" gives "Сграда / Покрив".
                Collect(clone.Items, section.Length > 0 && name.Length > 0 ? section + " / " + name : section.Length > 0 ? section : name, positions);
            }
        }

        public static string ManualQuery(double? quantity)
        {
            // A null quantity, or one within 1e-12 of zero, gives an empty query.
            if (!quantity.HasValue || Math.Abs(quantity.Value) < 0.000000000001) return string.Empty;
            // Formats with up to ten decimals, no grouping and a comma as the decimal mark.
            // Example: 12.5 becomes "РЪЧНО 12,5 „от сметката“".
            return "РЪЧНО " + quantity.Value.ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',') + " „от сметката“";
        }

        private static string Clean(string text) { return (text ?? string.Empty).Trim(); }

        public static string Describe(EstimatingModel model)
        {
            // The branch part is left out when there are no clones. Example: one position inside
            // three clones gives "1 позиция в 3 клона".
            int positions = 0, branches = 0; Count(model.Rows, ref positions, ref branches);
            string result = Plural(positions, "позиция", "позиции");
            return branches <= 0 ? result : result + " в " + Plural(branches, "клон", "клона");
        }

        private static void Count(IEnumerable<RowBase> rows, ref int positions, ref int branches)
        {
            // Only RowModel and FlatRowModel count as positions; null rows, empty rows and other
            // kinds are not counted, and nested clones are counted through their Items.
            foreach (RowBase row in rows)
                if (row is CloneModel) { branches++; Count(row.Items, ref positions, ref branches); }
                else if (row is RowModel || row is FlatRowModel) positions++;
        }

        public static string Plural(int count, string one, string many)
        {
            // The singular form is used only for exactly 1, so 0 takes the plural form; the number
            // is formatted with ValueOps.Culture.
            return count.ToString("N0", ValueOps.Culture) + " " + (count == 1 ? one : many);
        }
    }
}
