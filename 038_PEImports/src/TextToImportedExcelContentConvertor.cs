/*
 * Turns pasted spreadsheet text into imported rows. Carriage returns are removed, the text is
 * split into lines on newline, and each line is split on tabs, with cells picked by the RowColumns
 * positions. Lines that fail RowIsValid are dropped, and kept rows get the dimension service
 * passed to the constructor.
 */
using PEDimesionService;

using System;

namespace PEImports
{
    public class TextToImportedExcelContentConvertor : ConvertorBase<string, ImportedExeclContentModel>
    {
        private DimensionService _dimensionService;

        public TextToImportedExcelContentConvertor(DimensionService dimensionService)
        {
            _dimensionService = dimensionService;
        }

        public override ImportedExeclContentModel Convert(string importContent)
        {
            if (string.IsNullOrEmpty(importContent))
            {
                return new ImportedExeclContentModel();
            }

            var result = new ImportedExeclContentModel();
            var rows = importContent.Replace("\r", "").Split('\n');

            foreach (var row in rows)
            {
                var rowValues = row.Split('\t');

                // The price cell is optional and becomes an empty string when the line ends before
                // it.
                var rowElement = RowIsValid(rowValues)
                       ? new ImportedRowModel(_dimensionService)
                       {
                           Description = rowValues[(int)RowColumns.Description],
                           Dimension = rowValues[(int)RowColumns.Dimension],
                           Quantity = rowValues[(int)RowColumns.Quantity],
                           Price = rowValues.Length > (int)RowColumns.Price ? rowValues[(int)RowColumns.Price] : string.Empty
                       }
                       : null;

                if (rowElement != null)
                {
                    result.Rows.Add(rowElement);
                }
            }

            return result;
        }

        /// <summary>
        /// A line must reach at least the quantity cell and have at least one non-blank cell among
        /// description, dimension, quantity and a price cell if present; an all-blank line fails.
        /// </summary>
        private bool RowIsValid(string[] rowValues)
        {
            return rowValues != null
                && rowValues.Length > (int)RowColumns.Quantity
                && (!string.IsNullOrWhiteSpace(rowValues[(int)RowColumns.Description])
                    || !string.IsNullOrWhiteSpace(rowValues[(int)RowColumns.Dimension])
                    || !string.IsNullOrWhiteSpace(rowValues[(int)RowColumns.Quantity])
                    || (rowValues.Length > (int)RowColumns.Price && !string.IsNullOrWhiteSpace(rowValues[(int)RowColumns.Price])));
        }
    }
}
