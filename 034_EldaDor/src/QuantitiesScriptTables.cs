/*
 * Turns a quantities document into a ScriptTableSet for scripts. Create builds the set, AddTo
 * fills the markings table through AddMarkups and the reinforcement table through AddRebar, and
 * SetProject writes the project record last. AddMarkups walks the markings, skips the scale, and
 * computes a steel result for each one; the steel catalog and the unknown-profile dictionary are
 * shared by every marking in one call. Each marking becomes one row holding every MarkupFields
 * column plus its custom-column values from ColumnValues. AddRebar maps schedule rows back to
 * their markings by Id to attach the same custom values, and AddSelection reuses AddMarkups under
 * its own table name.
 */
using SysaRio;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EldaDor
{
    /// <summary>
    /// The quantity sheet's scriptable data: the markings and the reinforcement schedule
    /// as tables, and the project's own fields.
    /// </summary>
    public static class QuantitiesScriptTables
    {
        /// <summary>
        /// Table names used by AddTo and AddEmpty; the selection table's name is a literal inside
        /// AddSelection instead.
        /// </summary>
        public const string MarkupsTable = "МАРКИРОВКИ";
        public const string RebarTable = "АРМИРОВКА";

        // The sheet's columns, in the sheet's order. Every row carries all of them,
        // whatever its kind.
        public static readonly string[] MarkupFields =
        {
            "ПРЕДМЕТ", "ВИД", "СЛОЙ", "ПОМЕЩЕНИЕ", "ЧЕРТЕЖ", "СТРАНИЦА", "МЯРКА",
            "КОЛИЧЕСТВО", "ДЪЛЖИНА", "ПЕРИМЕТЪР", "ПЛОЩ", "ОБЕМ", "ОБРАМЧВАНЕ", "БРОЙ",
            "ТЕГЛО", "ВИСОЧИНА", "ШИРИНА", "НАКЛОН", "К_НАКЛОН", "МАТЕРИАЛ", "СТЪПКА",
            "ПРОФИЛ", "СЕМЕЙСТВО", "КЛАС", "МАРКА", "БРОЙ_МАРКИ", "КГ_М", "ПОВЪРХНОСТ",
            "ДЕБЕЛИНА", "ПЛЪТНОСТ", "ЗАПИС", "БЕЛЕЖКА", "ЦЕНА", "СТОЙНОСТ", "ВИДИМА"
        };

        /// <summary>
        /// The reinforcement table's columns, in order; AddRebar fills every one of them for each
        /// schedule row.
        /// </summary>
        public static readonly string[] RebarFields =
        {
            "ПОЗИЦИЯ", "ЕЛЕМЕНТ", "ЧЕРТЕЖ", "СТРАНИЦА", "ЗАПИС", "КЛАС", "Ø", "ЕЛЕМЕНТИ",
            "ПРЪТИ", "L", "ДЪЛЖИНА", "КГ_М", "ТЕГЛО", "ФОРМА", "РАЗМЕРИ"
        };

        /// <summary>
        /// One description per column name, shared by both tables, so a name used in both, such as
        /// КЛАС or ДЪЛЖИНА, describes both uses in one text. Every column of MarkupFields and
        /// RebarFields has an entry here. A repeated key in this initializer would make Add throw
        /// while the class initializes, which would break every member.
        /// </summary>
        private static readonly Dictionary<string, string> FieldDescriptions =
            new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "ПРЕДМЕТ",     "предметът на маркировката (текст)" },
            { "ВИД",         "„площ“, „дължина“, „полилиния“, „брой“, „армировка“, „изрез“, „през стъпка“" },
            { "СЛОЙ",        "слоят (текст)" },
            { "ПОМЕЩЕНИЕ",   "помещението (текст)" },
            { "ЧЕРТЕЖ",      "името на чертежа" },
            { "СТРАНИЦА",    "номерът на страницата" },
            { "МЯРКА",       "мярката на количеството: m, m², m³, бр, kg" },
            { "КОЛИЧЕСТВО",  "количеството в мярката на маркировката" },
            { "ДЪЛЖИНА",     "дължината (m); при площите - периметърът, при армировката - общата" },
            { "ПЕРИМЕТЪР",   "периметърът на площ (m)" },
            { "ПЛОЩ",        "площта (m²); при линия с височина - дължина × височина, само с ширина - дължина × ширина" },
            { "ОБЕМ",        "обемът (m³) - площ × височина; при линия - дължина × височина × ширина" },
            { "ОБРАМЧВАНЕ",  "периметър × височина × наклон - кофражът по контура (m²)" },
            { "БРОЙ",        "точките при „брой“, прътите при армировката" },
            { "ТЕГЛО",       "теглото на армировката или на стоманения елемент (kg, по броя на марката)" },
            { "ВИСОЧИНА",    "височината (m)" },
            { "ШИРИНА",      "ширината на линия/полилиния (m)" },
            { "НАКЛОН",      "„5:100“, „30°“ или празно" },
            { "К_НАКЛОН",    "коефициентът на наклона; 1 без наклон" },
            { "МАТЕРИАЛ",    "„дърво“, „стомана“, „друг“ или празно" },
            { "СТЪПКА",      "стъпката на елементите „през стъпка“ (m)" },
            { "ПРОФИЛ",      "профилът на стоманения елемент: „HE 200 A“, „PL 10“, „M16x60“ (непознат - както е написан)" },
            { "СЕМЕЙСТВО",   "семейството на профила: „HE A“, „Равнораменни ъгли“…" },
            { "МАРКА",       "марката на сборния елемент: „К1“" },
            { "БРОЙ_МАРКИ",  "броят на марката (1 без марка)" },
            { "ПОВЪРХНОСТ",  "повърхността за боядисване (m², по броя на марката)" },
            { "ДЕБЕЛИНА",    "дебелината на листа или на стената на профила (mm)" },
            { "ПЛЪТНОСТ",    "плътността (kg/m³)" },
            { "ЗАПИС",       "записът на армировката: „10N12x199“" },
            { "БЕЛЕЖКА",     "бележката (текст)" },
            { "ЦЕНА",        "единичната цена" },
            { "СТОЙНОСТ",    "количество × цена" },
            { "ВИДИМА",      "ИСТИНА, ако маркировката се вижда" },
            { "ПОЗИЦИЯ",     "поредният номер в спецификацията на армировката" },
            { "ЕЛЕМЕНТ",     "предметът на надписа с армировката" },
            { "КЛАС",        "стоманата: „S235“, „S355“, „8.8“; армировката: „N“ (N, Н) или „ф“ (ф, Ø)" },
            { "Ø",           "диаметърът (mm)" },
            { "ЕЛЕМЕНТИ",    "броят еднакви елементи („10х…“)" },
            { "ПРЪТИ",       "всички пръти на позицията" },
            { "L",           "дължината на един прът (cm)" },
            { "КГ_М",        "масата на единица: kg/m (профил, прът), kg/m² (лист), kg/бр (болт)" },
            { "ФОРМА",       "формата на пръта: „Прав“, „Стреме“…" },
            { "РАЗМЕРИ",     "размерите на пръта: „a=30 b=139 c=30“" }
        };

        public static string DescribeField(string field)
        {
            string text;
            // The null check is needed because TryGetValue throws on a null key. A null or unknown
            // name returns an empty string, and matching is ordinal, so case must match exactly.
            return field != null && FieldDescriptions.TryGetValue(field, out text) ? text : string.Empty;
        }

        /// <summary>
        /// The kind's name, as it is in the sheet.
        /// </summary>
        public static string KindName(MarkupType type)
        {
            // The default branch covers Scale and any other value. AddMarkups skips scale
            // markings, so its rows never carry "мащаб". Text markings are the reinforcement
            // notations, which is why they are named "армировка".
            switch (type)
            {
                case MarkupType.PolygonArea:
                    return "площ";
                case MarkupType.Length:
                    return "дължина";
                case MarkupType.Polyline:
                    return "полилиния";
                case MarkupType.Count:
                    return "брой";
                case MarkupType.Text:
                    return "армировка";
                case MarkupType.Space:
                    return "изрез";
                case MarkupType.Series:
                    return "през стъпка";
                default:
                    return "мащаб";
            }
        }

        public static ScriptTableSet Create(QuantitiesDocumentModel document)
        {
            // With no path, the project's ФАЙЛ becomes "[нов файл]".
            return Create(document, null);
        }

        public static ScriptTableSet Create(QuantitiesDocumentModel document, string filePath)
        {
            ScriptTableSet tables = new ScriptTableSet();
            // A null document gives a set with no tables and an untouched project record, unlike
            // AddEmpty, which adds both tables with their columns.
            if (document == null)
            {
                return tables;
            }
            AddTo(tables, document);
            SetProject(tables.Project, document, filePath);
            return tables;
        }

        /// <summary>
        /// Adds the markings and the reinforcement schedule.
        /// </summary>
        public static void AddTo(ScriptTableSet tables, QuantitiesDocumentModel document)
        {
            // The document is dereferenced here without a check, so callers other than Create must
            // pass a non-null document.
            AddMarkups(tables, document, MarkupsTable, document.Markups);
            AddRebar(tables, document);
        }

        /// <summary>
        /// The two tables, with their columns and no rows.
        /// </summary>
        public static void AddEmpty(ScriptTableSet tables)
        {
            tables.AddTable(MarkupsTable, MarkupFields);
            tables.AddTable(RebarTable, RebarFields);
        }

        /// <summary>
        /// The selected markings as a table of their own, named «ИЗБРАНО».
        /// </summary>
        public static void AddSelection(ScriptTableSet tables, QuantitiesDocumentModel document,
            IEnumerable<MarkupModel> selected)
        {
            // A null selection still yields the table with all its columns and no rows.
            AddMarkups(tables, document, "ИЗБРАНО", selected ?? new MarkupModel[0]);
        }

        /// <summary>
        /// The project's fields: the section, the document's title, the file's name,
        /// the page count and the custom columns' headers.
        /// </summary>
        public static void SetProject(ScriptRecord project, QuantitiesDocumentModel document, string filePath)
        {
            project.Set("СЕКЦИЯ", "количества");
            project.Set("ИМЕ", document.Title ?? string.Empty);
            // Only the file name with its extension is kept, not the directory. On .NET Framework,
            // Path.GetFileName throws on a path with invalid characters.
            project.Set("ФАЙЛ", string.IsNullOrEmpty(filePath) ? "[нов файл]" : Path.GetFileName(filePath));
            // Counts are passed as double, like every other number given to scripts in this class.
            project.Set("СТРАНИЦИ", (double)document.Pages.Count);
            // Unlike ColumnValues, headers here are neither trimmed nor filtered, so headers
            // "Цвят", "" and "Етап" give "Цвят; ; Етап".
            project.Set("КОЛОНИ", string.Join("; ", document.CustomColumns.Select(x => x.Header).ToArray()));
        }

        /// <summary>
        /// The marking rows, one for every marking but the scale.
        /// </summary>
        public static ScriptList AddMarkups(ScriptTableSet tables, QuantitiesDocumentModel document,
            string name, IEnumerable<MarkupModel> markups)
        {
            // The table is added before the loop, so an empty markings sequence still leaves a
            // table with its columns.
            ScriptList list = tables.AddTable(name, MarkupFields);
            // The custom columns are copied once and reused for every row; ColumnValues receives
            // the whole list.
            List<CustomColumnModel> columns = document.CustomColumns.ToList();
            // The document's steel index, built once - and its unknown profiles, once.
            Dictionary<string, SteelSection> unknown = new Dictionary<string, SteelSection>(StringComparer.Ordinal);
            // The catalog is built once per call rather than per marking.
            SteelCatalog catalog = SteelCatalog.ForDocument(document);
            foreach (MarkupModel markup in markups)
            {
                if (markup.Type == MarkupType.Calibration)
                {
                    continue;
                }
                // A marking without a measurement gets a fresh one, so the quantity fields read
                // its default values instead of throwing.
                MeasurementResultModel measurement = markup.Measurement ?? new MeasurementResultModel();
                SteelResult steel = SteelTakeoff.Calculate(document, markup, catalog, unknown);
                // Weight, unit mass and surface come from the steel result only when it exists and
                // reports no problem. Label, family, grade, thickness and density are taken
                // whenever a result exists, even a problematic one.
                bool takesOff = steel != null && !steel.HasProblem;
                // Every MarkupFields column gets a value for every kind. ДЪЛЖИНА always holds the
                // measured length, while ПЕРИМЕТЪР repeats it only for area markings and is 0
                // otherwise. ТЕГЛО for a reinforcement (Text) marking is its measured quantity,
                // not a steel weight, and СТЪПКА is non-zero only for series markings. When there
                // is no steel result, ПРОФИЛ and КЛАС fall back to the marking's own trimmed text.
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    { "ПРЕДМЕТ", markup.Subject ?? string.Empty },
                    { "ВИД", KindName(markup.Type) },
                    { "СЛОЙ", markup.Layer ?? string.Empty },
                    { "ПОМЕЩЕНИЕ", markup.Space ?? string.Empty },
                    { "ЧЕРТЕЖ", markup.DrawingName ?? string.Empty },
                    { "СТРАНИЦА", (double)markup.PageNumber },
                    { "МЯРКА", markup.Unit ?? string.Empty },
                    { "КОЛИЧЕСТВО", measurement.Quantity },
                    { "ДЪЛЖИНА", measurement.Length },
                    { "ПЕРИМЕТЪР", markup.Type == MarkupType.PolygonArea ? measurement.Length : 0 },
                    { "ПЛОЩ", measurement.Area },
                    { "ОБЕМ", measurement.Volume },
                    { "ОБРАМЧВАНЕ", measurement.Framing },
                    { "БРОЙ", (double)measurement.Count },
                    { "ТЕГЛО", markup.Type == MarkupType.Text ? measurement.Quantity : (takesOff ? steel.Weight : 0) },
                    { "ВИСОЧИНА", markup.Height },
                    { "ШИРИНА", markup.Width },
                    { "НАКЛОН", markup.SlopeText ?? string.Empty },
                    { "К_НАКЛОН", markup.SlopeFactor },
                    { "МАТЕРИАЛ", QuantitiesText.Describe(markup.Material).ToLowerInvariant() },
                    { "СТЪПКА", markup.Type == MarkupType.Series ? markup.Step : 0 },
                    { "ПРОФИЛ", steel != null ? steel.Label : (markup.Profile ?? string.Empty).Trim() },
                    { "СЕМЕЙСТВО", steel != null ? steel.FamilyName : string.Empty },
                    { "КЛАС", steel != null ? steel.Grade : (markup.Grade ?? string.Empty).Trim() },
                    { "МАРКА", (markup.Mark ?? string.Empty).Trim() },
                    { "БРОЙ_МАРКИ", (double)document.MarkCount(markup.Mark) },
                    { "КГ_М", takesOff ? steel.UnitMass : 0 },
                    { "ПОВЪРХНОСТ", takesOff ? steel.Surface : 0 },
                    { "ДЕБЕЛИНА", steel != null ? steel.Thickness : 0 },
                    { "ПЛЪТНОСТ", steel != null ? steel.Density : 0 },
                    { "ЗАПИС", markup.Text ?? string.Empty },
                    { "БЕЛЕЖКА", markup.Notes ?? string.Empty },
                    { "ЦЕНА", markup.UnitPrice },
                    { "СТОЙНОСТ", markup.Total },
                    { "ВИДИМА", markup.IsVisible }
                };
                // The row receives the table name, the fixed values, the custom-column pairs and
                // the marking itself.
                ScriptTableSet.AddRow(list, name, values, ColumnValues(markup, columns), markup);
            }
            return list;
        }

        /// <summary>
        /// The marking's own values of the custom columns, in the file's order: text as it is,
        /// a number as one, a formula computed for the marking. Columns without a header are skipped.
        /// </summary>
        public static List<KeyValuePair<string, object>> ColumnValues(MarkupModel markup,
            IList<CustomColumnModel> columns)
        {
            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
            foreach (CustomColumnModel column in columns)
            {
                // A column with a blank header is left out of the pairs entirely rather than given
                // a null value.
                if (string.IsNullOrWhiteSpace(column.Header))
                {
                    continue;
                }
                object value;
                switch (column.Kind)
                {
                    case CustomColumnKind.Number:
                        double number;
                        // A stored value that does not parse gives null, not 0.
                        value = ValueOps.TryParseNumber(markup.GetCustomValue(column.Key), out number) ? (object)number : null;
                        break;
                    case CustomColumnKind.Formula:
                        // Any exception from a formula becomes null, so one failing formula does
                        // not stop the table from being built.
                        try
                        {
                            // The evaluator receives the full column list, including columns with
                            // blank headers that are skipped above.
                            value = FormulaEvaluator.Evaluate(column.Formula, markup, columns);
                        }
                        catch (Exception)
                        {
                            value = null;
                        }
                        break;
                    default:
                        // Text and any other kind return the stored value as it is.
                        value = markup.GetCustomValue(column.Key);
                        break;
                }
                // The header is trimmed; two columns whose trimmed headers match both stay in the
                // list, in file order.
                values.Add(new KeyValuePair<string, object>(column.Header.Trim(), value));
            }
            return values;
        }

        /// <summary>
        /// «АРМИРОВКА»: the document's reinforcement schedule, one row per position,
        /// with the custom columns of the marking it came from.
        /// </summary>
        private static void AddRebar(ScriptTableSet tables, QuantitiesDocumentModel document)
        {
            ScriptList list = tables.AddTable(RebarTable, RebarFields);
            RebarSchedule schedule = RebarSchedule.Build(document);
            // The index lets each schedule row find its marking without a linear search through
            // the markings.
            Dictionary<Guid, MarkupModel> byId = new Dictionary<Guid, MarkupModel>();
            foreach (MarkupModel markup in document.Markups)
            {
                // If several markings share an Id, only the first one is kept; the check avoids
                // the exception that Add throws on a duplicate key.
                if (!byId.ContainsKey(markup.Id))
                {
                    byId.Add(markup.Id, markup);
                }
            }
            // The list is copied once for all rows, as in AddMarkups.
            List<CustomColumnModel> columns = document.CustomColumns.ToList();
            foreach (RebarScheduleRow row in schedule.Rows)
            {
                MarkupModel markup;
                // A row whose MarkupId matches no marking leaves the marking null.
                byId.TryGetValue(row.MarkupId, out markup);
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    { "ПОЗИЦИЯ", (double)row.Number },
                    { "ЕЛЕМЕНТ", row.Subject ?? string.Empty },
                    { "ЧЕРТЕЖ", row.DrawingName ?? string.Empty },
                    { "СТРАНИЦА", (double)row.PageNumber },
                    { "ЗАПИС", row.Notation ?? string.Empty },
                    { "КЛАС", RebarClass(row.Notation) },
                    { "Ø", row.Diameter },
                    { "ЕЛЕМЕНТИ", (double)row.Multiplier },
                    { "ПРЪТИ", (double)row.Count },
                    { "L", row.BarLength },
                    { "ДЪЛЖИНА", row.TotalLength },
                    { "КГ_М", row.KilogramsPerMeter },
                    { "ТЕГЛО", row.Weight },
                    { "ФОРМА", row.ShapeName ?? string.Empty },
                    { "РАЗМЕРИ", row.Dimensions ?? string.Empty }
                };
                // Without a marking, both the custom values and the marking passed here are null.
                ScriptTableSet.AddRow(list, RebarTable, values, markup != null ? ColumnValues(markup, columns) : null, markup);
            }
        }

        /// <summary>
        /// The script's class of a reinforcing bar, out of its notation - «N» when the first
        /// item's mark is N (Latin or Cyrillic) or missing, «ф» otherwise.
        /// </summary>
        private static string RebarClass(string notation)
        {
            List<RebarItem> items;
            // A notation that fails to parse, or parses to no items, gives an empty class.
            if (!RebarNotation.TryParse(notation, out items) || items.Count == 0)
            {
                return string.Empty;
            }
            // A missing mark counts as N. Upper-casing with the invariant culture makes a Latin
            // "n" into "N" and a Cyrillic "н" into "Н", so both give "N". Any other mark, such as
            // "ф" or "Ø", gives "ф".
            string mark = (items[0].Mark ?? "N").ToUpper(CultureInfo.InvariantCulture);
            return mark == "N" || mark == "Н" ? "N" : "ф";
        }
    }
}
