/*
 * Holds table data for PDF output: rows of cells, each with text, a bold flag, an optional
 * background and an alignment, plus relative column weights and a count of header rows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace PECore.Pdf
{
    public class PdfCell
    {
        public string Text;
        /// <summary> Удебелен текст. </summary>
        public bool Bold;
        /// <summary>
        /// Null means the cell has no background fill.
        /// </summary>
        public PdfColor? Background;
        public PdfAlign Align;

        public PdfCell(string text, bool bold = false, PdfColor? background = null,
                       PdfAlign align = PdfAlign.Left)
        {
            // Null text is stored as an empty string, so readers of Text never see null.
            Text = text ?? string.Empty;
            Bold = bold;
            Background = background;
            Align = align;
        }
    }

    /// <summary>
    /// Проста таблица за PDF документи: колони по тегла, фон на клетка.
    /// </summary>
    public class PdfTable
    {
        /// <summary>
        /// The reference is readonly but the list is mutable; AddRow appends an empty row for the
        /// caller to fill with cells.
        /// </summary>
        public readonly List<List<PdfCell>> Rows = new List<List<PdfCell>>();

        /// <summary> Тегла на колоните (съотношения). </summary>
        public double[] ColumnWeights;

        /// <summary> Брой заглавни редове в началото на таблицата. </summary>
        public int HeaderRows = 1;

        /// <summary> Добавя празен ред и го връща за попълване. </summary>
        public List<PdfCell> AddRow()
        {
            List<PdfCell> row = new List<PdfCell>();
            Rows.Add(row);
            return row;
        }
    }
}
