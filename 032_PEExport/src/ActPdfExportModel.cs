/*
 * Renders one progress certificate as a PDF. The constructor copies the certificate rows into a
 * list once. Each Save then builds a fresh flow writer and adds, in order, the company letterhead
 * from the settings profile, the title and site name, a ten-column table and the value totals. It
 * writes the file with Title passed along. No writer outlives Save, so Dispose has nothing to
 * release and Save can run more than once.
 */
namespace PEExport
{
    using PECore.Pdf;

    using PEExport.Pdf;
    using PEModel;

    /// <summary>
    /// PDF експорт на акт с фирмена бланка, таблица по редове
    /// и обобщение на стойностите.
    /// </summary>
    public class ActPdfExportModel : ExportModelBase
    {
        private readonly EstimatingModel _estimatingModel;
        private readonly ActModel _act;
        /// <summary>
        /// The set of rows is fixed here at construction; rows the certificate gains later are not
        /// picked up.
        /// </summary>
        private readonly System.Collections.Generic.List<ActRowModel> _rows = new System.Collections.Generic.List<ActRowModel>();

        /// <summary>
        /// Fill for the table header row.
        /// </summary>
        private static readonly PdfColor HeaderBackground = new PdfColor(217, 225, 242);
        /// <summary>
        /// Fill for branch (group) rows.
        /// </summary>
        private static readonly PdfColor GroupBackground = new PdfColor(241, 241, 241);

        public ActPdfExportModel(EstimatingModel estimatingModel, ActModel act)
        {
            _estimatingModel = estimatingModel;
            _act = act;

            // With no certificate the list stays empty, so the table holds only its header.
            if (act != null)
            {
                act.IterateRows(row => _rows.Add(row));
            }
        }

        public override string Title
        {
            get
            {
                // Falls back to a plain title without a number when no certificate is given.
                if (_act == null)
                {
                    return "Акт";
                }

                return string.Format("Акт № {0}", _act.Number);
            }
        }

        public override string Description
        {
            get { return "PDF експорт на акт с фирмена бланка."; }
        }

        public override void Save(string path)
        {
            // A new writer for each call, with the regular and bold fonts; the sections below are
            // written in page order.
            var writer = new PdfFlowWriter(PdfFonts.Regular, PdfFonts.Bold, true);

            AddLetterhead(writer);
            AddTitle(writer);
            AddTable(writer);
            AddTotals(writer);

            writer.Save(path, Title);
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Writes the company name in bold, then the filled-in profile fields on one line joined by
        /// three spaces. With only EIK and phone set it reads "ЕИК: A   Тел.: B". Empty fields are
        /// skipped, and when all are empty the detail line is left out.
        /// </summary>
        private void AddLetterhead(PdfFlowWriter editor)
        {
            var profile = PESettings.Settings.CompanyProfile;

            if (!string.IsNullOrEmpty(profile.Name))
            {
                editor.Paragraph(profile.Name, bold: true);
            }

            var details = new System.Collections.Generic.List<string>();

            if (!string.IsNullOrEmpty(profile.Eik))
            {
                details.Add("ЕИК: " + profile.Eik);
            }

            if (!string.IsNullOrEmpty(profile.VatNumber))
            {
                details.Add("ДДС №: " + profile.VatNumber);
            }

            if (!string.IsNullOrEmpty(profile.Address))
            {
                details.Add(profile.Address);
            }

            if (!string.IsNullOrEmpty(profile.Phone))
            {
                details.Add("Тел.: " + profile.Phone);
            }

            if (!string.IsNullOrEmpty(profile.Email))
            {
                details.Add(profile.Email);
            }

            if (details.Count > 0)
            {
                editor.Paragraph(string.Join("   ", details.ToArray()));
            }

            // The gap is added even when no letterhead line was written.
            editor.Space(6);
        }

        /// <summary>
        /// The title is upper-cased at size 13. The site line follows only when the estimating
        /// model's info exists and has a non-empty title.
        /// </summary>
        private void AddTitle(PdfFlowWriter editor)
        {
            editor.Paragraph(Title.ToUpper(), bold: true, size: 13);

            var info = _estimatingModel.InfoModel;
            if (info != null && !string.IsNullOrEmpty(info.Title))
            {
                editor.Paragraph("Обект: " + info.Title);
            }

            editor.Space(6);
        }

        /// <summary>
        /// Every row must carry exactly ten cells so the columns line up: the header, branch rows
        /// and item rows each add ten.
        /// </summary>
        private void AddTable(PdfFlowWriter editor)
        {
            var table = new PdfTable();

            var header = table.AddRow();
            AddCell(header, "Основание", HeaderBackground, true, System.Windows.TextAlignment.Left);
            AddCell(header, "Описание", HeaderBackground, true, System.Windows.TextAlignment.Left);
            AddCell(header, "Мярка", HeaderBackground, true, System.Windows.TextAlignment.Left);
            AddCell(header, "Ед. цена", HeaderBackground, true, System.Windows.TextAlignment.Right);
            AddCell(header, "Договор.", HeaderBackground, true, System.Windows.TextAlignment.Right);
            AddCell(header, "Преди", HeaderBackground, true, System.Windows.TextAlignment.Right);
            AddCell(header, "Текущо", HeaderBackground, true, System.Windows.TextAlignment.Right);
            AddCell(header, "Изпълн.", HeaderBackground, true, System.Windows.TextAlignment.Right);
            AddCell(header, "Остатък", HeaderBackground, true, System.Windows.TextAlignment.Right);
            AddCell(header, "Стойност", HeaderBackground, true, System.Windows.TextAlignment.Right);

            // Rows appear in the order IterateRows produced them in the constructor.
            foreach (var row in _rows)
            {
                AddDataRow(table, row);
            }

            editor.Table(table);
        }

        private void AddDataRow(PdfTable table, ActRowModel row)
        {
            var cells = table.AddRow();

            // Branch rows pad the eight numeric columns with empty bold cells on the group fill,
            // which keeps the count at ten.
            if (row.IsBranch == true)
            {
                AddCell(cells, row.Code, GroupBackground, true, System.Windows.TextAlignment.Left);
                AddCell(cells, row.RowName, GroupBackground, true, System.Windows.TextAlignment.Left);
                for (int i = 0; i < 8; i++)
                {
                    AddCell(cells, string.Empty, GroupBackground, true, System.Windows.TextAlignment.Left);
                }
            }
            else
            {
                // Item cells have no fill and normal weight. Numbers go through Number, so a null
                // quantity or price leaves its cell empty, and every figure, quantities included,
                // shows two decimals.
                AddCell(cells, row.Code, null, false, System.Windows.TextAlignment.Left);
                AddCell(cells, row.RowName, null, false, System.Windows.TextAlignment.Left);
                AddCell(cells, row.RowDimension, null, false, System.Windows.TextAlignment.Left);
                AddCell(cells, Number(row.UnitPrice), null, false, System.Windows.TextAlignment.Right);
                AddCell(cells, Number(row.ContractQuantity), null, false, System.Windows.TextAlignment.Right);
                AddCell(cells, Number(row.PreviousQuantity), null, false, System.Windows.TextAlignment.Right);
                AddCell(cells, Number(row.CurrentQuantity), null, false, System.Windows.TextAlignment.Right);
                AddCell(cells, Number(row.TotalExecutedQuantity), null, false, System.Windows.TextAlignment.Right);
                AddCell(cells, Number(row.RemainingQuantity), null, false, System.Windows.TextAlignment.Right);
                AddCell(cells, Number(row.CurrentValue), null, false, System.Windows.TextAlignment.Right);
            }
        }

        /// <summary>
        /// Through ValueOr, missing amounts print as 0.00. The outside-contract line is written
        /// only when non-zero. Amounts use the current culture's N2 format with the лв. suffix.
        /// </summary>
        private void AddTotals(PdfFlowWriter editor)
        {
            if (_act == null)
            {
                return;
            }

            editor.Space(6);
            editor.Paragraph(string.Format("Стойност за периода: {0:N2} лв.", ValueOr(_act.TotalValue)), bold: true);

            if (ValueOr(_act.OutsideContractValue) != 0)
            {
                editor.Paragraph(string.Format("в т.ч. извън договора: {0:N2} лв.", ValueOr(_act.OutsideContractValue)));
            }

            editor.Paragraph(string.Format("Изпълнено до момента: {0:N2} лв.", ValueOr(_act.CumulativeValue)));
            editor.Paragraph(string.Format("Стойност по договор (без ДДС и непредвидени): {0:N2} лв.", ValueOr(_act.ContractValue)));
            editor.Paragraph(string.Format("Остатък по договор: {0:N2} лв.", ValueOr(_act.RemainingContractValue)));
        }

        /// <summary>
        /// Maps the WPF alignment onto PdfAlign; Justify falls back to Left. Null text becomes an
        /// empty string, so a cell is still added and the row keeps its ten cells.
        /// </summary>
        private void AddCell(System.Collections.Generic.List<PdfCell> row, string text, PdfColor? background, bool bold,
            System.Windows.TextAlignment alignment)
        {
            PdfAlign align;
            switch (alignment)
            {
                case System.Windows.TextAlignment.Center:
                    align = PdfAlign.Center;
                    break;
                case System.Windows.TextAlignment.Right:
                    align = PdfAlign.Right;
                    break;
                default:
                    align = PdfAlign.Left;
                    break;
            }

            row.Add(new PdfCell(text ?? string.Empty, bold, background, align));
        }

        /// <summary>
        /// Two-decimal text in the current culture: 1234.5 becomes "1,234.50" under an English
        /// culture. Null gives an empty string rather than 0.00.
        /// </summary>
        private static string Number(double? value)
        {
            if (value.HasValue == false)
            {
                return string.Empty;
            }

            return value.Value.ToString("N2");
        }

        /// <summary>
        /// Null counts as zero, both for the printed totals and for the non-zero test on the
        /// outside-contract line.
        /// </summary>
        private static double ValueOr(double? value)
        {
            if (value.HasValue == false)
            {
                return 0;
            }

            return value.Value;
        }
    }
}
