// --------------------------------------------------------------------
// FunctionCatalog.cs - the built-in functions of a script: the name,
// the number of arguments, the parameters and a short help text
// (Bulgarian).
// --------------------------------------------------------------------

using System;
using System.Collections.Generic;

namespace SysaRio {
    /// <summary>
    /// Describes one built-in function for argument checks and help. Every property is set once in
    /// the constructor and is read-only afterwards, so an instance never changes once built.
    /// </summary>
    public sealed class FunctionInfo {
        /// <summary>
        /// Nothing is checked or defaulted here. A null name would make Create fail on a null
        /// dictionary key, and Signature would join a null parameters text as an empty piece.
        /// </summary>
        public FunctionInfo(string name, int minArguments, int maxArguments,
                            string parameters, string description) {
            Name = name;
            MinArguments = minArguments;
            MaxArguments = maxArguments;
            Parameters = parameters;
            Description = description;
        }

        public string Name { get; private set; }
        public int MinArguments { get; private set; }
        /// <summary>
        /// The largest number of arguments. In the catalog -1 appears only on МИН, МАКС and ПЪТ,
        /// whose parameter text ends in an ellipsis. A plain comparison of an argument count
        /// against -1 would reject every call.
        /// </summary>
        public int MaxArguments { get; private set; }
        /// <summary>
        /// Help text for the argument list, with names separated by "; " as in a script. It is
        /// display text only, and nothing here parses it to count arguments.
        /// </summary>
        public string Parameters { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Joins the name and the parameters for help. For example, "АБС" with "x" gives "АБС(x)",
        /// and ДНЕС with an empty list gives "ДНЕС()".
        /// </summary>
        public string Signature {
            get { return Name + "(" + Parameters + ")"; }
        }
    }

    /// <summary>
    /// Holds one read-only table of the built-in functions, built once by the static initializer on
    /// first use of the class. TryGet looks names up exactly, and Closest offers a suggestion for a
    /// name that was not found.
    /// </summary>
    public static class FunctionCatalog {
        // The functions by name: rounding, text, lists, sums, paths,
        // files and Excel workbooks.
        private static readonly Dictionary<string, FunctionInfo> Functions = Create();

        /// <summary>
        /// Turns the fixed array into the lookup dictionary. It runs only from the Functions field
        /// initializer.
        /// </summary>
        private static Dictionary<string, FunctionInfo> Create() {
            // Each entry gives the name, the minimum and maximum argument counts, the parameter
            // text and the help text. Names must be distinct and spelled exactly as scripts call
            // them, since the table compares them ordinally.
            FunctionInfo[] all = {
                new FunctionInfo("ЗАКРЪГЛИ", 2, 2, "x; знаци",
                    "Закръгляне като ROUND в Excel (CustomRound на PE7). Знаците може да са отрицателни."),
                new FunctionInfo("ЗАКРЪГЛИ_НАГОРЕ", 2, 2, "x; знаци",
                    "Закръгляне от нулата (ROUNDUP)."),
                new FunctionInfo("ЗАКРЪГЛИ_НАДОЛУ", 2, 2, "x; знаци",
                    "Закръгляне към нулата (ROUNDDOWN)."),
                new FunctionInfo("АБС", 1, 1, "x", "Абсолютната стойност."),
                new FunctionInfo("МИН", 1, -1, "a; b; … или списък", "Най-малката стойност."),
                new FunctionInfo("МАКС", 1, -1, "a; b; … или списък", "Най-голямата стойност."),
                new FunctionInfo("КОРЕН", 1, 1, "x", "Квадратен корен."),
                new FunctionInfo("ЧИСЛО", 1, 1, "текст",
                    "Текстът като число („2,5“, „1 250,30“); НИЩО, ако не е число."),
                new FunctionInfo("ТЕКСТ", 1, 2, "x; знаци",
                    "Текстът на стойността; числото - със зададен брой знаци."),
                new FunctionInfo("ЧИСЛО_ТОЧКА", 1, 2, "x; знаци",
                    "Числото с десетична точка и без интервали („12.5“) - за SVG: points, d, viewBox."),
                new FunctionInfo("ФОРМАТ", 2, 2, "x; шаблон",
                    "Шаблон като в Excel на български: „0,00“, „# ##0,00“, „0 %“; дата: „дд.ММ.гггг“."),
                new FunctionInfo("ДЪЛЖИНА", 1, 1, "текст или списък", "Броят знаци, елементи или полета."),
                new FunctionInfo("ГОРНИ", 1, 1, "текст", "Текстът с главни букви."),
                new FunctionInfo("ДОЛНИ", 1, 1, "текст", "Текстът с малки букви."),
                new FunctionInfo("ЗАМЕНИ", 3, 3, "текст; какво; с_какво", "Заменя всички срещания."),
                new FunctionInfo("РАЗДЕЛИ", 2, 2, "текст; разделител", "Текстът, разделен на списък."),
                new FunctionInfo("СЪЕДИНИ", 1, 2, "списък; разделител", "Елементите като един текст (разделител „, “)."),
                new FunctionInfo("ДОБАВИ", 2, 2, "списък; x", "Нов списък с x накрая."),
                new FunctionInfo("ПОДРЕДИ", 1, 3, "списък; поле; НАДОЛУ",
                    "Нов подреден списък; таблица - по поле."),
                new FunctionInfo("УНИКАЛНИ", 1, 1, "списък", "Различните стойности, в реда на първото срещане."),
                new FunctionInfo("СУМА", 1, 1, "списък", "Сборът на числата в списъка."),
                new FunctionInfo("СРЕДНО", 1, 1, "списък", "Средното на числата в списъка."),
                new FunctionInfo("ТИП", 1, 1, "x",
                    "„число“, „текст“, „логическа“, „нищо“, „дата“, „списък“, „запис“, „таблица“, „книга“ или „лист“."),
                new FunctionInfo("ДНЕС", 0, 0, "", "Днешната дата."),
                new FunctionInfo("ДАТА", 3, 3, "година; месец; ден", "Дата."),

                // Paths and files.
                new FunctionInfo("ИМЕ_НА_ФАЙЛ", 1, 1, "път", "Името на файла с разширението („Обект 1.pe5“)."),
                new FunctionInfo("ИМЕ_БЕЗ_РАЗШИРЕНИЕ", 1, 1, "път", "Името на файла без разширението („Обект 1“)."),
                new FunctionInfo("РАЗШИРЕНИЕ", 1, 1, "път", "Разширението с малки („.pe5“); празно, ако няма."),
                new FunctionInfo("ПАПКА_НА", 1, 1, "път", "Папката на файла („C:\\Обекти“)."),
                new FunctionInfo("СМЕНИ_РАЗШИРЕНИЕ", 2, 2, "път; разширение",
                    "Пътят с друго разширение: СМЕНИ_РАЗШИРЕНИЕ(файл; „.pe7“)."),
                new FunctionInfo("ПЪТ", 2, -1, "папка; име; …",
                    "Пътят от частите: ПЪТ(папка; „КСС“; „Обект.xlsx“)."),
                new FunctionInfo("ФАЙЛОВЕ", 1, 3, "папка; шаблон; подпапки",
                    "Пълните пътища на файловете в папката по шаблона („*.pe5; *.pe4“), подредени; " +
                    "с ИСТИНА - и в подпапките. ПРАВА ФАЙЛОВЕ."),
                new FunctionInfo("СЪЩЕСТВУВА", 1, 1, "път",
                    "Файлът или папката съществува. ПРАВА ФАЙЛОВЕ."),
                new FunctionInfo("ПРОЧЕТИ", 1, 1, "път",
                    "Таблиците на файла като запис: сметка - РЕДОВЕ, РЕСУРСИ…; .peq - МАРКИРОВКИ…; " +
                    ".pegantt - ЗАДАЧИ; .xdb - БАЗА; .xlsx - листовете. Базите на програмата (.cdb) и папката ѝ не се четат. " +
                    "ПРАВА ФАЙЛОВЕ."),

                // Excel files from the script.
                new FunctionInfo("КНИГА", 0, 1, "настройки",
                    "Нова работна книга за Excel; по желание {шрифт: „Arial“; размер: 10}. " +
                    "Записва се с ИЗНЕСИ книга В EXCEL „име“ (след бутон)."),
                new FunctionInfo("ЛИСТ", 2, 3, "книга; име; настройки",
                    "Листът на книгата с това име (новият се добавя накрая); по желание " +
                    "{мрежа: ЛЪЖА; мащаб: 90; цвят: „синьо“}."),
                new FunctionInfo("ЗАПИШИ", 3, 4, "лист; адрес; стойност",
                    "Пише в листа от адреса („A1“) или от (ред; колона): стойност - в клетката; " +
                    "списък - надясно; таблица или списък от списъци - надолу, ред по ред; " +
                    "„=…“ е формула като в Excel на български, а в обхват („G6:G20“) - една стойност " +
                    "или формула, която се мести като „попълни надолу“. Обхватът на записаното („A6:G20“)."),
                new FunctionInfo("ОФОРМИ", 3, 3, "лист; обхват; стил",
                    "Оформя обхвата: {шрифт; размер; дебел; наклонен; подчертан; цвят; фон; " +
                    "формат: „# ##0,00“; хоризонтално: „център“; вертикално; пренасяне; отстъп; " +
                    "рамка: „тънка“; контур; рамка_горе…; обедини: ИСТИНА; височина}. Връща обхвата."),
                new FunctionInfo("ШИРИНИ", 2, 3, "лист; ширини; от_колона",
                    "Ширините на колоните в знаци, от A или от колоната: ШИРИНИ(л; [6; 14; 60]). " +
                    "Без ширина колоната е по съдържанието."),
                new FunctionInfo("ЗАМРАЗИ", 2, 2, "лист; клетка",
                    "Замразява редовете над клетката и колоните вляво: „A4“ - редове 1-3 " +
                    "остават горе при превъртане."),
                new FunctionInfo("ФИЛТЪР", 2, 2, "лист; обхват",
                    "Филтър на Excel върху обхвата (заглавният ред е първият)."),
                new FunctionInfo("ПЕЧАТ", 2, 2, "лист; настройки",
                    "Печатът: {хартия: „A4“; ориентация: „албумна“; побери: „ширина“; " +
                    "повтаряй: „5“; полета: 1,5; центрирай; горе; долу: „Стр. &P от &N“…}."),
                new FunctionInfo("АДРЕС", 2, 4, "ред; колона; ред2; колона2",
                    "Адресът от номерата: АДРЕС(7; 2) е „B7“, АДРЕС(6; 1; 20; 7) - „A6:G20“."),
                new FunctionInfo("ПОСЛЕДЕН_РЕД", 1, 1, "лист",
                    "Последният ред със стойност или формула в листа; 0 - празен.")
            };

            // Ordinal comparison makes lookup case-sensitive and culture-independent. TryGet does
            // not find "абс" under "АБС", but Closest still suggests "АБС" because its distance
            // ignores case.
            Dictionary<string, FunctionInfo> byName = new Dictionary<string, FunctionInfo>(StringComparer.Ordinal);
            foreach (FunctionInfo info in all) {
                // Add throws on a repeated name. A duplicate in the array therefore makes the
                // static initializer fail, and every later use of FunctionCatalog throws a
                // TypeInitializationException instead of keeping one of the entries.
                byName.Add(info.Name, info);
            }
            return byName;
        }

        /// <summary>
        /// Exposes the dictionary's own value collection rather than a copy, and it cannot be
        /// changed through this view. Dictionary promises no enumeration order, so an alphabetical
        /// help list needs its own sort.
        /// </summary>
        public static IEnumerable<FunctionInfo> All {
            get { return Functions.Values; }
        }

        /// <summary>
        /// Returns false and a null info for an unknown name. The match is exact and
        /// case-sensitive, and a null name makes the dictionary throw ArgumentNullException rather
        /// than return false.
        /// </summary>
        public static bool TryGet(string name, out FunctionInfo info) {
            return Functions.TryGetValue(name, out info);
        }

        /// <summary>
        /// Measures the misspelled name against every catalog name. For example, "АБ" has limit 1
        /// and distance 1 to "АБС", so "АБС" is returned. A name farther than
        /// TextDistance.Closest's limit from every entry gives null.
        /// </summary>
        public static string Closest(string name) {
            return TextDistance.Closest(name, Functions.Keys);
        }
    }
}
