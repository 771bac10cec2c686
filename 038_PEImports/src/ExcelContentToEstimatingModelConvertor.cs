/*
 * Builds an estimate tree from imported spreadsheet rows. Blank rows are dropped and each
 * remaining row gets a depth from its level. A row whose successor is deeper becomes a clone, and
 * the others become priced flat rows or plain rows. A stack of open ancestors places each row
 * under the last row one depth up.
 */
using PECore;
using PEModel;

using System.Collections.Generic;
using System.Linq;

namespace PEImports
{
    public class ExcelContentToEstimatingModelConvertor : ConvertorBase<ImportedExeclContentModel, EstimatingModel>
    {
        public override EstimatingModel Convert(ImportedExeclContentModel importContent)
        {
            var result = EstimatingFactory.CreateEstimatingModel();

            if (importContent == null || importContent.Rows == null)
            {
                return result;
            }

            var rows = importContent.Rows
                .Where(row => row != null && !IsBlank(row))
                .ToList();

            // Use nesting depth rather than the emitted Lavel because Excel paths
            // that start on a row, skip a level and then return to the root row.
            var depths = new int[rows.Count];
            for (int i = 0; i < rows.Count; i++)
            {
                // Depth is the level clamped between 0 and one more than the previous depth, and
                // the first row is always 0. Example: levels 0, 2, 1, 0 give depths 0, 1, 1, 0.
                depths[i] = System.Math.Max(0, System.Math.Min(rows[i].Lavel, i == 0 ? 0 : depths[i - 1] + 1));
            }

            var stack = new List<RowBase>();

            for (int i = 0; i < rows.Count; i++)
            {
                int depth = depths[i];
                // Only a row followed by a deeper row is a branch, so children are only ever added
                // to clones.
                bool isBranch = i + 1 < rows.Count && depths[i + 1] > depth;

                RowBase rowModel = ImportedRowModelToRow(rows[i], isBranch);

                // Popping to depth leaves exactly depth ancestors. Since depth is at most the
                // previous depth plus one, stack[depth - 1] always exists.
                while (stack.Count > depth)
                {
                    stack.RemoveAt(stack.Count - 1);
                }

                if (depth == 0)
                {
                    result.Rows.Add(rowModel);
                }
                else
                {
                    stack[depth - 1].Items.Add(rowModel);
                }

                stack.Add(rowModel);
            }

            return result;
        }

        private static bool IsBlank(ImportedRowModel row)
        {
            return string.IsNullOrWhiteSpace(row.Description)
                && string.IsNullOrWhiteSpace(row.Dimension)
                && string.IsNullOrWhiteSpace(row.Quantity)
                && !row.HasPrice;
        }

        private RowBase ImportedRowModelToRow(ImportedRowModel importedRowModel, bool isBranch)
        {
            RowBase result = null;

            if (importedRowModel == null)
            {
                return result;
            }

            // A branch keeps only the description; its own dimension, quantity and price are not
            // kept.
            if (isBranch)
            {
                result = new CloneModel();
                result.IsExpanded = true;
                result.RowName = importedRowModel.Description;
            }
            else if (importedRowModel.HasPrice)
            {
                var fr = RowFactory.CreateFlatRow();
                fr.Code = string.Empty;
                fr.RowName = importedRowModel.Description;
                fr.RowDimension = importedRowModel.Dimension;
                // The quantity text is parsed and then rounded by MathHelper.RoundQuantity, and
                // the price goes in as the unit price with profit rate.
                fr.Quantity = MathHelper.RoundQuantity(ParsingHelper.SafeDoubleParse(importedRowModel.Quantity, "ImportedRowModelToRow"));
                fr.UnitPriceWithProfitRate = importedRowModel.PriceValue;
                result = fr;
            }
            else
            {
                result = new RowModel();
                result.RowName = importedRowModel.Description;
                result.RowDimension = importedRowModel.Dimension;
                result.Quantity = MathHelper.RoundQuantity(ParsingHelper.SafeDoubleParse(importedRowModel.Quantity, "ImportedRowModelToRow"));
            }

            return result;
        }
    }
}
