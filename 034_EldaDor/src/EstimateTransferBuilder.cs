/*
 * Flattens an evaluated EstimateResult into EstimateTransfer rows, one per leaf row, each tagged
 * with its cleaned section name. Rows with errors are left out and reported to the optional
 * skipped list as "label: message". Fully blank rows without a quantity are dropped, and a missing
 * quantity is exported as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SysaRio;

namespace EldaDor
{
    /// <summary>Builds the shared transfer shape the book and table writers consume.</summary>
    public static class EstimateTransferBuilder
    {
        public static EstimateTransfer Build(EstimateResult result, string source, string sourcePath,
            IList<string> skipped)
        {
            // A null result throws, while a null source or path becomes empty.
            if (result == null) throw new ArgumentNullException("result");
            var transfer = new EstimateTransfer
            {
                Kind = EstimateTransferKind.Quantities,
                Source = source ?? string.Empty,
                SourcePath = sourcePath ?? string.Empty
            };
            foreach (var section in result.Sections)
            {
                string sectionName = EstimateTransfer.Clean(section.Name);
                foreach (var line in Leaves(section))
                {
                    if (line.HasError)
                    {
                        if (skipped != null) skipped.Add(Label(line) + ": " + line.Error.Message);
                        continue;
                    }
                    string code = EstimateTransfer.Clean(line.Code);
                    string name = EstimateTransfer.Clean(line.Name);
                    string unit = EstimateTransfer.Clean(line.Unit);
                    // A row is dropped only when its code, name and unit all clean to empty and it
                    // has no quantity. A named row without a quantity is exported with 0.
                    if (code.Length == 0 && name.Length == 0 && unit.Length == 0
                        && !line.Quantity.HasValue) continue;
                    transfer.Rows.Add(new EstimateTransferRow
                    {
                        Code = code, Name = name, Unit = unit,
                        Quantity = line.Quantity ?? 0, Note = Note(line), Section = sectionName
                    });
                }
            }
            return transfer;
        }

        /// <summary>Evaluated quantity rows, leafs only (header rows duplicate group children).</summary>
        private static IEnumerable<EstimateRowResult> Leaves(EstimateSectionResult section)
        {
            foreach (var row in section.Rows)
            {
                if (row.IsGrouped && !row.HasError)
                    foreach (var child in row.Children) yield return child;
                else
                    yield return row;
            }
        }

        /// <summary>
        /// Joins the row's note and its query with a newline. An empty query becomes "без заявка",
        /// and a grouped child adds its group value, so query X with group value 3 reads X (за
        /// „3“).
        /// </summary>
        private static string Note(EstimateRowResult line)
        {
            var parts = new List<string>();
            var row = line.Row;
            if (row != null && !string.IsNullOrWhiteSpace(row.Note)) parts.Add(row.Note.Trim());
            string query = row != null ? (row.Query ?? string.Empty).Trim() : string.Empty;
            if (query.Length == 0) parts.Add("без заявка");
            else if (line.Parent != null && line.GroupValue != null)
                parts.Add(query + " (за „" + ValueOps.ToText(line.GroupValue) + "“)");
            else parts.Add(query);
            return string.Join("\n", parts);
        }

        private static string Label(EstimateRowResult line)
        {
            string label = (EstimateTransfer.Clean(line.Code) + " "
                + EstimateTransfer.Clean(line.Name)).Trim();
            // Code and name are joined by a space. The fallback text is used when both are empty
            // after cleaning.
            return label.Length > 0 ? label : "ред без код и наименование";
        }
    }
}
