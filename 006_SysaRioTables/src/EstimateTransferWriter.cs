/*
 * Turns batches of transfer rows into estimate rows, grouping each consecutive run of rows with
 * the same section name under a new clone. Insert hands those rows to the model's edit commands.
 * DescribeTarget words where that insertion will land, based on the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PEModel;
using SysaRio;

namespace SysaRioTables
{
    /// <summary>
    /// Records return to the estimate hierarchically, without flattening a structured source.
    /// </summary>
    public static class EstimateTransferWriter
    {
        public static List<RowBase> CreateRows(IEnumerable<EstimateTransfer> transfers)
        {
            List<RowBase> result = new List<RowBase>();
            if (transfers == null) return result;

            foreach (EstimateTransfer transfer in transfers)
            {
                if (transfer == null) continue;
                // Reset for each transfer, so a clone never spans two transfers, even when their
                // section names match.
                CloneModel section = null;
                foreach (EstimateTransferRow row in transfer.Rows)
                {
                    if (row == null) continue;
                    string name = (row.Section ?? string.Empty).Trim();
                    FlatRowModel position = CreateRow(row);
                    // A blank section puts the row at the top level and breaks the run. Example:
                    // sections A, A, blank, A give clone A with two rows, one top-level row, and a
                    // second clone A with one row.
                    if (name.Length == 0) { section = null; result.Add(position); continue; }
                    // The name comparison is culture-sensitive and case-sensitive, after trimming
                    // the incoming section name.
                    if (section == null || !string.Equals(section.RowName, name, StringComparison.CurrentCulture))
                    {
                        section = RowFactory.CreateClone();
                        section.RowName = name; section.IsExpanded = true; result.Add(section);
                    }
                    section.Items.Add(position);
                }
            }
            return result;
        }

        private static FlatRowModel CreateRow(EstimateTransferRow source)
        {
            FlatRowModel row = RowFactory.CreateFlatRow();
            row.Code = source.Code ?? string.Empty;
            // Only a blank or whitespace-only name is replaced; any other name is kept untrimmed.
            row.RowName = string.IsNullOrWhiteSpace(source.Name) ? "Позиция" : source.Name;
            row.RowDimension = source.Unit ?? string.Empty;
            row.Quantity = source.Quantity;
            row.Notes = source.Note ?? string.Empty;
            return row;
        }

        /// <summary>Вмъква структурирано прехвърляне чрез PEModel.EditCommands.AddRows.</summary>
        public static int Insert(EstimatingModel model, IEnumerable<EstimateTransfer> transfers)
        {
            if (model == null) throw new ArgumentNullException("model");
            List<RowBase> rows = CreateRows(transfers);
            if (rows.Count == 0) return 0;
            model.EditCommands.AddRows(rows);
            // Counts positions, not inserted top-level items: each clone counts its direct items
            // and each top-level row counts as one. Clones built here hold only flat rows.
            return rows.Sum(x => x is CloneModel ? ((CloneModel)x).Items.Count : 1);
        }

        public static string DescribeTarget(EstimatingModel model)
        {
            // The wording follows the selection: no selection means the end of the estimate, a
            // selected clone means the end of that clone, and any other row means just before it.
            RowBase selected = model == null ? null : model.SelectedRow;
            if (selected == null) return "накрая";
            string identity = ((selected.Code ?? string.Empty).Trim() + " " + (selected.RowName ?? string.Empty).Trim()).Trim();
            if (selected is CloneModel) return "в клона „" + (identity.Length > 0 ? identity : "без име") + "“ (накрая)";
            if (selected is EmptyRowModel || identity.Length == 0) return "пред избрания празен ред";
            return "пред реда „" + identity + "“";
        }
    }
}
