/*
 * Models and exporters for quantity takeoff: observable row models, saved tool templates, a CSV
 * writer for drawing markups and a two-sheet estimate workbook. The row models share one base
 * class that holds the measure fields and a case-insensitive bag of custom column values, which
 * WPF bindings reach through the indexer. Tool templates are XML-serialized, and their computed
 * menu captions are refreshed whenever a field they depend on changes. The CSV export filters and
 * orders markups, then writes one text line per markup and prepends a UTF-8 byte-order mark. The
 * workbook export takes an already computed EstimateResult and writes a printable estimate sheet
 * plus a calculation sheet that traces each quantity back to its query, rounding and
 * contributions.
 */
namespace EldaDor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;
    using SysaRio;

    /// <summary>
    /// Shared measure columns for report rows; every setter goes through Set, so the change
    /// notifications from QuantitiesObservable fire for each named property.
    /// </summary>
    public abstract class ReportRowBase : QuantitiesObservable
    {
        /// <summary>
        /// Custom column values keyed case-insensitively, so "Note" and "NOTE" address the same
        /// cell; only the indexer reads or writes this dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _customValues =
                                    new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private double _quantity;
        private double _length;
        private double _area;
        private double _volume;
        private double _framing;
        private string _unit = string.Empty;
        private int _markupCount;

        public string Unit
        {
            get { return _unit; }
            set { Set(ref _unit, value, "Unit"); }
        }

        public double Quantity
        {
            get { return _quantity; }
            set { Set(ref _quantity, value, "Quantity"); }
        }

        public double Length
        {
            get { return _length; }
            set { Set(ref _length, value, "Length"); }
        }

        public double Area
        {
            get { return _area; }
            set { Set(ref _area, value, "Area"); }
        }

        public double Volume
        {
            get { return _volume; }
            set { Set(ref _volume, value, "Volume"); }
        }

        public double Framing
        {
            get { return _framing; }
            set { Set(ref _framing, value, "Framing"); }
        }

        public int MarkupCount
        {
            get { return _markupCount; }
            set { Set(ref _markupCount, value, "MarkupCount"); }
        }

        /// <summary>
        /// The indexer never returns null: a null key or an unknown key yields an empty string,
        /// which lets bindings and exports treat missing custom columns as blank cells.
        /// </summary>
        public string this[string columnKey]
        {
            get
            {
                string value;
                return columnKey != null && _customValues.TryGetValue(columnKey, out value) ? value : string.Empty;
            }
            set
            {
                // A null key cannot be stored in the dictionary, so the write is silently dropped.
                if (columnKey == null)
                    return;

                // A null value is stored as empty, so reads stay consistent with the missing-key
                // case.
                _customValues[columnKey] = value ?? string.Empty;
                // "Item[]" is the WPF name that refreshes every indexer binding at once; it is
                // raised on every write, even when the stored value is unchanged.
                Raise("Item[]");
            }
        }
    }

    /// <summary>
    /// Row model that adds page, markup type, subject, drawing name and size to the shared measure
    /// columns.
    /// </summary>
    public class QuantitySummaryRowModel : ReportRowBase
    {
        private int _pageNumber;
        private MarkupType _type;
        private string _subject = string.Empty;
        private string _drawingName = string.Empty;
        private double _height;
        private double _width;

        public int PageNumber
        {
            get { return _pageNumber; }
            set { Set(ref _pageNumber, value, "PageNumber"); }
        }

        public MarkupType Type
        {
            get { return _type; }
            set { Set(ref _type, value, "Type"); }
        }

        public string Subject
        {
            get { return _subject; }
            set { Set(ref _subject, value, "Subject"); }
        }

        public string DrawingName
        {
            get { return _drawingName; }
            set { Set(ref _drawingName, value, "DrawingName"); }
        }

        public double Height
        {
            get { return _height; }
            set { Set(ref _height, value, "Height"); }
        }

        public double Width
        {
            get { return _width; }
            set { Set(ref _width, value, "Width"); }
        }
    }

    /// <summary>
    /// Row model that adds a grouping value and a type label, both as strings, to the shared
    /// measure columns.
    /// </summary>
    public class ReportRowModel : ReportRowBase
    {
        private string _groupValue = string.Empty;
        private string _typeLabel = string.Empty;

        public string GroupValue
        {
            get { return _groupValue; }
            set { Set(ref _groupValue, value, "GroupValue"); }
        }

        public string TypeLabel
        {
            get { return _typeLabel; }
            set { Set(ref _typeLabel, value, "TypeLabel"); }
        }
    }

    /// <summary>
    /// Reusable takeoff tool settings persisted with XmlSerializer: scalar settings are XML
    /// attributes, while Notes, Slope and Style are written as child elements.
    /// </summary>
    public class ToolTemplateModel : QuantitiesObservable
    {
        /// <summary>
        /// Each new instance gets a fresh identity; deserialization overwrites it with the stored
        /// Id attribute.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private string _name = string.Empty;
        private TakeoffToolType _toolType = TakeoffToolType.Length;
        private string _notes = string.Empty;
        private double _height;
        private double _width;
        private double _step;
        private SeriesDirection _direction;
        private MarkupMaterial _material;
        private string _profile = string.Empty;
        private string _grade = string.Empty;
        private string _mark = string.Empty;
        private double _density;
        private MarkupSlopeModel _slope;
        private MarkupStyleModel _style = new MarkupStyleModel();
        private string _shortcutText = string.Empty;

        /// <summary>
        /// The initial style is subscribed here because the Style setter only hooks styles assigned
        /// later.
        /// </summary>
        public ToolTemplateModel()
        {
            HookStyle(_style);
        }

        [XmlAttribute]
        public Guid Id
        {
            get { return _id; }
            set { Set(ref _id, value, "Id"); }
        }

        /// <summary>
        /// Name, ToolType and ShortcutText feed MenuHeader and DeleteMenuHeader, so their setters
        /// raise those computed properties, but only when Set reports an actual change.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set
            {
                if (Set(ref _name, value, "Name"))
                    RaisePresentationProperties();
            }
        }

        [XmlAttribute]
        public TakeoffToolType ToolType
        {
            get { return _toolType; }
            set
            {
                if (Set(ref _toolType, value, "ToolType"))
                    RaisePresentationProperties();
            }
        }

        public string Notes
        {
            get { return _notes; }
            set { Set(ref _notes, value, "Notes"); }
        }

        [XmlAttribute]
        public double Height
        {
            get { return _height; }
            set { Set(ref _height, value, "Height"); }
        }

        [XmlAttribute]
        public double Width
        {
            get { return _width; }
            set { Set(ref _width, value, "Width"); }
        }

        /// <summary>
        /// With DefaultValue, XmlSerializer omits the attribute when the value equals the default,
        /// and a missing attribute leaves the field at its initializer.
        /// </summary>
        [XmlAttribute, DefaultValue(0.0d)]
        public double Step
        {
            get { return _step; }
            set { Set(ref _step, value, "Step"); }
        }

        [XmlAttribute, DefaultValue(SeriesDirection.Across)]
        public SeriesDirection Direction
        {
            get { return _direction; }
            set { Set(ref _direction, value, "Direction"); }
        }

        [XmlAttribute, DefaultValue(MarkupMaterial.None)]
        public MarkupMaterial Material
        {
            get { return _material; }
            set { Set(ref _material, value, "Material"); }
        }

        /// <summary>
        /// Null is coerced to empty here, so a null assignment equals the DefaultValue("") and the
        /// attribute is omitted instead of being written.
        /// </summary>
        [XmlAttribute, DefaultValue("")]
        public string Profile
        {
            get { return _profile; }
            set { Set(ref _profile, value ?? string.Empty, "Profile"); }
        }

        [XmlAttribute, DefaultValue("")]
        public string Grade
        {
            get { return _grade; }
            set { Set(ref _grade, value ?? string.Empty, "Grade"); }
        }

        [XmlAttribute, DefaultValue("")]
        public string Mark
        {
            get { return _mark; }
            set { Set(ref _mark, value ?? string.Empty, "Mark"); }
        }

        [XmlAttribute, DefaultValue(0.0)]
        public double Density
        {
            get { return _density; }
            set { Set(ref _density, value, "Density"); }
        }

        public MarkupSlopeModel Slope
        {
            get { return _slope; }
            set { Set(ref _slope, value, "Slope"); }
        }

        /// <summary>
        /// Style is never null: assigning null installs a fresh MarkupStyleModel, and the change
        /// handler moves from the old instance to the new one.
        /// </summary>
        public MarkupStyleModel Style
        {
            get { return _style; }
            set
            {
                // The old reference is captured before Set replaces the field, because afterwards
                // it could no longer be unsubscribed.
                var oldStyle = _style;
                if (Set(ref _style, value ?? new MarkupStyleModel(), "Style"))
                {
                    // Unsubscribing keeps a discarded style from raising "Style" on this template
                    // after it has been replaced.
                    oldStyle.PropertyChanged -= Style_PropertyChanged;
                    HookStyle(_style);
                }
            }
        }

        /// <summary>
        /// ShortcutText is not persisted with the template, so it must be assigned again after
        /// loading.
        /// </summary>
        [XmlIgnore]
        public string ShortcutText
        {
            get { return _shortcutText; }
            set
            {
                if (Set(ref _shortcutText, value, "ShortcutText"))
                    RaisePresentationProperties();
            }
        }

        /// <summary>
        /// Caption for the tool menu. With shortcut "Ctrl+1" and name "Стена" it reads "Ctrl+1
        /// Стена [x]", with two spaces before the name, where x is QuantitiesText.Describe of the
        /// tool type; with a blank shortcut it reads "Стена [x]".
        /// </summary>
        [XmlIgnore]
        public string MenuHeader
        {
            get
            {
                return string.IsNullOrWhiteSpace(_shortcutText)
                    ? string.Format("{0} [{1}]", _name, QuantitiesText.Describe(_toolType))
                    : string.Format("{0}  {1} [{2}]",
                                    _shortcutText,
                                    _name,
                                    QuantitiesText.Describe(_toolType));
            }
        }

        /// <summary>
        /// Caption for the delete menu: "Стена (Ctrl+1)" with a shortcut, or just the name when the
        /// shortcut is blank or whitespace.
        /// </summary>
        [XmlIgnore]
        public string DeleteMenuHeader
        {
            get
            {
                return string.IsNullOrWhiteSpace(_shortcutText)
                    ? _name
                    : string.Format("{0} ({1})", _name, _shortcutText);
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a style that is hooked twice from firing the
        /// handler twice.
        /// </summary>
        private void HookStyle(MarkupStyleModel style)
        {
            style.PropertyChanged -= Style_PropertyChanged;
            style.PropertyChanged += Style_PropertyChanged;
        }

        /// <summary>
        /// Any change inside the nested style is reported as a change of Style itself, so bindings
        /// and listeners that watch only this template see style edits.
        /// </summary>
        private void Style_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Raise("Style");
        }

        private void RaisePresentationProperties()
        {
            Raise("MenuHeader");
            Raise("DeleteMenuHeader");
        }
    }
}

namespace EldaDor
{
    // Deterministic UTF-8 CSV export for takeoff rows
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Builds a CSV file as bytes: a header line, then one line per reportable markup. The
    /// delimiter and number formatting follow the given culture.
    /// </summary>
    public static class QuantitiesCsvExport
    {
        /// <summary>
        /// Fixed columns. The per-markup field list in ToBytes must keep these 21 entries in the
        /// same order, and visible custom columns are appended after them.
        /// </summary>
        private static readonly string[] Headers =
        {
            "Стр.", "Вид", "Предмет", "Чертеж", "Количество", "Мярка", "Височина", "Ширина",
            "Наклон", "К наклон", "Дължина", "Площ", "Обем", "Обрамчване", "Материал",
            "Стъпка", "Профил", "Клас", "Марка", "Запис", "Бележки"
        };

        /// <summary>
        /// Keeps only the markups that QuantitiesReports.ReportableMarkups passes, then sorts them
        /// by page, then markup type, then subject. LINQ ordering is stable, so ties keep their
        /// input order; ToBytes uses this order for its rows.
        /// </summary>
        public static List<MarkupModel> OrderRows(IEnumerable<MarkupModel> markups)
        {
            return QuantitiesReports.ReportableMarkups(markups)
                                    .OrderBy(x => x.PageNumber)
                                    .ThenBy(x => x.Type)
                                    .ThenBy(x => x.Subject)
                                    .ToList();
        }

        public static byte[] ToBytes(IEnumerable<MarkupModel> markups,
                                     IList<CustomColumnModel> customColumns,
                                     CultureInfo culture)
        {
            // Without a culture the current one is used, which decides both the delimiter and the
            // decimal separator.
            culture = culture ?? CultureInfo.CurrentCulture;
            // The list separator is taken from the culture, so for a culture that formats decimals
            // with a comma and separates lists with ";", numbers such as "1,25" need no quoting.
            var delimiter = culture.TextInfo.ListSeparator;
            if (string.IsNullOrEmpty(delimiter))
                delimiter = ",";

            // Only visible custom columns are exported, in list order; a null list gives no extra
            // columns.
            var visibleCustomColumns = customColumns == null
                ? new List<CustomColumnModel>()
                : customColumns.Where(x => x.IsVisible).ToList();

            var builder = new StringBuilder();
            var headers = Headers.Concat(visibleCustomColumns.Select(x => x.Header));
            // Header cells pass through the same quoting as data cells, since column headers can
            // contain the delimiter.
            builder.AppendLine(string.Join(delimiter, headers.Select(x => Escape(x, delimiter))));

            foreach (var markup in OrderRows(markups))
            {
                // One entry per fixed header, in the same order. Slope columns are blank when
                // there is no slope, framing is blank unless it is positive, material is blank for
                // None, and step is written only for Series markups.
                var fields = new List<string>
                {
                    markup.PageNumber.ToString(culture),
                    QuantitiesText.Describe(markup.Type),
                    markup.Subject ?? string.Empty,
                    markup.DrawingName ?? string.Empty,
                    FormatValue(markup.Quantity, culture),
                    markup.Unit ?? string.Empty,
                    FormatValue(markup.Height, culture),
                    FormatValue(markup.Width, culture),
                    markup.Slope != null ? markup.Slope.ToDisplayString(culture) : string.Empty,
                    markup.Slope != null ? FormatValue(markup.SlopeFactor, culture) : string.Empty,
                    FormatValue(markup.Measurement.Length, culture),
                    FormatValue(markup.Measurement.Area, culture),
                    FormatValue(markup.Measurement.Volume, culture),
                    markup.Measurement.Framing > 0
                        ? FormatValue(markup.Measurement.Framing, culture)
                        : string.Empty,
                    markup.Material != MarkupMaterial.None
                        ? QuantitiesText.Describe(markup.Material)
                        : string.Empty,
                    markup.Type == MarkupType.Series
                        ? FormatValue(markup.Step, culture)
                        : string.Empty,
                    markup.Profile ?? string.Empty,
                    markup.Grade ?? string.Empty,
                    markup.Mark ?? string.Empty,
                    markup.Text ?? string.Empty,
                    markup.Notes ?? string.Empty
                };

                // Custom cells are read through the markup indexer with each column key, after the
                // fixed fields, matching the header order.
                foreach (var column in visibleCustomColumns)
                    fields.Add(markup[column.Key]);

                builder.AppendLine(
                    string.Join(delimiter, fields.Select(x => Escape(x, delimiter))));
            }

            // GetBytes does not emit the byte-order mark, so the preamble EF BB BF is copied in
            // front of the encoded text by hand, letting spreadsheet programs detect UTF-8 and
            // show the Cyrillic headers correctly.
            var encoding = new UTF8Encoding(true);
            var preamble = encoding.GetPreamble();
            var content = encoding.GetBytes(builder.ToString());
            var result = new byte[preamble.Length + content.Length];
            Buffer.BlockCopy(preamble, 0, result, 0, preamble.Length);
            Buffer.BlockCopy(content, 0, result, preamble.Length, content.Length);
            return result;
        }

        private static string FormatValue(double value, CultureInfo culture)
        {
            // Rounds to four decimals before culture formatting: 1.234567 becomes 1.2346, shown as
            // "1,2346" in a culture that uses a decimal comma.
            return Math.Round(value, 4).ToString(culture);
        }

        /// <summary>
        /// A value is wrapped in quotes when it contains the delimiter, a quote or a line break,
        /// and inner quotes are doubled. With ";" as delimiter, a;b becomes "a;b" and 5"x becomes
        /// "5""x"; other values pass through unchanged, and null becomes empty.
        /// </summary>
        private static string Escape(string value, string delimiter)
        {
            value = value ?? string.Empty;
            return value.Contains(delimiter) || value.Contains("\"") ||
                   value.Contains("\n") || value.Contains("\r")
                ? "\"" + value.Replace("\"", "\"\"") + "\""
                : value;
        }
    }
}
namespace EldaDor
{
    // Formal estimate and calculation workbooks
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using QualeTo;

    /// <summary>
    /// Writes an EstimateResult to an xlsx package with two sheets: a printable estimate and a
    /// calculation trace.
    /// </summary>
    public static class QuantitiesEstimateExcelExport
    {
        private const string Font = "Courier New";
        private const int FontSize = 8;
        /// <summary>
        /// Palette index passed to Fill for the header and section rows of the estimate sheet.
        /// </summary>
        private const int BranchColor = 22;
        /// <summary>
        /// Public sheet names; EstimateSheetName also serves as the workbook title when no object
        /// title is given.
        /// </summary>
        public const string EstimateSheetName = "Количествена сметка";
        public const string CalculationSheetName = "Изчисления";

        /// <summary>
        /// Calculation sheet columns 1 to 9. WriteCalculation fills cells by these positions, so
        /// reordering the headers requires changing the column indexes there as well.
        /// </summary>
        private static readonly string[] CalculationHeaders =
        {
            "Код", "Наименование / хванат ред", "м-ка", "Заявка", "Хванати",
            "Преди закръгляне", "Знаци", "Количество", "Бележка"
        };

        /// <summary>
        /// Writes the estimate sheet first, then the calculation sheet, and returns the package
        /// bytes. A null result throws ArgumentNullException.
        /// </summary>
        public static byte[] ToBytes(EstimateResult result, string title)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            // A null or whitespace title becomes empty, and later steps test Length > 0 to skip
            // the object line and the left page header.
            title = string.IsNullOrWhiteSpace(title) ? string.Empty : title.Trim();
            // The package is disposed when the block ends, after its bytes have been taken.
            using (var package = new XlsxPackage())
            {
                WriteEstimate(
                    package.Workbook.Worksheets.Add(EstimateSheetName), result, title);
                WriteCalculations(
                    package.Workbook.Worksheets.Add(CalculationSheetName), result);
                package.Workbook.Properties.Title = title.Length > 0
                    ? "Количествена сметка - " + title
                    : EstimateSheetName;
                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Excel number format for a given number of decimals: 0 or less gives "# ##0", 2 gives "#
        /// ##0.00", and anything above 6 is capped at six zeros.
        /// </summary>
        public static string NumberFormat(int decimals)
        {
            return decimals <= 0
                ? "# ##0"
                : "# ##0." + new string('0', Math.Min(decimals, 6));
        }

        /// <summary>
        /// Lays out the estimate sheet. Row 2 holds the heading, row 3 the optional object line,
        /// row 5 the column headers, row 6 the column numbers [1] to [4], and row 7 stays blank
        /// before the first section.
        /// </summary>
        private static void WriteEstimate(
            XlsxWorksheet sheet, EstimateResult result, string title)
        {
            SetPageSetup(sheet, title);
            var row = 2;
            sheet.Cells[row, 2].Value = "КОЛИЧЕСТВЕНА СМЕТКА";
            sheet.Cells[row, 2].Style.Font.Bold = true;
            sheet.Cells[row, 2].Style.Font.Size = 18;
            sheet.Cells[row, 2].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            row++;
            if (title.Length > 0)
            {
                sheet.Cells[row, 2].Value = "Обект: " + title;
                sheet.Cells[row, 2].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
                sheet.Cells[row, 2].Style.WrapText = true;
            }
            // Skips a row so the column headers land on row 5 whether or not the object line was
            // written.
            row += 2;

            var headers = new[] { "Номер", "Описание", "м-ка", "к-во" };
            for (var column = 1; column <= 4; column++)
            {
                sheet.Cells[row, column].Value = headers[column - 1];
                sheet.Cells[row, column].Style.Font.Bold = true;
                Fill(sheet.Cells[row, column]);
            }
            // Headers are left-aligned in columns 1 and 2 and centred in column 4; column 3 gets
            // centred alignment from its column style below.
            sheet.Cells[row, 1, row, 2].Style.HorizontalAlignment =
                XlsxHorizontalAlignment.Left;
            sheet.Cells[row, 4].Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;
            row++;

            for (var column = 1; column <= 4; column++)
            {
                sheet.Cells[row, column].Value = string.Format(
                    CultureInfo.InvariantCulture, "[{0}]", column);
                sheet.Cells[row, column].Style.HorizontalAlignment =
                    XlsxHorizontalAlignment.Center;
                sheet.Cells[row, column].Style.Font.Size = 7;
            }
            row++;

            sheet.Column(1).Width = 12;
            sheet.Column(2).Width = 62;
            sheet.Column(3).Width = 5;
            sheet.Column(4).Width = 10.43;
            sheet.Column(3).Style.HorizontalAlignment = XlsxHorizontalAlignment.Center;

            // Each section starts with a blank row, then its shaded name row, then its leaf lines,
            // then one bold "Общо" row per total with a thin top border.
            foreach (var section in result.Sections)
            {
                row++;
                sheet.Cells[row, 2].Value = section.Name;
                sheet.Cells[row, 2].Style.Font.Bold = true;
                sheet.Cells[row, 2].Style.WrapText = true;
                for (var column = 1; column <= 4; column++)
                    Fill(sheet.Cells[row, column]);
                row++;

                // Leaves flattens grouped rows, so this sheet shows only the child lines of each
                // group, while the calculation sheet shows both levels.
                foreach (var line in Leaves(section))
                    row = WriteLine(sheet, row, line);

                foreach (var total in section.Totals)
                {
                    sheet.Cells[row, 2].Value = "Общо";
                    sheet.Cells[row, 2].Style.HorizontalAlignment =
                        XlsxHorizontalAlignment.Right;
                    sheet.Cells[row, 3].Value = total.Unit;
                    sheet.Cells[row, 4].Value = total.Quantity;
                    sheet.Cells[row, 4].Style.Numberformat.Format =
                        NumberFormat(total.Decimals);
                    sheet.Cells[row, 2, row, 4].Style.Font.Bold = true;
                    sheet.Cells[row, 2, row, 4].Style.Border.Top.Style =
                        XlsxBorderStyle.Thin;
                    row++;
                }
            }

            // After three blank rows a signature block follows: each label has a dotted line on
            // the row below in column 2, and one blank row separates the two labels.
            row += 3;
            sheet.Cells[row++, 1].Value = "Възложител:";
            sheet.Cells[row++, 2].Value = "/.............................../";
            row++;
            sheet.Cells[row++, 1].Value = "Изпълнител:";
            sheet.Cells[row, 2].Value = "/.............................../";
        }

        /// <summary>
        /// Writes one estimate line and returns the next free row. ByExecution rows show the text
        /// "по ВП" instead of a number even when a quantity exists, and other rows with no quantity
        /// leave column 4 empty.
        /// </summary>
        private static int WriteLine(XlsxWorksheet sheet, int row, EstimateRowResult line)
        {
            sheet.Cells[row, 1].Value = line.Code;
            sheet.Cells[row, 2].Value = line.Name;
            sheet.Cells[row, 3].Value = line.Unit;
            if (line.Kind == EstimateRowKind.ByExecution)
            {
                sheet.Cells[row, 4].Value = "по ВП";
                sheet.Cells[row, 4].Style.HorizontalAlignment =
                    XlsxHorizontalAlignment.Right;
            }
            else if (line.Quantity.HasValue)
            {
                sheet.Cells[row, 4].Value = line.Quantity.Value;
                sheet.Cells[row, 4].Style.Numberformat.Format =
                    NumberFormat(line.Decimals);
            }

            // Lines get a fixed height, top alignment and wrapped names so that long descriptions
            // stay readable in print.
            sheet.Row(row).Height = 21;
            sheet.Cells[row, 1, row, 4].Style.VerticalAlignment =
                XlsxVerticalAlignment.Top;
            sheet.Cells[row, 2].Style.WrapText = true;
            return row + 1;
        }

        /// <summary>
        /// Yields each row of the section, but replaces a grouped row with its children. A grouped
        /// row that has an error is yielded itself, so the error is not hidden behind its children.
        /// </summary>
        private static IEnumerable<EstimateRowResult> Leaves(EstimateSectionResult section)
        {
            foreach (var line in section.Rows)
            {
                if (line.IsGrouped && !line.HasError)
                {
                    foreach (var child in line.Children)
                        yield return child;
                }
                else
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Sets Courier New 8 as the sheet-wide default font, landscape A4 paper, the margins and
        /// the page headers and footers.
        /// </summary>
        private static void SetPageSetup(XlsxWorksheet sheet, string title)
        {
            sheet.Cells.Style.Font.Name = Font;
            sheet.Cells.Style.Font.Size = FontSize;
            sheet.PrinterSettings.PaperSize = XlsxPaperSize.A4;
            sheet.PrinterSettings.Orientation = XlsxOrientation.Landscape;
            sheet.PrinterSettings.HeaderMargin = 0.39M;
            sheet.PrinterSettings.FooterMargin = 0.39M;
            sheet.PrinterSettings.TopMargin = 0.75M;
            sheet.PrinterSettings.BottomMargin = 0.78M;
            sheet.PrinterSettings.LeftMargin = 0.78M;
            sheet.PrinterSettings.RightMargin = 0.39M;
            // The object title goes into the left header only when it is non-empty, upper-cased
            // with the current culture.
            if (title.Length > 0)
                sheet.HeaderFooter.OddHeader.LeftAlignedText = HeaderText(
                    "&BОбект:&B\n" + title.ToUpper(CultureInfo.CurrentCulture));
            // In header and footer text, &B toggles bold, &P is the current page and &N the page
            // count, so the footer reads "Стр. 1 от 3" on the first of three pages.
            sheet.HeaderFooter.OddHeader.RightAlignedText =
                HeaderText("&BПриложение:&B\nКОЛИЧЕСТВЕНА СМЕТКА");
            sheet.HeaderFooter.OddFooter.RightAlignedText = HeaderText("Стр. &P от &N");
        }

        /// <summary>
        /// Prefixes the standard header font and size codes: "x" becomes &amp;"Courier New"&amp;8
        /// x, so headers match the cell font.
        /// </summary>
        private static string HeaderText(string text)
        {
            return string.Format(
                CultureInfo.InvariantCulture, "&\"{0}\"&{1} {2}", Font, FontSize, text);
        }

        private static void Fill(XlsxRange range)
        {
            range.Style.Fill.PatternType = XlsxFillStyle.Solid;
            range.Style.Fill.BackgroundColor.Indexed = BranchColor;
        }

        /// <summary>
        /// Lays out the calculation sheet: a shaded header row, then for each section a grey name
        /// row, every row followed by its children, the totals in column 8 and one blank row. A
        /// list of checks comes last when there are any.
        /// </summary>
        private static void WriteCalculations(
            XlsxWorksheet sheet, EstimateResult result)
        {
            for (var column = 0; column < CalculationHeaders.Length; column++)
                sheet.Cells[1, column + 1].Value = CalculationHeaders[column];
            using (var range = sheet.Cells[1, 1, 1, CalculationHeaders.Length])
            {
                range.Style.Font.Bold = true;
                range.Style.Fill.PatternType = XlsxFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(
                    Color.FromArgb(232, 238, 247));
                range.Style.Border.Bottom.Style = XlsxBorderStyle.Thin;
            }

            var row = 2;
            foreach (var section in result.Sections)
            {
                sheet.Cells[row, 2].Value = section.Name;
                sheet.Cells[row, 1, row, CalculationHeaders.Length].Style.Font.Bold = true;
                sheet.Cells[row, 1, row, CalculationHeaders.Length].Style.Fill.PatternType =
                    XlsxFillStyle.Solid;
                sheet.Cells[row, 1, row, CalculationHeaders.Length]
                    .Style.Fill.BackgroundColor.SetColor(
                        Color.FromArgb(242, 242, 242));
                row++;

                // Unlike the estimate sheet, every row is written even when it is grouped, and
                // each one is followed by its children; isModelRow tells WriteCalculation which
                // level it is writing.
                foreach (var line in section.Rows)
                {
                    row = WriteCalculation(sheet, row, line, true);
                    foreach (var child in line.Children)
                        row = WriteCalculation(sheet, row, child, false);
                }
                foreach (var total in section.Totals)
                {
                    sheet.Cells[row, 2].Value = "Общо";
                    sheet.Cells[row, 3].Value = total.Unit;
                    sheet.Cells[row, 8].Value = total.Quantity;
                    sheet.Cells[row, 8].Style.Numberformat.Format =
                        NumberFormat(total.Decimals);
                    sheet.Cells[row, 2, row, 8].Style.Font.Bold = true;
                    row++;
                }
                // One blank row separates each section from the next.
                row++;
            }

            // Checks are listed after all sections. Error severity is labelled "Грешка" in red,
            // and any other severity is labelled "Предупреждение" in amber.
            if (result.Checks.Count > 0)
            {
                sheet.Cells[row, 2].Value = "Проверки";
                sheet.Cells[row, 2].Style.Font.Bold = true;
                row++;
                foreach (var check in result.Checks)
                {
                    sheet.Cells[row, 1].Value = check.Severity ==
                        EstimateCheckSeverity.Error ? "Грешка" : "Предупреждение";
                    sheet.Cells[row, 2].Value = check.Message;
                    sheet.Cells[row, 1].Style.Font.Color.SetColor(
                        check.Severity == EstimateCheckSeverity.Error
                            ? Color.FromArgb(185, 28, 28)
                            : Color.FromArgb(161, 98, 7));
                    row++;
                }
            }

            // Freezing at row 2 keeps the header row visible while scrolling.
            sheet.View.FreezePanes(2, 1);
            sheet.Column(1).Width = 10;
            sheet.Column(2).Width = 60;
            sheet.Column(3).Width = 8;
            sheet.Column(4).Width = 60;
            sheet.Column(5).Width = 10;
            sheet.Column(6).Width = 16;
            sheet.Column(7).Width = 10;
            sheet.Column(8).Width = 14;
            sheet.Column(9).Width = 40;
            // Name and query columns wrap from row 2 through the last written row; Math.Max keeps
            // the range valid.
            sheet.Cells[2, 2, Math.Max(2, row), 2].Style.WrapText = true;
            sheet.Cells[2, 4, Math.Max(2, row), 4].Style.WrapText = true;
        }

        /// <summary>
        /// Writes one row of the calculation trace plus its contribution lines and returns the next
        /// free row. isModelRow is true for top-level rows, which also show their query and note.
        /// </summary>
        private static int WriteCalculation(
            XlsxWorksheet sheet, int row, EstimateRowResult line, bool isModelRow)
        {
            sheet.Cells[row, 1].Value = line.Code;
            sheet.Cells[row, 2].Value = line.Name;
            sheet.Cells[row, 3].Value = line.Unit;
            if (isModelRow && line.Row != null)
                sheet.Cells[row, 4].Value = line.Row.Query;
            // The caught-markup count and the raw quantity before rounding are written only for a
            // query row that has no error and a non-blank query; manual rows show the raw quantity
            // without a count.
            if (line.Kind == EstimateRowKind.Query && !line.HasError &&
                line.Row != null && line.Row.Query.Trim().Length > 0)
            {
                sheet.Cells[row, 5].Value = line.Markups.Count;
                sheet.Cells[row, 6].Value = line.RawQuantity;
                sheet.Cells[row, 6].Style.Numberformat.Format = "#,##0.0000";
            }
            if (line.Kind == EstimateRowKind.Manual)
            {
                sheet.Cells[row, 6].Value = line.RawQuantity;
                sheet.Cells[row, 6].Style.Numberformat.Format = "#,##0.0000";
            }
            // Column 7 shows the rounding rule, for example "2 нагоре" when Decimals is 2 and
            // RoundUp is set. It is left blank only for ByExecution rows that have no quantity.
            if (line.Quantity.HasValue || line.Kind != EstimateRowKind.ByExecution)
            {
                sheet.Cells[row, 7].Value = line.Decimals.ToString(
                    CultureInfo.InvariantCulture) +
                    (line.RoundUp ? " нагоре" : string.Empty);
            }
            // As on the estimate sheet, ByExecution takes precedence over a numeric quantity.
            if (line.Kind == EstimateRowKind.ByExecution)
                sheet.Cells[row, 8].Value = "по ВП";
            else if (line.Quantity.HasValue)
            {
                sheet.Cells[row, 8].Value = line.Quantity.Value;
                sheet.Cells[row, 8].Style.Numberformat.Format =
                    NumberFormat(line.Decimals);
            }

            // Notes are collected in order: the model row note, the manual note or a plain "ръчно"
            // marker for manual rows, then the error. A manual row noted "виж детайл" with no
            // manual note gives "виж детайл; ръчно".
            var notes = new List<string>();
            if (isModelRow && line.Row != null &&
                !string.IsNullOrWhiteSpace(line.Row.Note))
                notes.Add(line.Row.Note.Trim());
            if (!string.IsNullOrWhiteSpace(line.ManualNote))
                notes.Add("ръчно: " + line.ManualNote.Trim());
            else if (line.Kind == EstimateRowKind.Manual)
                notes.Add("ръчно");
            if (line.HasError)
                notes.Add("грешка: " + line.Error.Message);
            sheet.Cells[row, 9].Value = string.Join("; ", notes);
            if (line.HasError)
                sheet.Cells[row, 9].Style.Font.Color.SetColor(
                    Color.FromArgb(185, 28, 28));

            // Child rows are indented one step so that they read as belonging to the model row
            // above them.
            if (!isModelRow)
                sheet.Cells[row, 1, row, 2].Style.Indent = 1;
            row++;

            // Contributions follow as grey lines, indented 2 under a model row and 3 under a child
            // row, with their value in the raw-quantity column when one exists.
            foreach (var contribution in line.Contributions)
            {
                sheet.Cells[row, 2].Value = contribution.Label;
                sheet.Cells[row, 2].Style.Indent = isModelRow ? 2 : 3;
                if (contribution.Value.HasValue)
                {
                    sheet.Cells[row, 6].Value = contribution.Value.Value;
                    sheet.Cells[row, 6].Style.Numberformat.Format = "#,##0.0000";
                }
                sheet.Cells[row, 1, row, CalculationHeaders.Length]
                    .Style.Font.Color.SetColor(Color.FromArgb(107, 114, 128));
                row++;
            }
            return row;
        }
    }
}
