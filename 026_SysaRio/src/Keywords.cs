// --------------------------------------------------------------------
// Keywords.cs - the Bulgarian words of a script: statements, block
// words, header, places, tables, clauses and built-in functions.
// --------------------------------------------------------------------

using System;
using System.Collections.Generic;

namespace SysaRio {
    /// <summary>
    /// Groups the reserved words by role. Every set compares ordinally, so a word is found only in
    /// the exact upper-case spelling listed.
    /// </summary>
    public static class Keywords {
        // All the words of the language.
        private static HashSet<string> CreateAll() {
            // UnionWith drops repeats, so words listed in several groups, such as БАЗА or КРАЙ,
            // appear once. Functions and the two field sets are not added, so a function name is
            // in All only when another group or the extra list holds it, as with СУМА, ДОБАВИ or
            // ПОДРЕДИ.
            HashSet<string> all = new HashSet<string>(StringComparer.Ordinal);
            all.UnionWith(Statements);
            all.UnionWith(BlockWords);
            all.UnionWith(Header);
            all.UnionWith(Places);
            all.UnionWith(Tables);
            all.UnionWith(Clauses);
            // These words belong to All but to none of the public groups.
            all.UnionWith(new[] {
                "ИСТИНА", "ЛЪЖА", "НИЩО", "НЕ", "С", "СУМА", "БРОЙ", "СРЕДНО",
                "НАЙ-МАЛКО", "НАЙ-МНОГО", "ВЗЕМИ", "НАДОЛУ", "НАГОРЕ",
                "СТОЙНОСТИТЕ", "НА", "НЕТО", "СТЪЛБОВЕ",
                "ЛИНИЯ", "КРЪГ", "ИЗБОР", "ЧИСЛОВО", "ТЕКСТОВО", "ПОЛЕ",
                "ПЛЪЗГАЧ", "ОТМЕТКА", "БУТОН", "ПАМЕТ", "ФАЙЛ", "ПАПКА",
                "НЯКОЛКО", "ДЕН", "РЕД", "EXCEL", "ЧЕТЕНЕ", "ЗАПИС", "ФАЙЛОВЕ",
                "РЪЧНО", "ВП"
            });
            return all;
        }

        // Words that introduce a statement at the start of a line.
        public static readonly HashSet<string> Statements = new HashSet<string>(StringComparer.Ordinal) {
            "АКО", "ЗА", "ДОКАТО", "ПРЕКЪСНИ", "ПРОДЪЛЖИ",
            "ИЗБЕРИ", "ФУНКЦИЯ", "ВЪРНИ", "ГЛОБАЛНА", "ОПИТАЙ", "СПРИ",
            "ЛОГ", "ЗАГЛАВИЕ", "ПОДЗАГЛАВИЕ", "ПИШИ",
            "ПОКАЗАТЕЛ", "ТАБЛИЦА", "ГРАФИКА", "SVG",
            "ИНФО", "УСПЕХ", "ПРЕДУПРЕЖДЕНИЕ", "ГРЕШКА",
            "РАЗДЕЛИТЕЛ", "КОЛОНИ", "РАЗДЕЛ", "ТАБОВЕ", "ПОКАЖИ",
            "ДОБАВИ", "ИЗНЕСИ", "ПРЕОБРАЗУВАЙ", "НАПРЕДЪК", "ПРЕМЕСТИ",
            "ПРОМЕНИ"
        };

        /// <summary>
        /// All five block words are also listed in Clauses, so a test against Clauses matches them
        /// too.
        /// </summary>
        public static readonly HashSet<string> BlockWords = new HashSet<string>(StringComparer.Ordinal) {
            "КРАЙ", "ИНАЧЕ", "СЛУЧАЙ", "ТАБ", "ПРИ"
        };

        public static readonly HashSet<string> Header = new HashSet<string>(StringComparer.Ordinal) {
            "СКРИПТ", "ВЕРСИЯ", "АВТОР", "ОПИСАНИЕ", "КАТЕГОРИЯ",
            "КЪДЕ", "ПРАВА", "ЛИМИТ", "ПЛЪГИН"
        };

        /// <summary>
        /// БАЗА is in both Places and Tables, so its role cannot be told from set membership alone.
        /// </summary>
        public static readonly HashSet<string> Places = new HashSet<string>(StringComparer.Ordinal) {
            "СТАРТ", "СМЕТКА", "ГРАФИК", "КОЛИЧЕСТВА", "БАЗА", "ВСЯКЪДЕ"
        };

        public static readonly HashSet<string> Tables = new HashSet<string>(StringComparer.Ordinal) {
            "МАРКИРОВКИ", "АРМИРОВКА", "РЕДОВЕ", "РЕСУРСИ", "ЗАДАЧИ", "ВРЪЗКИ",
            "МАШИНИ", "БАЗА", "БАЗА_АНАЛИЗИ", "БАЗА_РЕСУРСИ", "ИЗБРАНО", "ПРОЕКТ"
        };

        public static readonly HashSet<string> Clauses = new HashSet<string>(StringComparer.Ordinal) {
            "ОТ", "ДО", "СТЪПКА", "КЪДЕТО", "ГРУПИРАЙ", "ПОДРЕДИ", "ПЪРВИТЕ",
            "КАТО", "ПЪРВОНАЧАЛНО", "КЛЮЧ", "КРАЙ", "ИНАЧЕ", "СЛУЧАЙ", "ТАБ", "ПРИ",
            "В", "И", "ИЛИ", "СЪДЪРЖА", "ЗАПОЧВА", "МЕЖДУ", "ПО", "ОТВОРЕН", "ВСЕКИ"
        };

        /// <summary>
        /// Repeats the names in FunctionCatalog. Nothing here derives one list from the other, so
        /// the two agree only by being edited together.
        /// </summary>
        public static readonly HashSet<string> Functions = new HashSet<string>(StringComparer.Ordinal) {
            "ЗАКРЪГЛИ", "ЗАКРЪГЛИ_НАГОРЕ", "ЗАКРЪГЛИ_НАДОЛУ", "АБС", "МИН", "МАКС", "КОРЕН",
            "ЧИСЛО", "ТЕКСТ", "ФОРМАТ", "ДЪЛЖИНА", "ГОРНИ", "ДОЛНИ",
            "ЗАМЕНИ", "РАЗДЕЛИ", "СЪЕДИНИ", "ДОБАВИ", "ПОДРЕДИ", "УНИКАЛНИ", "СУМА", "СРЕДНО",
            "ТИП", "ДНЕС", "ДАТА", "ЧИСЛО_ТОЧКА",
            // Paths and files.
            "ИМЕ_НА_ФАЙЛ", "ИМЕ_БЕЗ_РАЗШИРЕНИЕ", "РАЗШИРЕНИЕ", "ПАПКА_НА",
            "СМЕНИ_РАЗШИРЕНИЕ", "ПЪТ", "ФАЙЛОВЕ", "СЪЩЕСТВУВА", "ПРОЧЕТИ",
            // Excel files and worksheets.
            "КНИГА", "ЛИСТ", "ЗАПИШИ", "ОФОРМИ", "ШИРИНИ", "ЗАМРАЗИ",
            "ФИЛТЪР", "ПЕЧАТ", "АДРЕС", "ПОСЛЕДЕН_РЕД"
        };

        // Built-in functions that may also be used as a table field.
        public static readonly HashSet<string> FunctionsThatAreFields = new HashSet<string>(StringComparer.Ordinal) {
            "ДЪЛЖИНА"
        };

        /// <summary>
        /// РАЗДЕЛ is also in Statements, СТЪПКА in Clauses, and ЗАПИС among the extra words of All.
        /// </summary>
        public static readonly HashSet<string> FieldsThatAreKeywords = new HashSet<string>(StringComparer.Ordinal) {
            "РАЗДЕЛ", "ЗАПИС", "СТЪПКА"
        };

        /// <summary>
        /// Must stay the last field. Static initializers run in text order, so if this line moved
        /// above the groups, CreateAll would pass null sets to UnionWith, which throws, and the
        /// class would fail with a TypeInitializationException.
        /// </summary>
        public static readonly HashSet<string> All = CreateAll();
    }
}
