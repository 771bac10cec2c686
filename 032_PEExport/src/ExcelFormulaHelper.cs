/*
 * Builds an addition formula over one column from a list of row numbers, such as ("G", 5, 0, 9)
 * giving "=G5+G9".
 */
using System;
using System.Linq;
using System.Text;

namespace PEExport
{
    public static class ExcelFormulaHelper
    {
        public static string GetFormulaFromIndexes(string stringIndex, params int[] values)
        {
            // A null row list or an empty column letter gives an empty string.
            if (values == null || string.IsNullOrEmpty(stringIndex))
            {
                return string.Empty;
            }

            var stringBuilder = new System.Text.StringBuilder("=");
            foreach (var value in values)
            {
                // Row numbers of zero or less are skipped; if none are positive, the result is an
                // empty string, not "=".
                if (value > 0)
                {
                    stringBuilder.Append($"{stringIndex}{value}+");
                }
            }

            if (stringBuilder.ToString().Equals("=") == false)
            {
                return stringBuilder.ToString().TrimEnd('+');
            }

            return string.Empty;
        }
    }
}
