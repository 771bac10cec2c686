/*
 * Holds one flat sheet for spreadsheet export: a name, header column names and rows as object
 * arrays, with both lists starting empty for callers to fill.
 */
using System.Collections.Generic;

namespace SysaRioTables
{
    /// <summary>Плосък правоъгълник: заглавен ред и редове за Excel.</summary>
    public sealed class ExcelSheetTable
    {
        public ExcelSheetTable(string name) { Name = name; Columns = new List<string>(); Rows = new List<object[]>(); }
        public string Name { get; private set; }
        public List<string> Columns { get; private set; }
        public List<object[]> Rows { get; private set; }
    }
}
