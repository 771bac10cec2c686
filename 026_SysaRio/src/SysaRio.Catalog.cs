/*
 * Supplies the read-only material offered alongside scripts: templates and examples embedded in
 * the assembly, and a catalogue of the built-in tables with typed fields. ScriptTemplates reads
 * each resource as UTF-8 the first time its list is asked for and keeps the list in a static
 * field. NewPlugin instead rereads the blank template on each call and fills in its two
 * placeholders. TableCatalog builds every TableInfo once during static initialization. Find,
 * FieldsOf, MainTableOf and AllFields then answer lookups by exact ordinal name, with ИЗБРАНО
 * resolved through the place the script runs in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SysaRio
{
    /// <summary>A stored example script.</summary>
    public sealed class ScriptSample
    {
        /// <summary>
        /// Stores the values as given, without checks; text is the full resource content, already
        /// read.
        /// </summary>
        public ScriptSample(string name, string description, string fileName, string text)
        {
            Name = name;
            Description = description;
            FileName = fileName;
            Text = text;
        }

        /// <summary>
        /// These are set only in the constructor, so a sample does not change after it is created.
        /// </summary>
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string FileName { get; private set; }
        public string Text { get; private set; }

        /// <summary>
        /// Returns Name, so a list that displays items through ToString shows the sample's name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The script templates, the "new script" template and the two stored examples. Embedded
    /// in the assembly, with $ИМЕ$ and $МЯСТО$ in the new-script template replaced.
    /// </summary>
    public static class ScriptTemplates
    {
        /// <summary>
        /// A manifest resource name is the prefix followed by the file name, for example
        /// "SysaRio.Templates." + "tablo.pex".
        /// </summary>
        private const string TemplatePrefix = "SysaRio.Templates.";
        private const string ExamplePrefix = "SysaRio.Examples.";
        /// <summary>
        /// Both lists stay null until first read and are then reused for the life of the process.
        /// </summary>
        private static IList<ScriptSample> _templates;
        private static IList<ScriptSample> _examples;

        public static IList<ScriptSample> Templates
        {
            get
            {
                // The first read loads all four resources. If one is missing, Read throws and
                // _templates stays null, so the next read tries again.
                if (_templates == null) _templates = new[]
                {
                    Load(TemplatePrefix, "tablo.pex", "Табло", "Показатели и графика: основните количества на чертежа"),
                    Load(TemplatePrefix, "spravka.pex", "Справка", "Таблица с търсене, отметка и износ в Excel"),
                    Load(TemplatePrefix, "proverka.pex", "Проверка", "Обхожда маркировките и показва съмнителните"),
                    Load(TemplatePrefix, "prehvarlyane.pex", "Прехвърляне в сметката", "Отметки по предмети и бутон, който добавя редове в сметката")
                };
                return _templates;
            }
        }

        public static IList<ScriptSample> Examples
        {
            get
            {
                // Same lazy loading as Templates: a missing resource throws and leaves the cache
                // empty.
                if (_examples == null) _examples = new[]
                {
                    Load(ExamplePrefix, "tseni-po-koeficient.pex", "Цени по коефициент",
                        "ПРОМЕНИ в сметката: единичните цени на избрани видове ресурси × коефициент, с преглед и потвърждение"),
                    Load(ExamplePrefix, "pulen-iznos-na-baza.pex", "Пълен износ на база в Excel",
                        "Отворената база .xdb в Excel, свързана с формули: опис на СМР, анализи и ресурсите по видове; БАЗА_АНАЛИЗИ и БАЗА_РЕСУРСИ")
                };
                return _examples;
            }
        }

        /// <summary>The template for a new script, with the given name and place filled in.</summary>
        public static string NewPlugin(string name, string place)
        {
            // Not cached: the blank template is read again on each call, so every result is a
            // fresh string.
            string text = Read(TemplatePrefix + "prazen.pex");
            // A null or whitespace name falls back to "Нов скрипт", otherwise the trimmed name is
            // used; Replace substitutes every occurrence.
            text = text.Replace("$ИМЕ$", string.IsNullOrWhiteSpace(name) ? "Нов скрипт" : name.Trim());
            // The default place, "СМЕТКА", is one that MainTableOf maps to РЕДОВЕ.
            text = text.Replace("$МЯСТО$", string.IsNullOrWhiteSpace(place) ? "СМЕТКА" : place.Trim());
            return text;
        }

        private static ScriptSample Load(string prefix, string fileName, string name, string description)
        {
            // The text is read eagerly here, so a sample always carries its whole content.
            return new ScriptSample(name, description, fileName, Read(prefix + fileName));
        }

        private static string Read(string resource)
        {
            // GetManifestResourceStream returns null for an unknown name, and that null is turned
            // into an exception carrying the name.
            using (var stream = typeof(ScriptTemplates).Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) throw new FileNotFoundException("Липсва вграденият шаблон " + resource);
                // Decodes as UTF-8 and lets a byte-order mark select the encoding.
                using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8, true))
                {
                    // Strips any leading U+FEFF that decoding leaves, so the first word of the
                    // template is not prefixed by it.
                    return reader.ReadToEnd().TrimStart('\uFEFF');
                }
            }
        }
    }

    /// <summary>A field of a built-in table: kind codes т text, ч number, л logical, д date.</summary>
    public sealed class FieldInfo
    {
        /// <summary>
        /// The kind code is stored without validation; KindName decides how it reads.
        /// </summary>
        public FieldInfo(string name, string kind, string description)
        {
            Name = name;
            Kind = kind;
            Description = description;
        }

        public string Name { get; private set; }
        public string Kind { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Any code other than ч, л or д reads as "текст", including т, null or an unknown code.
        /// </summary>
        public string KindName
        {
            get
            {
                switch (Kind)
                {
                    case "ч": return "число";
                    case "л": return "логическа";
                    case "д": return "дата";
                    default: return "текст";
                }
            }
        }
    }

    /// <summary>A built-in table with its fields.</summary>
    public sealed class TableInfo
    {
        public TableInfo(string name, string description, IList<FieldInfo> fields)
        {
            Name = name;
            Description = description;
            // A null field list becomes an empty array, so Find and the catalogue lookups never
            // meet null Fields.
            Fields = fields ?? new FieldInfo[0];
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public IList<FieldInfo> Fields { get; private set; }

        public FieldInfo Find(string field)
        {
            // Exact ordinal match, with the first field of that name winning; returns null when
            // absent.
            return Fields.FirstOrDefault(x => string.Equals(x.Name, field, StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// The built-in tables and their fields, including the fields ИЗБРАНО carries for each place.
    /// </summary>
    public static class TableCatalog
    {
        /// <summary>
        /// These names must equal the names given to the tables in Create, because FieldsOf and
        /// MainTableOf find tables through them.
        /// </summary>
        public const string Markups = "МАРКИРОВКИ";
        public const string Rebar = "АРМИРОВКА";
        public const string Rows = "РЕДОВЕ";
        public const string Resources = "РЕСУРСИ";
        public const string Tasks = "ЗАДАЧИ";
        public const string Links = "ВРЪЗКИ";
        public const string Machines = "МАШИНИ";
        public const string Database = "БАЗА";
        public const string DatabaseAnalyses = "БАЗА_АНАЛИЗИ";
        public const string DatabaseResources = "БАЗА_РЕСУРСИ";
        public const string Selected = "ИЗБРАНО";
        public const string Project = "ПРОЕКТ";

        /// <summary>
        /// Built once, on first use of the class. Create uses only constants and F, so it does not
        /// depend on Tables being set.
        /// </summary>
        private static readonly List<TableInfo> Tables = Create();

        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public static IList<TableInfo> All { get { return Tables; } }

        public static TableInfo Find(string name)
        {
            // Exact ordinal match on the table name; returns null for an unknown or null name.
            return Tables.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.Ordinal));
        }

        /// <summary>The fields of ИЗБРАНО: those of the place's built-in table; without one - of each the selection may carry.</summary>
        public static IList<FieldInfo> FieldsOf(string table, string place)
        {
            // Any table other than ИЗБРАНО yields its own fields, or an empty array when the name
            // is unknown.
            if (table != Selected) return Find(table) == null ? new FieldInfo[0] : Find(table).Fields;

            // A place with a main table yields that table's fields. For example, "ГРАФИК" gives
            // the fields of ЗАДАЧИ.
            string main = MainTableOf(place);
            if (main != null) return Find(main).Fields;

            // Otherwise returns the union in this order, keeping the first field of each name. For
            // example, НОМЕР comes from РЕДОВЕ as text even though БАЗА types it as a number, and
            // МЯРКА comes from МАРКИРОВКИ.
            return Unique(new[] { Markups, Rows, Tasks, Database }.SelectMany(x => Find(x).Fields));
        }

        /// <summary>The table a place's selection carries; null without one.</summary>
        public static string MainTableOf(string place)
        {
            // Places are compared exactly. "БАЗА" is both a place and the table's name; any other
            // place, including null, has no main table.
            switch (place)
            {
                case "КОЛИЧЕСТВА": return Markups;
                case "СМЕТКА": return Rows;
                case "ГРАФИК": return Tasks;
                case Database: return Database;
                default: return null;
            }
        }

        /// <summary>Every field of every table (unique by name) - to know whether a name is a known one.</summary>
        public static IList<FieldInfo> AllFields()
        {
            // Recomputed on each call, and the first definition of each name in Create order wins.
            // For example, ПОЗИЦИЯ comes from АРМИРОВКА as a number, although РЕДОВЕ types it as
            // text.
            return Unique(Tables.SelectMany(x => x.Fields));
        }

        /// <summary>
        /// Keeps the input order and drops later fields whose name, compared ordinally, has already
        /// been seen.
        /// </summary>
        private static IList<FieldInfo> Unique(IEnumerable<FieldInfo> fields)
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            var result = new List<FieldInfo>();
            foreach (var field in fields)
            {
                if (names.Add(field.Name)) result.Add(field);
            }
            return result;
        }

        private static FieldInfo F(string name, string kind, string description)
        {
            return new FieldInfo(name, kind, description);
        }

        /// <summary>
        /// The order of the Add calls sets the order of All and decides which duplicate field name
        /// AllFields and FieldsOf keep.
        /// </summary>
        private static List<TableInfo> Create()
        {
            var list = new List<TableInfo>();

            // Defines the first table, so its field definitions win every name it shares with
            // later tables.
            list.Add(new TableInfo(Markups, "маркировките на отворения .peq (калибрациите не влизат)", new[]
            {
                F("ПРЕДМЕТ", "т", "предметът на маркировката"),
                F("ВИД", "т", "„площ“, „дължина“, „полилиния“, „брой“, „армировка“, „изрез“, „през стъпка“"),
                F("СЛОЙ", "т", "слоят"),
                F("ПОМЕЩЕНИЕ", "т", "помещението"),
                F("ЧЕРТЕЖ", "т", "името на чертежа"),
                F("СТРАНИЦА", "ч", "номерът на страницата"),
                F("МЯРКА", "т", "мярката на количеството: m, m², m³, бр, kg"),
                F("КОЛИЧЕСТВО", "ч", "количеството в мярката на маркировката"),
                F("ДЪЛЖИНА", "ч", "дължината (m); при площите - периметърът, при армировката - общата"),
                F("ПЕРИМЕТЪР", "ч", "периметърът на площ (m)"),
                F("ПЛОЩ", "ч", "площта (m²); при линия с височина - дължина × височина, само с ширина - дължина × ширина"),
                F("ОБЕМ", "ч", "обемът (m³) - площ × височина; при линия - дължина × височина × ширина"),
                F("ОБРАМЧВАНЕ", "ч", "периметър × височина × наклон - кофражът по контура (m²)"),
                F("БРОЙ", "ч", "точките при „брой“, прътите при армировката"),
                F("ТЕГЛО", "ч", "теглото на армировката или на стоманения елемент (kg, по броя на марката)"),
                F("ВИСОЧИНА", "ч", "височината (m)"),
                F("ШИРИНА", "ч", "ширината на линия/полилиния, сечението на „през стъпка“ (m)"),
                F("НАКЛОН", "т", "„5:100“, „30°“ или празно"),
                F("К_НАКЛОН", "ч", "коефициентът на наклона; 1 без наклон"),
                F("МАТЕРИАЛ", "т", "„дърво“, „стомана“, „друг“ или празно"),
                F("СТЪПКА", "ч", "стъпката на елементите „през стъпка“ (m)"),
                F("ПРОФИЛ", "т", "профилът на стоманения елемент: „HE 200 A“, „PL 10“, „M16x60“"),
                F("СЕМЕЙСТВО", "т", "семейството на профила: „HE A“, „Равнораменни ъгли“…"),
                F("КЛАС", "т", "класът: „S235“, „S355“, „8.8“"),
                F("МАРКА", "т", "марката на сборния елемент: „К1“"),
                F("БРОЙ_МАРКИ", "ч", "броят на марката (1 без марка)"),
                F("КГ_М", "ч", "масата на единица: kg/m, kg/m² (лист), kg/бр (болт)"),
                F("ПОВЪРХНОСТ", "ч", "повърхността за боядисване (m², по броя на марката)"),
                F("ДЕБЕЛИНА", "ч", "дебелината на листа или на стената (mm)"),
                F("ПЛЪТНОСТ", "ч", "плътността (kg/m³)"),
                F("ЗАПИС", "т", "записът на армировката: „10N12x199“"),
                F("БЕЛЕЖКА", "т", "бележката"),
                F("ЦЕНА", "ч", "единичната цена"),
                F("СТОЙНОСТ", "ч", "количество × цена"),
                F("ВИДИМА", "л", "ИСТИНА, ако маркировката се вижда")
            }));

            // Shares ЧЕРТЕЖ, СТРАНИЦА, ЗАПИС, КЛАС, ДЪЛЖИНА, КГ_М and ТЕГЛО with МАРКИРОВКИ, so
            // the union lists keep МАРКИРОВКИ's versions of these.
            list.Add(new TableInfo(Rebar, "позициите от надписите на армировката в отворения .peq", new[]
            {
                F("ПОЗИЦИЯ", "ч", "поредният номер в спецификацията"),
                F("ЕЛЕМЕНТ", "т", "предметът на надписа"),
                F("ЧЕРТЕЖ", "т", "чертежът на надписа"),
                F("СТРАНИЦА", "ч", "страницата на надписа"),
                F("ЗАПИС", "т", "записът на позицията: „10x100N10x500“"),
                F("КЛАС", "т", "„N“ (N, Н) или „ф“ (ф, Ø)"),
                F("Ø", "ч", "диаметърът (mm)"),
                F("ЕЛЕМЕНТИ", "ч", "броят еднакви елементи („10х…“); 1 без множител"),
                F("ПРЪТИ", "ч", "всички пръти на позицията"),
                F("L", "ч", "дължината на един прът (cm)"),
                F("ДЪЛЖИНА", "ч", "общата дължина (m)"),
                F("КГ_М", "ч", "теглото на метър (kg/m)"),
                F("ТЕГЛО", "ч", "общото тегло (kg)"),
                F("ФОРМА", "т", "формата на пръта: „Прав“, „Стреме“…"),
                F("РАЗМЕРИ", "т", "размерите на пръта: „a=30 b=139 c=30“")
            }));

            // One of the tables FieldsOf combines for ИЗБРАНО without a place; it is the first of
            // those to define КОД and НОМЕР.
            list.Add(new TableInfo(Rows, "позициите на отворената сметка (без клоновете и празните редове)", new[]
            {
                F("НОМЕР", "т", "номерът в сметката (колона „Номер“)"),
                F("КОД", "т", "основанието (колона „Основание“)"),
                F("ПОЗИЦИЯ", "т", "описанието на позицията"),
                F("МЯРКА", "т", "мярката (колона „м-ка“)"),
                F("КОЛИЧЕСТВО", "ч", "количеството"),
                F("ЕДИНИЧНА_ЦЕНА", "ч", "цената с печалбата (колона „Цена“)"),
                F("СТОЙНОСТ", "ч", "общо с печалбата (колона „Общо“)"),
                F("ТРУД", "ч", "стойността на труда с допълнителните разходи и печалбата"),
                F("МАТЕРИАЛИ", "ч", "стойността на материалите с допълнителните разходи и печалбата"),
                F("МЕХАНИЗАЦИЯ", "ч", "стойността на механизацията с допълнителните разходи и печалбата"),
                F("ДРУГИ", "ч", "другите и потребителските видове ресурси"),
                F("НВР", "ч", "общото време за изпълнение (ч.ч.)"),
                F("ВИД", "т", "„позиция“ (с анализ) или „плосък ред“"),
                F("ГРУПА", "т", "името на най-близкия клон над позицията"),
                F("РАЗДЕЛ", "т", "името на най-горния клон"),
                F("НИВО", "ч", "дълбочината в дървото (1 - най-горе)"),
                F("БЕЛЕЖКА", "т", "бележката")
            }));

            // Its СТОЙНОСТ is described as КОЛИЧЕСТВО × К × ЦЕНА, all three being numeric fields
            // of this same table.
            list.Add(new TableInfo(Resources, "ресурсите от анализите на позициите на сметката (по един на позиция)", new[]
            {
                F("ВИД", "т", "„труд“, „материал“, „механизация“, „друго“ или потребителски вид"),
                F("КОД", "т", "кодът на ресурса"),
                F("ИМЕ", "т", "името на ресурса"),
                F("МЯРКА", "т", "мярката на ресурса"),
                F("НОРМА", "ч", "разходната норма на единица от позицията"),
                F("К", "ч", "коефициентът K"),
                F("ЦЕНА", "ч", "единичната цена на ресурса"),
                F("КОЛИЧЕСТВО", "ч", "количеството на позицията × нормата"),
                F("СТОЙНОСТ", "ч", "КОЛИЧЕСТВО × К × ЦЕНА (преки разходи)"),
                F("ПОЗИЦИЯ", "т", "описанието на позицията"),
                F("КОД_НА_ПОЗИЦИЯТА", "т", "основанието на позицията"),
                F("НОМЕР", "т", "номерът на позицията в сметката")
            }));

            // Holds the catalogue's only date fields (kind д); their day numbers are listed
            // separately as numeric fields.
            list.Add(new TableInfo(Tasks, "дейностите на показания график (без клоновете)", new[]
            {
                F("НОМЕР", "т", "номерът (колона „№“)"),
                F("КОД", "т", "основанието"),
                F("ИМЕ", "т", "името на дейността"),
                F("МЯРКА", "т", "мярката"),
                F("КОЛИЧЕСТВО", "ч", "количеството"),
                F("НАЧАЛО", "д", "началото"),
                F("ЗАВЪРШВАНЕ", "д", "завършването"),
                F("НАЧАЛО_ДЕН", "ч", "денят на началото, както в графика (първият ден е 1) - за изчисленията и ПРЕМЕСТИ"),
                F("ЗАВЪРШВАНЕ_ДЕН", "ч", "последният ден на задачата, както в графика; дните са ЗАВЪРШВАНЕ_ДЕН - НАЧАЛО_ДЕН + 1 (с прекъсванията)"),
                F("ПРОДЪЛЖИТЕЛНОСТ", "ч", "продължителността (дни)"),
                F("РАБОТНИЦИ", "ч", "работниците"),
                F("НВР", "ч", "нормата за време (ч.ч.)"),
                F("КРИТИЧНА", "л", "ИСТИНА, ако дейността е критична"),
                F("РЕЗЕРВ", "ч", "общият резерв (дни)"),
                F("ИЗПЪЛНЕНО", "ч", "изпълненото (%)"),
                F("СТОЙНОСТ", "ч", "стойността"),
                F("СЪБИТИЕ", "л", "ИСТИНА за събитие (без продължителност)"),
                F("ГРУПА", "т", "името на клона над дейността"),
                F("НИВО", "ч", "дълбочината")
            }));

            // ПРЕДШЕСТВЕНИК and НАСЛЕДНИК are text, matching the text НОМЕР of ЗАДАЧИ they refer
            // to.
            list.Add(new TableInfo(Links, "връзките между дейностите на показания график (по една на връзка)", new[]
            {
                F("ПРЕДШЕСТВЕНИК", "т", "НОМЕР на задачата, от която е връзката"),
                F("НАСЛЕДНИК", "т", "НОМЕР на задачата, към която е връзката"),
                F("ВИД", "т", "„КН“ (край-начало), „НН“, „КК“ или „НК“"),
                F("ЗАКЪСНЕНИЕ", "ч", "закъснението в дни (отрицателно - изпреварване)"),
                F("ОРГАНИЗАЦИОННА", "л", "ИСТИНА за организационна връзка (от ПРЕМЕСТИ - по ресурсите), ЛЪЖА за технологична")
            }));

            // ЗАДАЧА is text, matching the text НОМЕР of ЗАДАЧИ.
            list.Add(new TableInfo(Machines, "машините на дейностите на показания график (по една на машина и дейност)", new[]
            {
                F("ЗАДАЧА", "т", "НОМЕР на дейността"),
                F("ИМЕ", "т", "името на машината"),
                F("БРОЙ", "ч", "броят машини от този вид"),
                F("НОРМА", "ч", "нормата (маш.-смени на единица)")
            }));

            // Here НОМЕР is a number, matching НОМЕР in БАЗА_АНАЛИЗИ, unlike the text НОМЕР of
            // РЕДОВЕ and ЗАДАЧИ.
            list.Add(new TableInfo(Database, "позициите на отворената база .xdb (без клоновете)", new[]
            {
                F("КОД", "т", "основанието"),
                F("ИМЕ", "т", "описанието"),
                F("МЯРКА", "т", "мярката"),
                F("НВР", "ч", "нормата за време"),
                F("ТРУД", "ч", "стойността на труда"),
                F("МАТЕРИАЛИ", "ч", "стойността на материалите"),
                F("МЕХАНИЗАЦИЯ", "ч", "стойността на механизацията"),
                F("УСЛУГИ", "ч", "стойността на услугите"),
                F("ДОПЪЛНИТЕЛНИ", "ч", "допълнителните разходи"),
                F("ЦЕНА", "ч", "единичната цена"),
                F("ГРУПА", "т", "името на клона над позицията"),
                F("НИВО", "ч", "дълбочината"),
                F("БЕЛЕЖКА", "т", "бележката"),
                F("НОМЕР", "ч", "поредният номер на позицията в БАЗА (1, 2…) - връзката с БАЗА_АНАЛИЗИ"),
                F("РАЗДЕЛ", "т", "името на най-горния клон"),
                F("КЛОНОВЕ", "т", "клоновете над позицията от най-горния: „Бетонови работи / Кофраж“")
            }));

            // Linked to БАЗА through the numeric НОМЕР field.
            list.Add(new TableInfo(DatabaseAnalyses, "редовете на анализите на позициите в базата .xdb - в реда на БАЗА", new[]
            {
                F("НОМЕР", "ч", "номерът на позицията в БАЗА"),
                F("КОД_НА_ПОЗИЦИЯТА", "т", "основанието на позицията"),
                F("ПОЗИЦИЯ", "т", "описанието на позицията"),
                F("ВИД", "т", "„труд“, „материал“, „механизация“ или „услуга“"),
                F("КОД", "т", "шифърът на ресурса"),
                F("ИМЕ", "т", "името на ресурса, както е в анализа"),
                F("МЯРКА", "т", "мярката на ресурса"),
                F("НОРМА", "ч", "разходната норма на единица от позицията"),
                F("К", "ч", "коефициентът"),
                F("ЦЕНА", "ч", "единичната цена на ресурса в анализа"),
                F("СТОЙНОСТ", "ч", "НОРМА × К × ЦЕНА, закръглена както в базата")
            }));

            // Flags such as В_КАТАЛОГА and РАЗЛИЧНИ_ЦЕНИ are logical (kind л) and read as
            // "логическа".
            list.Add(new TableInfo(DatabaseResources, "ресурсите на базата .xdb по видове: каталогът и срещнатите само в анализи", new[]
            {
                F("ВИД", "т", "„труд“, „материал“, „механизация“ или „услуга“"),
                F("КОД", "т", "шифърът"),
                F("ИМЕ", "т", "името, с което ресурсът е в анализите"),
                F("МЯРКА", "т", "мярката"),
                F("ЦЕНА", "ч", "цената в каталога (ако го няма там - първата в анализите)"),
                F("ГРУПА", "т", "клонът на каталога"),
                F("В_КАТАЛОГА", "л", "ИСТИНА, ако е в каталога"),
                F("БРОЙ", "ч", "в колко реда от анализи участва"),
                F("РАЗЛИЧНИ_ЦЕНИ", "л", "ИСТИНА, ако цените в анализите се различават помежду си или от каталога")
            }));

            // ИЗБРАНО deliberately has no fields of its own; FieldsOf supplies them by place and
            // never reads this list.
            list.Add(new TableInfo(Selected, "избраното в модула, от който е пуснат скриптът (полетата на основната му таблица)", new FieldInfo[0]));

            // Several of these fields are described as filled only in certain sections, yet all of
            // them are listed for ПРОЕКТ.
            list.Add(new TableInfo(Project, "един запис със свойствата на документа на модула", new[]
            {
                F("СЕКЦИЯ", "т", "„старт“, „сметка“, „график“, „количества“, „база“, „самостоятелен“"),
                F("ИМЕ", "т", "името на документа"),
                F("ФАЙЛ", "т", "името на файла („[нов файл]“, ако не е записан)"),
                F("ТИП", "т", "типът на обекта (само в сметката)"),
                F("ОПИСАНИЕ", "т", "описанието на сметката (само в сметката)"),
                F("ИНВЕСТИТОР", "т", "инвеститорът (само в сметката)"),
                F("ИЗПЪЛНИТЕЛ", "т", "изпълнителят (само в сметката)"),
                F("СТОЙНОСТ", "ч", "общо с печалбата и начисленията (само в сметката)"),
                F("СТОЙНОСТ_БЕЗ_ДДС", "ч", "общо без ДДС, както долу вдясно в сметката (само в сметката)"),
                F("ДДС", "ч", "ДДС на сметката - СТОЙНОСТ без СТОЙНОСТ_БЕЗ_ДДС (само в сметката)"),
                F("ДР_ТРУД", "ч", "допълнителните разходи върху труда в % (само в базата)"),
                F("ДР_МАТЕРИАЛИ", "ч", "допълнителните разходи върху материалите в % (само в базата)"),
                F("ДР_МЕХАНИЗАЦИЯ", "ч", "допълнителните разходи върху механизацията в % (само в базата)"),
                F("ДР_УСЛУГИ", "ч", "допълнителните разходи върху услугите в % (само в базата)")
            }));

            // The list is handed to Tables; All and every lookup read this same instance.
            return list;
        }
    }
}
