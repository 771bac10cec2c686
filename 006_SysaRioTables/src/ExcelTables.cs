/*
 * Turns .xlsx workbooks into per-sheet tables, and converts estimate, quantities, schedule and
 * spreadsheet files into one another. ExcelTables.Read copies the file into memory and scans each
 * sheet for a header row. It gives every headed column a unique name, skips a row that only
 * numbers the columns, and keeps each row that has any value. ReadQuantityTable assigns roles to
 * those columns from their header text and builds structure lines, marking section rows.
 * PlaceByNumbers then derives item depths from dotted numbers. FileConverter.Convert loads the
 * source, prepares a summary and a write delegate, and hands both to Write, which writes a
 * temporary file and copies it over the target after backing up the old one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PECore;
using PEExport;
using PEImports;
using PEModel;
using EldaDor;
using SysaRio;
using QualeTo;

namespace SysaRioTables
{
    /// <summary>
    /// Табличните файлове - Excel с данни в „таблица“ (всяка колона си има заглавие).
    /// Повтарящо се заглавие получава пореден номер („Цена 2“).
    /// </summary>
    public static class ExcelTables
    {
        /// <summary>
        /// The limit applies to absolute row indexes: ReadSheet reads up to row MaxRows +
        /// HeaderSearchRows, and rows below that are ignored.
        /// </summary>
        public const int MaxRows = 200000;

        /// <summary>
        /// Columns past 200 are read neither when looking for the header nor for data.
        /// </summary>
        private const int MaxColumns = 200;
        /// <summary>
        /// The header search covers the first used row and the next 60 rows, so 61 rows at most.
        /// </summary>
        private const int HeaderSearchRows = 60;

        /// <summary>
        /// Matches one to three digits, optionally in square brackets with spaces, such as "3",
        /// "[12]" or "[ 7 ]", but not "1000" or "1.2". It rejects a row as a header and recognises
        /// a row of column numbers.
        /// </summary>
        private static readonly Regex ColumnNumber = new Regex(@"^\[?\s*\d{1,3}\s*\]?$", RegexOptions.Compiled);
        /// <summary>
        /// Matches "1", "1.2", "1.2.3" and "1.2.", but not "1..2" or "a.1".
        /// </summary>
        private static readonly Regex DottedNumber = new Regex(@"^\d+(\.\d+)*\.?$", RegexOptions.Compiled);

        // =====================================================================
        // 1. Прочит - всеки лист си става РЕДИЦА от записи.
        // =====================================================================

        public static List<ExcelSheetTable> Read(string path)
        {
            List<ExcelSheetTable> result = new List<ExcelSheetTable>();

            using (XlsxPackage package = Open(path))
            {
                foreach (XlsxWorksheet worksheet in package.Workbook.Worksheets)
                {
                    ExcelSheetTable table = ReadSheet(worksheet);
                    // A sheet with no used range or no header row is dropped, so the list can be
                    // shorter than the workbook's sheet list.
                    if (table != null) result.Add(table);
                }
            }
            return result;
        }

        private static XlsxPackage Open(string path)
        {
            // Файлът се копира в паметта, за да не остане заключен, докато се чете -
            // може да е отворен и в Excel.
            byte[] bytes;
            // The share flags let the open succeed while another process has the file open for
            // writing or deleting.
            using (FileStream source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (MemoryStream memory = new MemoryStream())
            {
                source.CopyTo(memory);
                bytes = memory.ToArray();
            }

            // Only parsing failures are wrapped here; errors from opening the FileStream, such as
            // a missing file, propagate with their own types.
            try
            {
                return new XlsxPackage(new MemoryStream(bytes));
            }
            catch (Exception exception)
            {
                throw new ScriptFileException("„" + Path.GetFileName(path) + "“ не може да се отвори като .xlsx (повреден или с парола?) - " + exception.Message);
            }
        }

        private static ExcelSheetTable ReadSheet(XlsxWorksheet sheet)
        {
            XlsxAddress dimension = sheet.Dimension;
            // A null dimension means the sheet has no used cells.
            if (dimension == null) return null;
            int lastRow = Math.Min(dimension.End.Row, MaxRows + HeaderSearchRows);
            int lastColumn = Math.Min(dimension.End.Column, MaxColumns);

            // Заглавният ред е първият, в който има поне две непразни текстови клетки без числа.
            int headerRow = -1;
            // Rows are counted from the first used row, but IsHeader scans columns from 1 and not
            // from the dimension's first column.
            for (int row = dimension.Start.Row; row <= Math.Min(lastRow, dimension.Start.Row + HeaderSearchRows); row++)
            {
                if (IsHeader(sheet, row, lastColumn))
                {
                    headerRow = row;
                    break;
                }
            }
            // Without a header row the sheet yields no table at all.
            if (headerRow < 0) return null;

            ExcelSheetTable table = new ExcelSheetTable(sheet.Name);
            // The comparison ignores case. Headers "Цена", "Цена", "цена" become "Цена", "Цена 2",
            // "цена 3": the third collides case-insensitively first with "Цена" and then with
            // "Цена 2".
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Maps each table column index to its sheet column, because columns with a blank
            // header are left out of the table.
            List<int> columns = new List<int>();

            for (int column = 1; column <= lastColumn; column++)
            {
                string header = Text(sheet.Cells[headerRow, column].Value);
                if (header.Length == 0) continue;

                string name = header;
                int suffix = 2;
                while (!used.Add(name)) { name = header + " " + suffix.ToString(CultureInfo.InvariantCulture); suffix++; }
                table.Columns.Add(name);
                columns.Add(column);
            }

            // Редът под заглавните може да е поредните номера (1, 2, 3, … - така е в
            // архивите) - той не е данни.
            int firstData = headerRow + 1;
            // At most one such row is skipped, and only when it directly follows the header.
            if (firstData <= lastRow && IsColumnNumbers(sheet, firstData, columns)) firstData++;

            for (int row = firstData; row <= lastRow; row++)
            {
                // Holds one value per named column, in the same order as table.Columns.
                object[] values = new object[columns.Count];
                bool empty = true;
                for (int i = 0; i < columns.Count; i++)
                {
                    values[i] = Value(sheet.Cells[row, columns[i]].Value);
                    if (values[i] != null) empty = false;
                }
                // Only headed columns are read, so a row that has data only under blank headers
                // counts as empty and is dropped.
                if (!empty) table.Rows.Add(values);
            }

            return table;
        }

        private static bool IsHeader(XlsxWorksheet sheet, int row, int lastColumn)
        {
            // Any non-text cell, such as a number, date or bool, disqualifies the row. So does any
            // text that looks like a column number. At least two non-blank texts are needed: "№ |
            // Описание | м-ка" qualifies, while the strings "1 | 2 | 3" do not.
            int texts = 0;
            for (int column = 1; column <= lastColumn; column++)
            {
                object value = sheet.Cells[row, column].Value;
                if (value == null) continue;
                if (!(value is string)) return false;
                string text = ((string)value).Trim();
                if (text.Length == 0) continue;
                if (ColumnNumber.IsMatch(text)) return false;
                texts++;
            }
            return texts >= 2;
        }

        private static bool IsColumnNumbers(XlsxWorksheet sheet, int row, List<int> columns)
        {
            // Blank cells are ignored, and any cell that is not a column number rejects the row. A
            // numeric cell 1.0 becomes "1" through Text and matches; 2.5 becomes "2.5" and does
            // not.
            int numbers = 0;
            foreach (int column in columns)
            {
                string text = Text(sheet.Cells[row, column].Value);
                if (text.Length == 0) continue;
                if (!ColumnNumber.IsMatch(text)) return false;
                numbers++;
            }
            return numbers >= 2;
        }

        private static string Text(object value)
        {
            if (value == null) return string.Empty;
            // Invariant formatting keeps the decimal separator a dot, so the regex checks do not
            // depend on the current culture.
            if (value is double) return ((double)value).ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }

        /// <summary>
        /// Normalises a cell for the table. Text is trimmed, and blank text becomes null so the
        /// row-emptiness test ignores it. Dates become ScriptDate, bools stay as they are, and
        /// every numeric type becomes double. Anything else becomes invariant text.
        /// </summary>
        private static object Value(object value)
        {
            if (value == null) return null;
            if (value is string)
            {
                string text = ((string)value).Trim();
                return text.Length > 0 ? text : null;
            }
            if (value is DateTime) return new ScriptDate((DateTime)value);
            if (value is bool) return value;
            if (value is double || value is int || value is long || value is decimal || value is float)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // =====================================================================
        // 4. Превръщането на таблица с „Описание/м-ка/к-во“ в дърво на сметка.
        // =====================================================================

        private enum Role { None, Number, Code, Name, Unit, Quantity }

        /// <summary>
        /// Checks run in a fixed order: quantity, unit, name, code, number. A header matching
        /// several patterns takes the first, so "Количество по ед. м" is Quantity and "№ по шифър"
        /// is Code.
        /// </summary>
        private static Role RoleOf(string header)
        {
            // Lower-cases the header, collapses runs of whitespace and trims dots and colons. For
            // example, "Ед.  м." becomes "ед. м" and matches Unit.
            string text = Regex.Replace((header ?? string.Empty).ToLowerInvariant(), @"\s+", " ").Trim().Trim('.', ':');
            if (text.Length == 0) return Role.None;

            if (text.Contains("к-во") || text.Contains("к–во") || text.Contains("кол-во")
                || text.Contains("количество") || text == "к.")
                return Role.Quantity;
            if (text.Contains("м-ка") || text.Contains("м–ка") || text.Contains("мярка")
                || text.Contains("ед.м") || text.Contains("ед. м") || text.Contains("мерна") || text == "единица")
                return Role.Unit;
            if (text.Contains("описание") || text.Contains("наименование") || (text.Contains("вид") && text.Contains("работ"))
                || text.Contains("смр") || text == "позиция")
                return Role.Name;
            if (text.Contains("шифър") || text.Contains("основание") || text == "код" || text.StartsWith("код ", StringComparison.Ordinal))
                return Role.Code;
            if (text.Contains("№") || text.StartsWith("номер", StringComparison.Ordinal) || text == "поз" || text == "п/н" || text == "n")
                return Role.Number;
            return Role.None;
        }

        /// <summary>
        /// Sheets are tried in workbook order. The first one with a Name column, a Unit or Quantity
        /// column, and at least one non-section line is returned, with its name written to
        /// sheetName. If no sheet qualifies, the method throws.
        /// </summary>
        public static List<StructureLine> ReadQuantityTable(string path, out string sheetName)
        {
            sheetName = null;

            foreach (ExcelSheetTable table in Read(path))
            {
                // Колоните се назначават по ФУНКЦИЯ, не по местоположение - номерът може да е
                // отляво или да липсва, или „шифърът“ да е след „Описание“.
                List<Role> roles = table.Columns.Select(RoleOf).ToList();
                // IndexOf takes the leftmost column with a role; any later column with the same
                // role is ignored.
                int name = roles.IndexOf(Role.Name);
                int unit = roles.IndexOf(Role.Unit);
                int quantity = roles.IndexOf(Role.Quantity);
                // A sheet without these columns is skipped and the next one is tried.
                if (name < 0 || (unit < 0 && quantity < 0)) continue;

                int number = roles.IndexOf(Role.Number);
                int code = roles.IndexOf(Role.Code);

                List<StructureLine> lines = new List<StructureLine>();
                foreach (object[] row in table.Rows)
                {
                    StructureLine line = new StructureLine();
                    line.Number = Cell(row, number);
                    // Without a code column, the number column also supplies the code.
                    line.Code = code >= 0 ? Cell(row, code) : Cell(row, number);
                    line.Name = Cell(row, name);
                    line.Unit = Cell(row, unit);
                    line.Note = string.Empty;

                    // A numeric cell is used directly. Text is parsed with
                    // ValueOps.TryParseNumber. Unparseable text goes into Note, which also stops
                    // the row from becoming a section.
                    object quantityValue = quantity >= 0 ? row[quantity] : null;
                    bool hasQuantity = false;
                    if (quantityValue is double)
                    {
                        line.Quantity = (double)quantityValue;
                        hasQuantity = true;
                    }
                    else if (quantityValue != null)
                    {
                        double value;
                        if (ValueOps.TryParseNumber(ValueOps.ToText(quantityValue), out value)) { line.Quantity = value; hasQuantity = true; }
                        else line.Note = ValueOps.ToText(quantityValue).Trim();
                    }

                    // A row without a name is dropped even if it has a quantity.
                    if (line.Name.Length == 0) continue;
                    string lower = line.Name.ToLowerInvariant();
                    // Total rows are skipped only when they have a unit; a total row without unit
                    // or quantity falls through and becomes a section.
                    if (line.Unit.Length > 0 && (lower.StartsWith("общо", StringComparison.Ordinal) || lower.StartsWith("всичко", StringComparison.Ordinal))) continue;   // „Общо по АК 2“, „Всичко ВОР“ - не вид работа

                    // Ред без мярка, без количество и без бележка е заглавен.
                    if (line.Unit.Length == 0 && !hasQuantity && line.Note.Length == 0)
                    {
                        line.IsSection = true;
                        // Depth of the section's own number: "2" gives 0, "2.3" gives 1, and an
                        // empty number gives 0.
                        line.Level = Depth(line.Number);
                    }

                    lines.Add(line);
                }

                // A sheet holding only section rows is rejected, and the search moves on to the
                // next sheet.
                if (lines.Any(l => !l.IsSection))
                {
                    // Must run after every section has its Level, because both passes use it to
                    // build the section stack.
                    PlaceByNumbers(lines);
                    sheetName = table.Name;
                    return lines;
                }
            }

            throw new ScriptFileException("в „" + Path.GetFileName(path) + "“ няма количествена сметка - търси се лист с колони „Описание“ (или „Наименование“) и „м-ка“ или „к-во“");
        }

        private static string Cell(object[] values, int index)
        {
            // An index of -1 marks an absent column and yields empty text, as does an empty cell.
            if (index < 0 || values[index] == null) return string.Empty;
            return ValueOps.ToText(values[index]).Trim();
        }

        /// <summary>
        /// Ако номерата на позициите продължават номерата на разделите (1.2 под 1),
        /// дълбочината на позициите се поставя по тях.
        /// </summary>
        private static void PlaceByNumbers(List<StructureLine> lines)
        {
            // Works in two passes. The first looks for an item whose number extends its innermost
            // section's number; if none is found, no Depth is changed. The second pass assigns
            // each dotted-numbered item a depth.
            bool changed = false;
            // stack[i] holds the number of the current section at level i.
            List<string> stack = new List<string>();

            foreach (StructureLine line in lines)
            {
                string number = (line.Number ?? string.Empty).Trim().TrimEnd('.');
                if (line.IsSection)
                {
                    // A section's Level is clipped to the stack size, so a gap in levels attaches
                    // it just under the current top. With stack ["1"], section "3.1.1" at Level 2
                    // gets level 1, giving ["1", "3.1.1"].
                    int level = Math.Min(line.Level, stack.Count);
                    while (stack.Count > level) stack.RemoveAt(stack.Count - 1);
                    stack.Add(number);
                    continue;
                }

                // Only the innermost section is compared, and only when its number is dotted.
                // Section "1" followed by item "1.2" sets changed.
                if (stack.Count > 0 && stack[stack.Count - 1].Length > 0 && DottedNumber.IsMatch(stack[stack.Count - 1]) && number.StartsWith(stack[stack.Count - 1] + ".", StringComparison.Ordinal))
                {
                    changed = true;
                    break;
                }
            }
            if (!changed) return;

            stack.Clear();
            foreach (StructureLine line in lines)
            {
                string number = (line.Number ?? string.Empty).Trim().TrimEnd('.');
                if (line.IsSection)
                {
                    int level = Math.Min(line.Level, stack.Count);
                    while (stack.Count > level) stack.RemoveAt(stack.Count - 1);
                    stack.Add(number);
                    continue;
                }
                // Items with an empty or non-dotted number, such as "А1", keep their Depth.
                if (!DottedNumber.IsMatch(number)) continue;

                // Depth is one more than the index of the deepest section whose number prefixes
                // the item's number, or 0 if none does. With stack ["1", "1.2"], item "1.2.5" gets
                // 2 and item "1.3" gets 1.
                int depth = 0;
                for (int i = stack.Count - 1; i >= 0; i--)
                {
                    if (stack[i].Length > 0 && number.StartsWith(stack[i] + ".", StringComparison.Ordinal)) { depth = i + 1; break; }
                }
                line.Depth = depth;
                while (stack.Count > depth) stack.RemoveAt(stack.Count - 1);
            }
        }

        private static int Depth(string number)
        {
            // Empty parts are removed, so "1.2.3." gives three parts and depth 2, and "" gives 0.
            string[] parts = (number ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return Math.Max(0, parts.Length - 1);
        }

        // =====================================================================
        // 5. Превръщане на цял файл.
        // =====================================================================

        public static ScriptRecord ToRecord(IEnumerable<ExcelSheetTable> sheets)
        {
            // Each sheet becomes a ScriptList stored in the root under the sheet name. Each row
            // becomes a record keyed by the table's unique column names.
            ScriptRecord root = new ScriptRecord();
            foreach (ExcelSheetTable sheet in sheets)
            {
                ScriptList list = new ScriptList { Columns = new List<string>(sheet.Columns) };
                foreach (object[] values in sheet.Rows)
                {
                    ScriptRecord row = new ScriptRecord();
                    for (int c = 0; c < sheet.Columns.Count; c++) row.Set(sheet.Columns[c], values[c]);
                    // The row is marked read-only only after all of its columns are set.
                    row.IsReadOnly = true;
                    list.Items.Add(row);
                }
                root.Set(sheet.Name, list);
            }
            return root;
        }
    }

    /// <summary>
    /// Преобразуване на сметки - един низ всяко.
    /// </summary>
    public sealed class FileConverter : IFileConverter
    {
        /// <summary>
        /// Each operation loads its source, builds a summary and returns a write delegate without
        /// touching the target. Write runs that delegate afterwards against a temporary path.
        /// </summary>
        public FileConversionOutcome Convert(FileConversionRequest request, System.Threading.CancellationToken cancellation)
        {
            if (request == null) throw new ArgumentNullException("request");
            ScriptFileReader.CheckProgramFolder(request.Source);
            ScriptFileReader.CheckProgramFolder(request.Target);
            if (!File.Exists(request.Source)) throw new ScriptFileException("файлът „" + request.Source + "“ не съществува");
            // Cancellation is checked before loading and again after loading and conversion, but
            // not during Write; once writing starts, it completes.
            cancellation.ThrowIfCancellationRequested();

            string summary;
            Action<string> write;
            switch (request.Operation)
            {
                case FileConversionOperation.EstimateFormat:
                {
                    EstimatingModel model = ScriptFileReader.LoadEstimate(request.Source);
                    // Lost adds text only when the target is .pe5.
                    summary = EstimateStructure.Describe(model) + Lost(model, request.Target);
                    write = Estimate(model, request.Target);
                    break;
                }
                case FileConversionOperation.EstimateExcel:
                {
                    EstimatingModel model = ScriptFileReader.LoadEstimate(request.Source);
                    // The sheet list is materialised once, so the count, the summary and the
                    // export all see the same sheets.
                    List<string> sheets = request.Sheets.ToList();
                    summary = EstimateStructure.Describe(model) + "; " + EstimateStructure.Plural(sheets.Count, "лист", "листа") + ": " + string.Join(", ", sheets.Select(FileConversions.SheetTitle));
                    write = delegate(string path) { ExportExcel(model, sheets, path); };
                    break;
                }
                case FileConversionOperation.EstimateQuantities:
                {
                    EstimatingModel model = ScriptFileReader.LoadEstimate(request.Source);
                    QuantitiesDocumentModel document = QuantitiesImporter.CreateEmpty();
                    document.Title = Title(model.InfoModel != null ? model.InfoModel.Title : null, request.Source);
                    document.Estimate = EstimateStructure.ToQuantities(model);
                    // The summary counts rows across all sections and the number of sections of
                    // the converted estimate.
                    summary = EstimateStructure.Plural(document.Estimate.Sections.Sum(x => x.Rows.Count), "ред", "реда") + " в " + EstimateStructure.Plural(document.Estimate.Sections.Count, "раздел", "раздела") + " - количествата са РЪЧНО „от сметката“, до заявките по чертежите";
                    write = delegate(string path) { File.WriteAllBytes(path, QuantitiesSerializer.ToBytes(document)); };
                    break;
                }
                case FileConversionOperation.EstimateSchedule:
                {
                    // Графикът е самостоятелен - без връзки към сметката.
                    EstimatingModel model = ScriptFileReader.LoadEstimate(request.Source);
                    SchedulingModel scheduling = StandaloneSchedule(model);
                    int tasks = 0;
                    // Only non-branch activities are counted as tasks.
                    scheduling.IterateActivities(delegate(ScheduleActivityModel activity) { if (!activity.IsBranch) tasks++; });
                    summary = EstimateStructure.Plural(tasks, "задача", "задачи");
                    write = delegate(string path) { File.WriteAllBytes(path, ScheduleDocumentSerializer.ToBytes(scheduling)); };
                    break;
                }
                case FileConversionOperation.QuantitiesEstimate:
                {
                    QuantitiesDocumentModel document = LoadQuantities(request.Source);
                    List<string> skipped = new List<string>();
                    // The builder fills skipped with rows it could not transfer, and Skipped
                    // reports them in the summary.
                    EstimatingModel model = EstimateStructure.Build(EstimateStructure.FromTransfer(EstimateTransferBuilder.Build(QuantityEstimateCalculator.Calculate(document), Path.GetFileName(request.Source), request.Source, skipped)), Title(document.Title, request.Source));
                    summary = EstimateStructure.Describe(model) + " без анализи" + Skipped(skipped);
                    write = Estimate(model, request.Target);
                    break;
                }
                case FileConversionOperation.QuantitiesExcel:
                {
                    QuantitiesDocumentModel document = LoadQuantities(request.Source);
                    string title = Title(document.Title, request.Source);
                    EstimateResult result = QuantityEstimateCalculator.Calculate(document);
                    // The bytes are produced before anything is written, so an export error
                    // surfaces before the target is touched; the delegate only writes them.
                    byte[] bytes = QuantitiesEstimateExcelExport.ToBytes(result, title);
                    summary = EstimateStructure.Plural(result.Sections.Sum(x => x.Rows.Count), "ред", "реда") + " в " + EstimateStructure.Plural(result.Sections.Count, "раздел", "раздела") + (result.ErrorCount > 0 ? "; " + EstimateStructure.Plural(result.ErrorCount, "грешка", "грешки") + " в заявките (виж листа „Изчисления“)" : string.Empty);
                    write = delegate(string path) { File.WriteAllBytes(path, bytes); };
                    break;
                }
                case FileConversionOperation.ExcelEstimate:
                {
                    string sheet;
                    // The sheet actually used comes back through the out parameter and is named in
                    // the summary.
                    EstimatingModel model = EstimateStructure.Build(ExcelTables.ReadQuantityTable(request.Source, out sheet), ScriptPaths.FileNameWithoutExtension(request.Source));
                    summary = EstimateStructure.Describe(model) + " без анализи, от листа „" + sheet + "“";
                    write = Estimate(model, request.Target);
                    break;
                }
                default:
                    throw new ScriptFileException("непознато преобразуване");
            }

            cancellation.ThrowIfCancellationRequested();
            // BackupPath is null when the target did not exist before.
            return new FileConversionOutcome { Summary = summary, BackupPath = Write(request.Target, write) };
        }

        /// <summary>
        /// <c>.pe5</c> се записва през PEImports (понижаване до модела на ПЕ5), останалото - както е.
        /// </summary>
        private static Action<string> Estimate(EstimatingModel model, string target)
        {
            // The delegate receives the temporary path, which keeps the target's extension (see
            // Write). Only a ".pe5" target gets the downgraded model.
            if (ScriptPaths.Extension(target) == ".pe5")
                return delegate(string path) { PECore.XMLSerializingService.SerializeObject<PEModel5.EstimatingModel>(PE7Downgrade.GetLegacyPE5(model), path); };
            return delegate(string path) { PECore.XMLSerializingService.SerializeObject<EstimatingModel>(model, path); };
        }

        private static string Lost(EstimatingModel model, string target)
        {
            // Names what the .pe5 model cannot hold. With acts and variants present, the text is
            // "; без актовете и вариантите (.pe5 ги няма)"; with all three, the first two are
            // joined by a comma.
            if (ScriptPaths.Extension(target) != ".pe5") return string.Empty;
            List<string> lost = new List<string>();
            if (model.Acting != null && model.Acting.Acts.Count > 0) lost.Add("актовете");
            if (model.Scheduling != null && model.Scheduling.HasUserData()) lost.Add("графика");
            if (model.Variants != null && model.Variants.Count > 0) lost.Add("вариантите");
            if (lost.Count == 0) return string.Empty;
            string names = lost.Count == 1 ? lost[0] : string.Join(", ", lost.Take(lost.Count - 1)) + " и " + lost[lost.Count - 1];
            return "; без " + names + " (.pe5 ги няма)";
        }

        /// <summary>
        /// Изнасяне на избраните листове в един файл.
        /// </summary>
        private static void ExportExcel(EstimatingModel model, IList<string> sheets, string path)
        {
            // All export models are created up front, and the finally block disposes every one of
            // them even if the export throws.
            ExcelExportModelBase[] exports = sheets.Select(CreateExport).ToArray();
            try
            {
                BulkExportHelper.ExportExcelModels(path, model, SelectionType.All, exports);
            }
            finally
            {
                foreach (ExcelExportModelBase export in exports) export.Dispose();
            }
        }

        private static ExcelExportModelBase CreateExport(string sheet)
        {
            // Any unrecognised sheet name falls back to the price table export.
            switch (sheet)
            {
                case "КС": return new QuantityTableExcelExportModel();
                case "АНАЛИЗИ": return new AnalysisTableExcelExportModel();
                case "АНАЛИЗИ С ФОРМУЛИ": return new AnalysisWithFormulasTableExcelExportModel();
                case "АНАЛИЗИ СЪКРАТЕНО": return new AnalysisInShortTableExcelExportModel();
                default: return new PriceTableExcelExportModel();
            }
        }

        /// <summary>
        /// Графикът на сметката като самостоятелен - копие без връзки към сметката.
        /// </summary>
        private static SchedulingModel StandaloneSchedule(EstimatingModel model)
        {
            // With no schedule or no activities, a new standalone schedule is built from the
            // estimate itself.
            if (model.Scheduling == null || model.Scheduling.Activities.Count == 0)
                return SchedulingFactory.CreateStandaloneFromEstimate(model);

            // The existing schedule is cloned, each top-level activity is detached from the
            // estimate, the copy is flagged standalone and then recalculated.
            SchedulingModel standalone = model.Scheduling.CloneThis();
            foreach (ScheduleActivityModel activity in standalone.Activities)
                SchedulingFactory.DetachFromEstimate(activity, null);
            standalone.IsStandalone = true;
            SchedulingCalculator.DeepUpdate(standalone, null);
            return standalone;
        }

        /// <summary>
        /// Зарежда количествената сметка; без попълнена проектосметка е грешка.
        /// </summary>
        private static QuantitiesDocumentModel LoadQuantities(string path)
        {
            QuantitiesDocumentModel document;
            try { document = QuantitiesSerializer.Load(path); }
            catch (Exception raw)
            {
                // A ScriptFileException is rethrown unchanged; any other failure is wrapped with
                // the file name.
                ScriptFileException exception = raw as ScriptFileException;
                if (exception != null) throw;
                throw new ScriptFileException("„" + Path.GetFileName(path) + "“ не може да се прочете като количества - " + raw.Message);
            }
            // A document that loads but has an empty estimate is also an error, because every
            // quantities conversion needs it.
            if (document.Estimate == null || document.Estimate.IsEmpty) throw new ScriptFileException("в „" + Path.GetFileName(path) + "“ няма проектосметка - табът „Сметка“ е празен");
            return document;
        }

        private static string Title(string title, string source)
        {
            // A blank or whitespace-only title falls back to the source file name without
            // extension; otherwise the title is trimmed.
            return string.IsNullOrWhiteSpace(title) ? ScriptPaths.FileNameWithoutExtension(source) : title.Trim();
        }

        private static string Skipped(IList<string> skipped)
        {
            if (skipped.Count == 0) return string.Empty;
            // At most three skipped rows are listed; with five, three are shown followed by "…".
            return "; не са прехвърлени " + EstimateStructure.Plural(skipped.Count, "ред", "реда") + " с грешка в заявката: " + string.Join("; ", skipped.Take(3)) + (skipped.Count > 3 ? "…" : string.Empty);
        }

        /// <summary>
        /// Записът е през временен файл, който после се копира върху целта; съществуващият
        /// файл се пази като резервно копие (target + ".bak").
        /// </summary>
        private static string Write(string target, Action<string> write)
        {
            string folder = Path.GetDirectoryName(target);
            // The target folder is created if missing, so the final copy cannot fail on a missing
            // directory.
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) Directory.CreateDirectory(folder);

            // The file name is unique and sits in the system temp folder; it keeps the target's
            // extension because the .pe5 choice and the writers may depend on it.
            string temporary = Path.Combine(Path.GetTempPath(), "PE7-" + Guid.NewGuid().ToString("N") + Path.GetExtension(target));
            try
            {
                write(temporary);
                FileInfo produced = new FileInfo(temporary);
                // A missing or zero-length result counts as failure before the target is touched,
                // so the old file survives.
                if (!produced.Exists || produced.Length == 0) throw new ScriptFileException("„" + Path.GetFileName(target) + "“ не беше създаден");

                string backup = null;
                try
                {
                    if (File.Exists(target))
                    {
                        backup = BackupPath(target);
                        // Backup uses overwrite false on a name that BackupPath checked was free.
                        // If the copy fails, the target is left unchanged.
                        File.Copy(target, backup, false);
                    }
                    // Only after a successful backup is the temporary file copied over the target.
                    File.Copy(temporary, target, true);
                }
                catch (IOException exception)
                {
                    throw new ScriptFileException("„" + Path.GetFileName(target) + "“ не може да се запише - отворен ли е в друга програма? (" + exception.Message + ")");
                }
                catch (UnauthorizedAccessException)
                {
                    throw new ScriptFileException("няма право за запис в „" + target + "“");
                }
                return backup;
            }
            finally
            {
                // The temporary file is deleted on every path. A failed delete is only logged, so
                // it neither masks the original exception nor replaces the result.
                try { File.Delete(temporary); }
                catch (Exception exception) { ErrorTrace.Info("ПЕ Скрипт: временният файл не се изтри - " + exception.Message); }
            }
        }

        public static string BackupPath(string target)
        {
            // For "a.xlsx" the result is "a.xlsx.bak", then "a.xlsx.2.bak", "a.xlsx.3.bak" and so
            // on; an existing backup is never chosen.
            string path = target + ".bak";
            int n = 2;
            while (File.Exists(path)) { path = target + "." + n.ToString(CultureInfo.InvariantCulture) + ".bak"; n++; }
            return path;
        }
    }
}
