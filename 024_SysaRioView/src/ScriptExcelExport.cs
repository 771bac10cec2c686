/*
 * Turns a script's result table into a one-sheet xlsx workbook and writes it, or a whole script
 * workbook, to a file the user picks. Export is the entry point. It cleans the requested name with
 * SafeFileName and shows a save dialog that starts in the last folder used. It then builds the
 * bytes with ToBytes, or with ScriptWorkbookWriter for a workbook, and writes them in one step.
 * ToBytes fills cells through Write, which keeps numbers and dates typed, and gives each numeric
 * column one number format chosen by Decimals. After a save, AddOpenLink can append a link to a
 * status text that opens the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using PECore;
using SysaRio;
using PETheme.Controls;
using QualeTo;

namespace SysaRioView
{
    public static class ScriptExcelExport
    {
        /// <summary>
        /// Palette index for the header fill, applied through the workbook's indexed colours rather
        /// than an RGB value.
        /// </summary>
        private const int HeaderColor = 22;

        /// <summary>
        /// Folder of the last successful save, shared by all exports for the life of the process.
        /// It is set only after the bytes are on disk, so a failed save does not move the dialog's
        /// start folder.
        /// </summary>
        private static string _lastFolder;
        /// <summary>
        /// Builds the workbook in memory and returns its bytes without touching disk. Row 1 holds
        /// the column names and data starts at row 2. A null table throws, and a blank title falls
        /// back to the default name.
        /// </summary>
        public static byte[] ToBytes(UiTable table, string title)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            title = string.IsNullOrWhiteSpace(title) ? "Справка" : title.Trim();

            using (XlsxPackage package = new XlsxPackage())
            {
                XlsxWorksheet ws = package.Workbook.Worksheets.Add(SheetName(title));

                // Width is at least 1, so the header range below is still a valid one-cell range
                // when the table has no columns.
                int width = Math.Max(1, table.Columns.Count);

                for (int c = 0; c < table.Columns.Count; c++)
                    ws.Cells[1, c + 1].Value = table.Columns[c];

                using (XlsxRange header = ws.Cells[1, 1, 1, width])
                {
                    header.Style.Font.Bold = true;
                    header.Style.Fill.PatternType = XlsxFillStyle.Solid;
                    header.Style.Fill.BackgroundColor.Indexed = HeaderColor;
                    header.Style.Border.Bottom.Style = XlsxBorderStyle.Thin;
                }

                for (int r = 0; r < table.Rows.Count; r++)
                {
                    // A null row is treated as empty and leaves a blank line. Cells past the
                    // column count or past the end of a short row are never written, so ragged
                    // rows are cut or padded with blanks.
                    object[] row = table.Rows[r] ?? new object[0];
                    for (int c = 0; c < table.Columns.Count && c < row.Length; c++)
                        Write(ws.Cells[r + 2, c + 1], row[c]);
                }

                // Sheet row of the last data row, counting the header. With no rows it is 1, and
                // the column formats below are skipped.
                int lastRow = table.Rows.Count + 1;

                for (int c = 0; c < table.Columns.Count; c++)
                {
                    // Copy of the loop variable, so each query below reads its own column.
                    int index = c;
                    // Only cells holding a double decide the column's decimals; text, dates and
                    // nulls are ignored. The chosen format is still applied to the column's whole
                    // data range.
                    List<double> numbers = table.Rows
                        .Where(x => x != null && index < x.Length && x[index] is double)
                        .Select(x => (double)x[index]).ToList();

                    if (numbers.Count > 0 && lastRow >= 2)
                        ws.Cells[2, c + 1, lastRow, c + 1].Style.Numberformat.Format = NumberFormat(Decimals(numbers));
                }

                // Keeps row 1 visible while scrolling.
                ws.View.FreezePanes(2, 1);
                if (table.Columns.Count > 0)
                {
                    // The filter and auto-fit span the header and all data rows, and column widths
                    // are kept between 8 and 60.
                    ws.Cells[1, 1, lastRow, width].AutoFilter = true;
                    ws.Cells[1, 1, lastRow, width].AutoFitColumns(8, 60);
                }

                package.Workbook.Properties.Title = title;

                return package.GetAsByteArray();
            }
        }
        /// <summary>
        /// Writes one value with a matching cell type: doubles stay numeric, dates get a
        /// day.month.year format, and anything else becomes text through ScriptFormat.Cell. Null
        /// leaves the cell empty.
        /// </summary>
        private static void Write(XlsxRange cell, object value)
        {
            if (value == null)
                return;

            if (value is double)
            {
                double number = (double)value;
                // NaN and infinities leave the cell blank.
                if (!double.IsNaN(number) && !double.IsInfinity(number))
                    cell.Value = number;
                return;
            }

            // Script dates and plain DateTime values both end up as a DateTime cell with the same
            // format.
            ScriptDate date = value as ScriptDate;
            if (value is DateTime || date != null)
            {
                cell.Value = date != null ? date.Value : (DateTime)value;
                cell.Style.Numberformat.Format = "dd.mm.yyyy";
                return;
            }

            cell.Value = ScriptFormat.Cell(value);
        }

        // Колко знака след запетаята трябват - най-много два.
        private static int Decimals(IEnumerable<double> numbers)
        {
            // The count only grows: it rises until each finite number equals its rounded value
            // within a relative tolerance, capped at two. Example: for 3, 2.5 and 1.25, the 3
            // needs 0, 2.5 raises the count to 1 and 1.25 raises it to 2, and then the loop stops
            // early. The tolerance is 1e-9 times the magnitude, at least 1e-9. It keeps noise such
            // as 0.1+0.2 from asking for a third digit.
            int decimals = 0;
            foreach (double number in numbers)
            {
                if (double.IsNaN(number) || double.IsInfinity(number))
                    continue;

                while (decimals < 2 && Math.Abs(number - Math.Round(number, decimals)) > 1e-9 * Math.Max(1, Math.Abs(number)))
                    decimals++;

                if (decimals == 2)
                    break;
            }

            return decimals;
        }

        /// <summary>
        /// Thousands-grouped format with fixed decimals: 0 gives #,##0 and 2 gives #,##0.00.
        /// </summary>
        private static string NumberFormat(int decimals)
        {
            return decimals <= 0 ? "#,##0" : "#,##0." + new string('0', decimals);
        }
        // В името на един работен лист не влизат: \ / ? * [ ] : и кавичка в началото и края.
        private static string SheetName(string title)
        {
            // Each forbidden character becomes a space, then spaces and outer apostrophes are
            // trimmed. An empty result falls back to the default name, and a longer name is cut to
            // 31 characters. Example: "Q1/Q2: total" becomes "Q1 Q2  total".
            const string invalid = @"[]:*?/\";
            string name = new string(title.Select(x => invalid.IndexOf(x) >= 0 ? ' ' : x).ToArray())
                .Trim().Trim('\'');

            if (name.Length == 0)
                name = "Справка";

            return name.Length <= 31 ? name : name.Substring(0, 31).Trim();
        }
        // Името от диалога - без знаците, които не могат да са в име на файл в Windows.
        public static string SafeFileName(string name)
        {
            // Characters the OS forbids in file names become underscores. Whitespace and trailing
            // dots are then dropped and a trailing .xlsx is removed, so the dialog adds the
            // extension once. Null, blank or dots-only input gives the default name. Example:
            // "Report: May.xlsx" becomes "Report_ May".
            char[] invalid = Path.GetInvalidFileNameChars();
            string safe = new string((name ?? string.Empty).Select(x => Array.IndexOf(invalid, x) >= 0 ? '_' : x).ToArray()).Trim().TrimEnd('.');

            if (safe.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                safe = safe.Substring(0, safe.Length - 5).TrimEnd();

            return safe.Length > 0 ? safe : "Справка";
        }
        /// <summary>
        /// Returns the written path, or null when there is nothing to export, the user cancels, or
        /// writing fails. A workbook wins over a table when a request carries both. Failures are
        /// shown to the user, not thrown.
        /// </summary>
        public static string Export(Window owner, ExportRequest request)
        {
            if (request == null || (request.Table == null && request.Workbook == null))
                return null;

            string fileName = SafeFileName(request.FileName);

            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = "Запази като - " + fileName,
                FileName = fileName + ".xlsx",
                DefaultExt = ".xlsx",
                AddExtension = true,
                OverwritePrompt = true,
                Filter = "Книга на Excel (*.xlsx)|*.xlsx"
            };

            // Starts in the last used folder if it still exists, otherwise in the user's documents
            // folder.
            string folder = _lastFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            dialog.InitialDirectory = folder;

            // The dialog is owned by the window only once the window is loaded; otherwise it is
            // shown without an owner.
            bool? result = owner != null && owner.IsLoaded ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            if (result != true)
                return null;

            string path = dialog.FileName;
            try
            {
                // The bytes are built in full before the file is opened, so a failure while
                // building leaves any existing file untouched. The cleaned file name also serves
                // as the title.
                File.WriteAllBytes(path, request.Workbook != null
                    ? ScriptWorkbookWriter.ToBytes(request.Workbook, fileName)
                    : ToBytes(request.Table, fileName));

                _lastFolder = Path.GetDirectoryName(path);
                return path;
            }
            catch (IOException ex)
            {
                // An I/O failure is reported with a hint that the file may be open elsewhere.
                // Access denial and other errors get their own messages, and only the last kind is
                // also logged.
                MessageDialog.Alert("Файлът не може да се запише - може би е отворен в Excel:\n" + path + "\n\n" + ex.Message, "Износ в Excel");
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageDialog.Alert("Няма право за запис в тази папка:\n" + path + "\n\n" + ex.Message, "Износ в Excel");
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: износът в Excel не успя - " + ex);
                MessageDialog.Alert((request.Workbook != null ? "Книгата" : "Таблицата") +
                    " не се изнесе в Excel:\n" + ex.Message, "Износ в Excel");
            }
            return null;
        }
        // Връзка „Отвори“ към записания файл.
        public static void AddOpenLink(TextBlock status, string path)
        {
            // Appends a separator and an Open hyperlink to the text already shown, so it must be
            // called after the status text is set. The click opens the file with the program
            // associated with its type and shows a message if that fails. A null status or empty
            // path adds nothing.
            if (status == null || string.IsNullOrEmpty(path))
                return;

            Hyperlink link = new Hyperlink(new Run("Отвори")) { ToolTip = path };
            // A resource reference, so the link colour follows the theme.
            link.SetResourceReference(TextElement.ForegroundProperty, "PE.Brush.Primary");
            System.Windows.Automation.AutomationProperties.SetName(link, "Отвори " + Path.GetFileName(path));
            link.Click += delegate
            {
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true }); }
                catch (Exception ex) { MessageDialog.Alert("Файлът не се отвори - има ли програма за .xlsx?\n" + path + "\n\n" + ex.Message, "Износ в Excel"); }
            };

            status.Inlines.Add(new Run(" · "));
            status.Inlines.Add(link);
        }
    }
}
