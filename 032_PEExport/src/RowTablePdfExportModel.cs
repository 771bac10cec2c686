/*
 * Builds a PDF table from a flat list of estimate rows and adds a company letterhead above it. The
 * constructor walks either the whole model or one selected subtree and keeps every visited row in
 * visit order. Save later emits the letterhead, the title, one table row per kept row and,
 * optionally, the totals, in that fixed sequence. Each column supplies both its header text and a
 * per-row value delegate, so the caller decides the table's shape entirely. Group rows
 * (CloneModel) are shaded and bold, and company details are read from Settings when Save runs, not
 * at construction.
 */
using System.Collections.Generic;
using System.Windows;
using PECore;
using PECore.Pdf;
using PEExport.Pdf;
using PEModel;
using PESettings;

namespace PEExport
{
    /// <summary>
    /// Генерира количествена сметка или контролна таблица в PDF.
    /// </summary>
    public class RowTablePdfExportModel : ExportModelBase
    {
        /// <summary>
        /// Background shared by every cell of the header row, the first row added to the table.
        /// </summary>
        private static readonly PdfColor HeaderBackground = new PdfColor(0xD9, 0xE1, 0xF2);
        /// <summary>
        /// Background for every cell of a CloneModel row; all other data rows get a null
        /// background.
        /// </summary>
        private static readonly PdfColor GroupBackground = new PdfColor(0xF1, 0xF1, 0xF1);

        private readonly EstimatingModel _estimatingModel;
        private readonly string _documentTitle;
        private readonly IList<PdfColumn> _columns;
        private readonly bool _showTotal;
        /// <summary>
        /// Filled once in the constructor and only read by Save, so rows added to the model after
        /// construction never appear in the PDF.
        /// </summary>
        private readonly List<RowBase> _rows = new List<RowBase>();

        /// <param name="estimatingModel">Моделът на сметката.</param>
        /// <param name="documentTitle">Заглавие на документа (и на страницата).</param>
        /// <param name="columns">Колони на таблицата, в реда на извеждане.</param>
        /// <param name="showTotal">
        /// Дали под таблицата да се добави общата стойност на сметката.
        /// </param>
        /// <param name="selectionRoot">
        /// Ако е зададен – таблицата се лимитира до този ред и неговите деца.
        /// <c>null</c> = целият документ.
        /// </param>
        public RowTablePdfExportModel(EstimatingModel estimatingModel, string documentTitle,
            IList<PdfColumn> columns, bool showTotal = true, RowBase selectionRoot = null)
        {
            _estimatingModel = estimatingModel;
            _documentTitle = documentTitle;
            _columns = columns;
            _showTotal = showTotal;

            if (selectionRoot != null)
            {
                // Rows are added in the order Iterate visits them, and that order becomes the
                // table order.
                EstimatingIteratorHelper.Iterate(selectionRoot, row => { _rows.Add(row); });
            }
            else
            {
                EstimatingIteratorHelper.Iterate(_estimatingModel, row => { _rows.Add(row); });
            }
        }

        public override string Title => _documentTitle;

        public override string Description => "PDF експорт с фирмена бланка.";

        public override void Save(string path)
        {
            // The third argument is true only when there are more than six columns: seven columns
            // give true, six give false.
            PdfFlowWriter editor = new PdfFlowWriter(PdfFonts.Regular, PdfFonts.Bold, _columns.Count > 6);

            // The sections are written in this fixed sequence: letterhead, title, table, then the
            // optional total.
            AddLetterhead(editor);
            AddTitle(editor);
            AddTable(editor);
            if (_showTotal)
            {
                AddTotal(editor);
            }

            // Title returns _documentTitle, so the saved document carries the same title that
            // heads the first page.
            editor.Save(path, Title);
        }

        /// <summary>
        /// Nothing to release, because the writer is a local variable inside Save.
        /// </summary>
        public override void Dispose()
        {
        }

        private void AddLetterhead(PdfFlowWriter editor)
        {
            // Read at save time, so profile changes made after construction still reach the
            // letterhead.
            CompanyProfileModel company = Settings.CompanyProfile;

            // The company name becomes a bold paragraph only when it is non-empty.
            if (!string.IsNullOrEmpty(company.Name))
            {
                editor.Paragraph(company.Name, true);
            }

            // Each filled field is added in a fixed order, with a label where one exists, and all
            // are joined on one line by three spaces. With only Eik and Phone set, the line reads
            // "ЕИК: <eik>   Тел.: <phone>".
            List<string> contacts = new List<string>();
            if (!string.IsNullOrEmpty(company.Eik)) contacts.Add("ЕИК: " + company.Eik);
            if (!string.IsNullOrEmpty(company.VatNumber)) contacts.Add("ДДС №: " + company.VatNumber);
            if (!string.IsNullOrEmpty(company.Address)) contacts.Add(company.Address);
            if (!string.IsNullOrEmpty(company.Phone)) contacts.Add("Тел.: " + company.Phone);
            if (!string.IsNullOrEmpty(company.Email)) contacts.Add(company.Email);

            // When every contact field is empty the paragraph is skipped, but the spacing below is
            // still added.
            if (contacts.Count > 0)
            {
                editor.Paragraph(string.Join("   ", contacts));
            }

            editor.Space(6);
        }

        private void AddTitle(PdfFlowWriter editor)
        {
            // The document title is upper-cased, bold and set at size 13.
            editor.Paragraph(_documentTitle.ToUpper(), true, 13);

            // The object line is omitted when InfoModel is null or its Title is empty.
            InfoModel info = _estimatingModel.InfoModel;
            if (info != null && !string.IsNullOrEmpty(info.Title))
            {
                editor.Paragraph("Обект: " + info.Title);
            }

            editor.Space(6);
        }

        private void AddTable(PdfFlowWriter editor)
        {
            PdfTable table = new PdfTable();
            AddHeaderRow(table);

            foreach (RowBase row in _rows)
            {
                AddDataRow(table, row);
            }

            editor.Table(table);
        }

        private void AddHeaderRow(PdfTable table)
        {
            List<PdfCell> cells = table.AddRow();
            foreach (PdfColumn column in _columns)
            {
                AddCell(cells, column.Header, HeaderBackground, true, TextAlignment.Left);
            }
        }

        private void AddDataRow(PdfTable table, RowBase row)
        {
            // CloneModel rows are treated as group rows: shaded and bold in every cell.
            bool isGroup = row is CloneModel;
            PdfColor? background = isGroup ? (PdfColor?) GroupBackground : null;

            List<PdfCell> cells = table.AddRow();
            foreach (PdfColumn column in _columns)
            {
                // A column without a Value delegate yields an empty cell, so every data row keeps
                // the header's cell count.
                string value = column.Value != null ? column.Value(row) : string.Empty;
                AddCell(cells, value, background, isGroup, column.Alignment);
            }
        }

        /// <summary>Обща стойност.</summary>
        private void AddTotal(PdfFlowWriter editor)
        {
            editor.Space(6);

            // For example, a RoundingIndex of 2 gives the mask "N2": a number with group
            // separators and two decimals, formatted in the current culture.
            string mask = "N" + MathHelper.RoundingIndex;
            // A positive Vat prints three lines: net, VAT and gross. Zero or negative Vat prints a
            // single line. Both branches show TotalPriceWithProfit as the final figure.
            if (_estimatingModel.Vat > 0)
            {
                editor.Paragraph($"Обща стойност без ДДС: {_estimatingModel.TotalPriceWithoutVat.ToString(mask)} лв.", true);
                editor.Paragraph($"ДДС: {_estimatingModel.Vat.ToString(mask)} лв.");
                editor.Paragraph($"Обща стойност с ДДС: {_estimatingModel.TotalPriceWithProfit.ToString(mask)} лв.", true);
            }
            else
            {
                editor.Paragraph($"Обща стойност: {_estimatingModel.TotalPriceWithProfit.ToString(mask)} лв.", true);
            }
        }

        private void AddCell(List<PdfCell> row, string text, PdfColor? background, bool bold,
            System.Windows.TextAlignment alignment)
        {
            // Null text becomes an empty string. WPF Center and Right map to their PDF
            // counterparts, and any other alignment, Justify included, maps to Left.
            row.Add(new PdfCell(text ?? string.Empty, bold, background,
                alignment == System.Windows.TextAlignment.Center ? PdfAlign.Center
                    : alignment == System.Windows.TextAlignment.Right ? PdfAlign.Right : PdfAlign.Left));
        }
    }
}
