/*
 * Fills the given map from the first line's tab-separated header cells and returns that same
 * instance, clearing it first. A repeated header keeps its first index, so headers a, b, a yield a
 * at 0 and b at 1.
 */
using System.Collections.Generic;

namespace PEImports
{
    internal class ColumnParser : ParserBase<Dictionary<string, int>>
    {
        public override Dictionary<string, int> ParseElement(Dictionary<string, int> columnDefinition, params string[] values)
        {
            columnDefinition.Clear();
            string[] setRow = values[0].Split('\t');

            for (int i = 0; i < setRow.Length; i++)
            {
                if (!columnDefinition.ContainsKey(setRow[i]))
                {
                    columnDefinition.Add(setRow[i], i);
                }
            }

            return columnDefinition;
        }
    }
}
