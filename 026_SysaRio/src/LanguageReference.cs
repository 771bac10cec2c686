/*
 * Builds, once per process, a read-only handbook of the scripting language and answers lookups
 * against it. Create puts the hand-written entries of the fixed groups first, then one entry per
 * function from FunctionCatalog, then one per table from TableCatalog. Index maps each entry's
 * main word and its alternate words to that entry, so ForWord can resolve any keyword with a
 * single dictionary hit. Search filters the same list through ReferenceEntry.Matches, and ToText
 * walks Groups in declared order to print it. Static field initializers run in textual order, so
 * EntryList must be declared above ByWord.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SysaRio
{
    /// <summary>
    /// Справочникът на езика - записите по групи, с търсене по дума и по текст.
    /// </summary>
    public static class LanguageReference
    {
        /// <summary>
        /// These strings are both the printed group headings and the values stored in
        /// ReferenceEntry.Group. ToText compares the two with exact string equality, so an entry
        /// whose group text differs by even one character never appears in the printed handbook.
        /// </summary>
        public const string Statements = "Команди";
        public const string Queries = "Заявки";
        public const string Expressions = "Изрази и стойности";
        public const string Interface = "Интерфейс";
        public const string Fields = "Полета за въвеждане";
        public const string Actions = "Действия";
        public const string Header = "Главата на скрипта";
        public const string Functions = "Функции";
        public const string Tables = "Таблици";

        /// <summary>
        /// Sets the order of sections in ToText. A group constant that is not listed here still
        /// keeps its entries in Entries, ForWord and Search, but ToText never prints them.
        /// </summary>
        public static readonly string[] Groups =
        {
            Statements, Queries, Expressions, Interface, Fields, Actions, Header, Functions, Tables
        };

        /// <summary>
        /// Filled once by Create during type initialization. If this line moved below ByWord, Index
        /// would receive null and the type initializer would throw on the first use of the class.
        /// </summary>
        private static readonly List<ReferenceEntry> EntryList = Create();
        /// <summary>
        /// Uses ordinal comparison, so lookups are case- and form-sensitive. A lowercase spelling
        /// of an uppercase keyword finds nothing, and multi-word keys such as "ЗА ВСЕКИ" must match
        /// spaces and hyphens exactly.
        /// </summary>
        private static readonly Dictionary<string, ReferenceEntry> ByWord = Index(EntryList);

        /// <summary>
        /// Returns the backing list itself rather than a copy. Its order is the order Create
        /// produced: hand-written entries in group blocks, then functions sorted by name, then
        /// tables in catalog order.
        /// </summary>
        public static IList<ReferenceEntry> Entries => EntryList;

        /// <summary>
        /// Resolves a keyword or any of its alternate words to its entry, and returns null when the
        /// word is null or unknown. For example, "ВСЕКИ" and "ЗА ВСЕКИ" both return the for-each
        /// entry, while "ЗА" returns the counter-loop entry.
        /// </summary>
        public static ReferenceEntry ForWord(string word)
        {
            ReferenceEntry entry;
            // The null check comes before TryGetValue because a Dictionary throws
            // ArgumentNullException on a null key. A null word therefore yields null like any
            // other miss.
            return word != null && ByWord.TryGetValue(word, out entry) ? entry : null;
        }

        /// <summary>
        /// Leaves the matching rule entirely to ReferenceEntry.Matches and returns a new list on
        /// each call. Hits keep the order of EntryList, so hand-written entries come before
        /// function and table entries.
        /// </summary>
        public static IList<ReferenceEntry> Search(string text)
        {
            return EntryList.Where(x => x.Matches(text)).ToList();
        }

        /// <summary>Целият справочник като текст.</summary>
        public static string ToText()
        {
            StringBuilder sb = new StringBuilder();
            // The outer loop over Groups fixes the section order. The inner filter rescans the
            // whole list for each group, so within a section entries keep their EntryList order.
            foreach (string group in Groups)
            {
                // A group with no entries still prints its heading and the blank line that
                // follows.
                sb.AppendLine("== " + group);
                foreach (ReferenceEntry entry in EntryList.Where(x => x.Group == group))
                {
                    // Syntax strings can contain "\n" and are printed as they are, so their
                    // continuation lines get no indent. Only example lines are re-indented.
                    sb.AppendLine(entry.Syntax);
                    sb.AppendLine("  " + entry.Description);
                    // Reads Example.Length, so this relies on Example being non-null. Every call
                    // to E in this class passes a string: table entries get string.Empty, and
                    // FunctionExample returns string.Empty for names it does not know. Both cases
                    // skip the example line.
                    if (entry.Example.Length > 0)
                    {
                        // Every newline inside the example is followed by a fixed run of spaces.
                        // This lines up the later lines of a multi-line example under the text of
                        // the first line instead of starting them at column zero.
                        sb.AppendLine("  Пример: " + entry.Example.Replace("\n", "\n           "));
                    }
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the keyword map in a single pass over the entries. The first claim on a word
        /// wins: a later entry that reuses a main word or an alias never overwrites the earlier
        /// mapping. Because of this, earlier groups take priority over later ones, and hand-written
        /// entries take priority over catalog ones.
        /// </summary>
        private static Dictionary<string, ReferenceEntry> Index(IEnumerable<ReferenceEntry> entries)
        {
            Dictionary<string, ReferenceEntry> index = new Dictionary<string, ReferenceEntry>(StringComparer.Ordinal);
            foreach (ReferenceEntry entry in entries)
            {
                // A main word and an alias compete on equal terms. For example, "КАТО" is an alias
                // of both the ВЗЕМИ entry and the ПРЕОБРАЗУВАЙ entry; queries are added before
                // actions, so ForWord("КАТО") returns the ВЗЕМИ entry. Likewise "НА" resolves to
                // the СТОЙНОСТИТЕ НА entry, not to ПРЕМЕСТИ.
                if (!index.ContainsKey(entry.Word))
                {
                    index.Add(entry.Word, entry);
                }
                // A function or table whose name equals a keyword that was already indexed can
                // only be reached through Search or Entries. OtherWords is iterated without a null
                // check; entries built through E always carry an array.
                foreach (string alias in entry.OtherWords)
                {
                    // The ContainsKey test matters because Dictionary.Add throws on a duplicate
                    // key. One word shared by two entries would otherwise abort type
                    // initialization.
                    if (!index.ContainsKey(alias))
                    {
                        index.Add(alias, entry);
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Short factory that keeps the entry table readable. With params, a call that gives no
        /// alternate words passes an empty array rather than null.
        /// </summary>
        private static ReferenceEntry E(string group, string word, string syntax, string description, string example, params string[] otherWords)
        {
            return new ReferenceEntry(group, word, syntax, description, example, otherWords);
        }

        /// <summary>
        /// Assembles the full entry list in the order later used by Entries, Search and ToText.
        /// Hand-written entries come first, then generated ones.
        /// </summary>
        private static List<ReferenceEntry> Create()
        {
            // Within each group, entries are printed and searched in exactly the order written
            // here. Their example strings use "\n" for line breaks, which ToText re-indents.
            List<ReferenceEntry> result = new List<ReferenceEntry>
            {
                // ---- Команди ----
                E(Statements, "=", "име = израз\nиме += израз    име -= израз",
                    "Присвояване. Имената са с малки или смесени букви; променливата се създава с първото присвояване. Запис и списък се променят с r.поле = … и x[2] = ….",
                    "обем = СУМА ОБЕМ ОТ МАРКИРОВКИ\nобем += 1,5"),
                E(Statements, "АКО", "АКО условие\n  …\nИНАЧЕ АКО условие\n  …\nИНАЧЕ\n  …\nКРАЙ",
                    "Условие. Изпълнява първия клон, чието условие е истина. Лъжливи са ЛЪЖА, НИЩО, 0, „“, [] и {}.",
                    "АКО обем > 100\n  ПРЕДУПРЕЖДЕНИЕ „Голям обем“\nИНАЧЕ\n  УСПЕХ „Наред“\nКРАЙ", "ИНАЧЕ"),
                E(Statements, "ЗА ВСЕКИ", "ЗА ВСЕКИ име В израз\n  …\nКРАЙ",
                    "Цикъл по елементите на списък, по редовете на таблица, по буквите на текст или по полетата на запис.",
                    "ЗА ВСЕКИ м В МАРКИРОВКИ\n  ЛОГ м.ПРЕДМЕТ\nКРАЙ", "ВСЕКИ"),
                E(Statements, "ЗА", "ЗА име ОТ a ДО b [СТЪПКА s]\n  …\nКРАЙ",
                    "Цикъл с брояч. b е включено, СТЪПКА е 1 по подразбиране и може да е отрицателна.",
                    "ЗА i ОТ 1 ДО 10 СТЪПКА 2\n  ПИШИ i\nКРАЙ", "СТЪПКА"),
                E(Statements, "ДОКАТО", "ДОКАТО условие\n  …\nКРАЙ",
                    "Цикъл, докато условието е истина. Ограничението на стъпките пази от безкраен цикъл.",
                    "ДОКАТО x < 100\n  x = x * 2\nКРАЙ"),
                E(Statements, "ПРЕКЪСНИ", "ПРЕКЪСНИ\nПРОДЪЛЖИ",
                    "ПРЕКЪСНИ излиза от цикъла; ПРОДЪЛЖИ минава на следващата стъпка.",
                    "ЗА ВСЕКИ x В списък\n  АКО x = 0\n    ПРОДЪЛЖИ\n  КРАЙ\nКРАЙ", "ПРОДЪЛЖИ"),
                E(Statements, "ИЗБЕРИ", "ИЗБЕРИ израз\n  СЛУЧАЙ стойност; стойност\n  СЛУЧАЙ > 100\n  СЛУЧАЙ МЕЖДУ 1 И 5\n  ИНАЧЕ\nКРАЙ",
                    "Избор по случаи. Първият СЛУЧАЙ, който съвпадне, печели. Стойностите се сравняват с =, тоест и с шаблоните.",
                    "ИЗБЕРИ м.ВИД\n  СЛУЧАЙ „площ“\n    ПИШИ „площ“\n  ИНАЧЕ\n    ПИШИ „друго“\nКРАЙ", "СЛУЧАЙ"),
                E(Statements, "ФУНКЦИЯ", "ФУНКЦИЯ име(параметър; параметър = подразбиране)\n  …\n  ВЪРНИ израз\nКРАЙ",
                    "Функция на потребителя - само на най-горно ниво. Вижда глобалните променливи; присвояване вътре създава локална, освен ако името е с ГЛОБАЛНА.",
                    "ФУНКЦИЯ обем_на(ш; д; в = 0,2)\n  ВЪРНИ ш * д * в\nКРАЙ", "ВЪРНИ"),
                E(Statements, "ГЛОБАЛНА", "ГЛОБАЛНА име; име",
                    "Във функция: присвояването на тези имена променя глобалните променливи.",
                    "ГЛОБАЛНА общо"),
                E(Statements, "ОПИТАЙ", "ОПИТАЙ\n  …\nПРИ ГРЕШКА име\n  …\nКРАЙ",
                    "Хваща грешките при изпълнение; текстът на грешката е в името след ПРИ ГРЕШКА.",
                    "ОПИТАЙ\n  x = 1 / 0\nПРИ ГРЕШКА грешка\n  ПРЕДУПРЕЖДЕНИЕ грешка\nКРАЙ", "ПРИ"),
                E(Statements, "СПРИ", "СПРИ текст",
                    "Прекратява изпълнението; текстът излиза на мястото на скрипта като грешка.",
                    "АКО БРОЙ ОТ МАРКИРОВКИ = 0\n  СПРИ „Няма маркировки“\nКРАЙ"),
                E(Statements, "НАПРЕДЪК", "НАПРЕДЪК процент [; текст]",
                    "Докато върви дълго изчисление - процентът (0–100) и текстът в лентата на скрипта („Изчислява се… 45 % · …“), до „Спри“. Ползва се с ЛИМИТ в главата.",
                    "ЗА ВСЕКИ i В [1; 2; 3]\n  НАПРЕДЪК i * 33; „Итерация {i}“\nКРАЙ"),
                E(Statements, "ЛОГ", "ЛОГ израз; израз",
                    "Пише в конзолата на редактора („Ред N: …“). В прозореца на скрипта не се вижда.",
                    "ЛОГ „обем:“; обем"),

                // ---- Заявки ----
                E(Queries, "СУМА", "СУМА израз ОТ таблица [КЪДЕТО условие]",
                    "Сборът на израза по редовете (0 при празна таблица). Без ОТ СУМА е функцията СУМА(списък).",
                    "бетон = СУМА ОБЕМ ОТ МАРКИРОВКИ КЪДЕТО ПРЕДМЕТ = „Плочи*“"),
                E(Queries, "БРОЙ", "БРОЙ ОТ таблица [КЪДЕТО условие]",
                    "Броят на редовете. Без ОТ веднага след нея БРОЙ е полето БРОЙ (точките, прътите).",
                    "колони = БРОЙ ОТ МАРКИРОВКИ КЪДЕТО ПРЕДМЕТ = „Колони*“"),
                E(Queries, "СРЕДНО", "СРЕДНО израз ОТ таблица [КЪДЕТО условие]\nНАЙ-МАЛКО израз ОТ …\nНАЙ-МНОГО израз ОТ …",
                    "Средното, най-малката и най-голямата стойност; НИЩО при празна таблица. НАЙ-МАЛКО и НАЙ-МНОГО работят и с текст и дати.",
                    "най_висока = НАЙ-МНОГО ВИСОЧИНА ОТ МАРКИРОВКИ", "НАЙ-МАЛКО", "НАЙ-МНОГО"),
                E(Queries, "ВЗЕМИ", "ВЗЕМИ израз [КАТО име]; … ОТ таблица [КЪДЕТО условие]\n  [ГРУПИРАЙ ПО израз; …]\n  [ПОДРЕДИ ПО израз [НАДОЛУ]; …]\n  [ПЪРВИТЕ n]",
                    "Таблица от избраните колони. С ГРУПИРАЙ ПО всеки израз е групиращият или агрегат без ОТ (СУМА ОБЕМ, БРОЙ). Редовете без групиране пазят препратка към изходния ред (ПОКАЖИ, двоен клик).",
                    "ТАБЛИЦА ВЗЕМИ ПРЕДМЕТ; СУМА ОБЕМ КАТО обем ОТ МАРКИРОВКИ\n  ГРУПИРАЙ ПО ПРЕДМЕТ ПОДРЕДИ ПО обем НАДОЛУ", "КАТО", "ГРУПИРАЙ", "ПОДРЕДИ", "НАДОЛУ", "ПЪРВИТЕ"),
                E(Queries, "СТОЙНОСТИТЕ НА", "СТОЙНОСТИТЕ НА поле В таблица [КЪДЕТО условие]",
                    "Подреденият списък от различните стойности на полето (без празните): като числа, по първото число (котите) или по азбука.",
                    "нива = СТОЙНОСТИТЕ НА [Ниво] В МАРКИРОВКИ", "СТОЙНОСТИТЕ", "НА"),
                E(Queries, "КЪДЕТО", "… ОТ таблица КЪДЕТО условие",
                    "Условието към редовете. В него главна дума е поле на реда, а [Име] - допълнителна колона.",
                    "площ = СУМА ПЛОЩ ОТ МАРКИРОВКИ КЪДЕТО ВИСОЧИНА > 3 И [Ниво] = „+3,00“"),
                E(Queries, "ОТ", "израз ОТ „Предмет“ [И „Предмет“ …] [КЪДЕТО условие]",
                    "Кратка форма в количествата: сборът на израза по маркировките с тези предмети. Шаблоните с * важат.",
                    "кофраж = ПЛОЩ + ОБРАМЧВАНЕ ОТ „Плочи*“"),
                E(Queries, "НЕТО", "НЕТО „Предмет“",
                    "Количеството на предмета без отворите „Предмет — отвори“.",
                    "зидария = НЕТО „Зидария 25 см“"),

                // ---- Изрази и стойности ----
                E(Expressions, "ИСТИНА", "ИСТИНА   ЛЪЖА   НИЩО",
                    "Логическите стойности и липсата на стойност. НИЩО в аритметика е грешка; НИЩО & x дава текста на x.",
                    "готово = ЛЪЖА", "ЛЪЖА", "НИЩО"),
                E(Expressions, "И", "a И b    a ИЛИ b    НЕ a",
                    "Логическите връзки. И и ИЛИ изчисляват само колкото трябва и връщат операнда: ПАМЕТ.брой ИЛИ 0.",
                    "АКО обем > 10 И НЕ готово\n  ПИШИ обем\nКРАЙ", "ИЛИ", "НЕ"),
                E(Expressions, "В", "x В списък    x В текст",
                    "Дали x е в списъка (по =, с шаблоните) или в текста.",
                    "тегло = СУМА ТЕГЛО ОТ АРМИРОВКА КЪДЕТО Ø В [8; 10; 12]"),
                E(Expressions, "СЪДЪРЖА", "текст СЪДЪРЖА x    текст ЗАПОЧВА С x",
                    "Проверка на текст без значение на главни и малки.",
                    "стени = БРОЙ ОТ МАРКИРОВКИ КЪДЕТО ПРЕДМЕТ СЪДЪРЖА „стена“", "ЗАПОЧВА", "С"),
                E(Expressions, "МЕЖДУ", "x МЕЖДУ a И b",
                    "Дали x е между a и b, включително краищата. Сравненията не се верижат: вместо 1 < x < 5 се пише x МЕЖДУ 1 И 5.",
                    "етаж = БРОЙ ОТ МАРКИРОВКИ КЪДЕТО ВИСОЧИНА МЕЖДУ 2,5 И 3,2"),
                E(Expressions, "*", "„Плочи*“    „Колона ?“",
                    "Шаблон в текст: * е произволен текст, ? е един знак. Шаблонът е дясната страна на = и СЛУЧАЙ.",
                    "колони = БРОЙ ОТ МАРКИРОВКИ КЪДЕТО ПРЕДМЕТ = „Колони*“"),
                E(Expressions, "&", "a & b",
                    "Слепва текстовете на двете страни. „…{израз}…“ замества израза в текста.",
                    "ПИШИ „Обем: {ЗАКРЪГЛИ(обем; 2)} куб.м“"),
                E(Expressions, "[ ]", "[1; 2; „три“]    {име: „Колони“; обем: 12,5}    [Колона]",
                    "Списък и запис. В заявка [Име] е допълнителна колона на реда. Индексите на списъка са от 1; x[-1] е последният.",
                    "р = {име: „Плоча“; обем: 12,5}\nПИШИ р.обем"),
                E(Expressions, "ПАМЕТ", "ПАМЕТ.поле",
                    "Запис, който оцелява между изпълненията; липсващо поле е НИЩО.",
                    "ПАМЕТ.брой = (ПАМЕТ.брой ИЛИ 0) + 1"),

                // ---- Интерфейс ----
                E(Interface, "ЗАГЛАВИЕ", "ЗАГЛАВИЕ текст\nПОДЗАГЛАВИЕ текст",
                    "Заглавие и подзаглавие.",
                    "ЗАГЛАВИЕ „Бетон по нива“", "ПОДЗАГЛАВИЕ"),
                E(Interface, "ПИШИ", "ПИШИ израз",
                    "Текст или число - абзац; списък - с точки; запис - „име: стойност“; таблица - като ТАБЛИЦА.",
                    "ПИШИ „Общо: {обем} куб.м“"),
                E(Interface, "ПОКАЗАТЕЛ", "ПОКАЗАТЕЛ етикет; стойност [; мярка]",
                    "Голямо число с етикет и мярка (до 2 знака, с разделител на хилядите).",
                    "ПОКАЗАТЕЛ „Бетон“; ЗАКРЪГЛИ(бетон; 2); „куб.м“"),
                E(Interface, "ТАБЛИЦА", "ТАБЛИЦА израз",
                    "Таблица; подрежда се по колона, а двоен клик на ред показва реда в модула.",
                    "ТАБЛИЦА ВЗЕМИ ПРЕДМЕТ; ПЛОЩ ОТ МАРКИРОВКИ"),
                E(Interface, "ГРАФИКА", "ГРАФИКА СТЪЛБОВЕ | ЛИНИЯ | КРЪГ таблица; „колона на оста“; „колона на стойността“",
                    "Графика от таблица; колоната на стойността е числова.",
                    "ГРАФИКА СТЪЛБОВЕ по_нива; „ниво“; „обем“", "СТЪЛБОВЕ", "ЛИНИЯ", "КРЪГ"),
                E(Interface, "SVG", "SVG текст",
                    "Рисунка от SVG текст - графици, схеми, профили. Рисуват се svg, g, rect, circle, ellipse, line, polyline, polygon, path и text с fill, stroke, opacity, transform и style; другото се пропуска. <svg> иска width и height или viewBox. Числата в points, d и viewBox - с точка: ЧИСЛО_ТОЧКА(x). Десен бутон - „Запази като SVG/PNG“.",
                    "svg = „<svg viewBox=\"0 0 200 60\">“\nЗА ВСЕКИ р В [{x: 10; w: 120}; {x: 30; w: 60}]\n  svg = svg + „<rect x=\"{р.x}\" y=\"10\" width=\"{р.w}\" height=\"16\" fill=\"#2E6FD8\"/>“\nКРАЙ\nSVG svg + „</svg>“"),
                E(Interface, "ИНФО", "ИНФО текст\nУСПЕХ текст\nПРЕДУПРЕЖДЕНИЕ текст\nГРЕШКА текст",
                    "Съобщение в цветна рамка.",
                    "ПРЕДУПРЕЖДЕНИЕ „Няма маркировки за това ниво“", "УСПЕХ", "ПРЕДУПРЕЖДЕНИЕ", "ГРЕШКА"),
                E(Interface, "РАЗДЕЛИТЕЛ", "РАЗДЕЛИТЕЛ",
                    "Хоризонтална линия.",
                    "РАЗДЕЛИТЕЛ"),
                E(Interface, "КОЛОНИ", "КОЛОНИ n\n  …\nКРАЙ",
                    "Елементите вътре се подреждат в n колони (1 до 6), по кръга.",
                    "КОЛОНИ 2\n  ПОКАЗАТЕЛ „Бетон“; бетон; „куб.м“\n  ПОКАЗАТЕЛ „Кофраж“; кофраж; „кв.м“\nКРАЙ"),
                E(Interface, "РАЗДЕЛ", "РАЗДЕЛ текст [ОТВОРЕН]\n  …\nКРАЙ",
                    "Сгъваем раздел; ОТВОРЕН - разгънат в началото.",
                    "РАЗДЕЛ „Подробно“\n  ТАБЛИЦА МАРКИРОВКИ\nКРАЙ", "ОТВОРЕН"),
                E(Interface, "ТАБОВЕ", "ТАБОВЕ\n  ТАБ текст\n    …\n  ТАБ текст\n    …\nКРАЙ",
                    "Табове; избраният таб се помни.",
                    "ТАБОВЕ\n  ТАБ „Бетон“\n    ПИШИ бетон\n  ТАБ „Кофраж“\n    ПИШИ кофраж\nКРАЙ", "ТАБ"),

                // ---- Полета за въвеждане ----
                E(Fields, "ИЗБОР", "x = ИЗБОР етикет ОТ списък [ПЪРВОНАЧАЛНО v] [КЛЮЧ к]",
                    "Падащ списък. Без ПЪРВОНАЧАЛНО - първият елемент. Стойността се пази между изпълненията.",
                    "ниво = ИЗБОР „Ниво“ ОТ СТОЙНОСТИТЕ НА [Ниво] В МАРКИРОВКИ"),
                E(Fields, "ЧИСЛОВО ПОЛЕ", "x = ЧИСЛОВО ПОЛЕ етикет [ОТ a ДО b] [СТЪПКА s] [ПЪРВОНАЧАЛНО v] [КЛЮЧ к]",
                    "Поле за число; стойността се държи в [a; b].",
                    "дебелина = ЧИСЛОВО ПОЛЕ „Дебелина, см“ ОТ 5 ДО 50 ПЪРВОНАЧАЛНО 20", "ЧИСЛОВО", "ПОЛЕ"),
                E(Fields, "ТЕКСТОВО ПОЛЕ", "x = ТЕКСТОВО ПОЛЕ етикет [ПЪРВОНАЧАЛНО v] [КЛЮЧ к]",
                    "Поле за текст.",
                    "търсене = ТЕКСТОВО ПОЛЕ „Предмет съдържа“", "ТЕКСТОВО"),
                E(Fields, "ПЛЪЗГАЧ", "x = ПЛЪЗГАЧ етикет ОТ a ДО b [СТЪПКА s] [ПЪРВОНАЧАЛНО v] [КЛЮЧ к]",
                    "Плъзгач за число; новото изпълнение е след кратка пауза.",
                    "брой = ПЛЪЗГАЧ „Колко позиции“ ОТ 5 ДО 50 ПЪРВОНАЧАЛНО 10"),
                E(Fields, "ОТМЕТКА", "x = ОТМЕТКА етикет [ПЪРВОНАЧАЛНО ИСТИНА] [КЛЮЧ к]",
                    "Отметка - ИСТИНА или ЛЪЖА.",
                    "само_видими = ОТМЕТКА „Само видимите“ ПЪРВОНАЧАЛНО ИСТИНА"),
                E(Fields, "БУТОН", "АКО БУТОН етикет [КЛЮЧ к]\n  …\nКРАЙ",
                    "Бутон. ИСТИНА е само в изпълнението след натискането му - там са позволени действията.",
                    "АКО БУТОН „Прехвърли в сметката“\n  ДОБАВИ РЕД В СМЕТКА „“; „Бетон“; „куб.м“; бетон\nКРАЙ"),
                E(Fields, "ФАЙЛ", "x = ФАЙЛ етикет [ТИП „.pe7; .pe5“] [НЯКОЛКО] [ПЪРВОНАЧАЛНО път] [КЛЮЧ к]",
                    "Избор на файл с „Избери…“: пълният път или празно, докато не е избран; с НЯКОЛКО - списък от пътища. ТИП ограничава разширенията. Самият избор не иска права - ПРОЧЕТИ и ПРЕОБРАЗУВАЙ искат ПРАВА ФАЙЛОВЕ.",
                    "сметки = ФАЙЛ „Сметки“ ТИП „.pe5; .pe4; .efo“ НЯКОЛКО", "ТИП", "НЯКОЛКО"),
                E(Fields, "ПАПКА", "x = ПАПКА етикет [ПЪРВОНАЧАЛНО път] [КЛЮЧ к]",
                    "Избор на папка - за масова операция с ФАЙЛОВЕ(папка; „*.pe5“). Пълният път или празно, докато не е избрана.",
                    "папка = ПАПКА „Папка със сметките“\nАКО папка\n  ТАБЛИЦА ФАЙЛОВЕ(папка; „*.pe5“; ИСТИНА)\nКРАЙ"),
                E(Fields, "ПЪРВОНАЧАЛНО", "… ПЪРВОНАЧАЛНО стойност",
                    "Стойността на полето при първото изпълнение.",
                    "клас = ИЗБОР „Клас“ ОТ [„В20“; „В25“] ПЪРВОНАЧАЛНО „В25“"),
                E(Fields, "КЛЮЧ", "… КЛЮЧ текст",
                    "Изричният ключ на полето - когато етикетът се мени или полето е в цикъл.",
                    "x = ОТМЕТКА (име) КЛЮЧ („отметка_“ & име)"),

                // ---- Действия ----
                E(Actions, "ПОКАЖИ", "ПОКАЖИ ред",
                    "Избира реда (маркировка, позиция, задача) в модула. Само след натискане на БУТОН.",
                    "АКО БУТОН „Покажи най-високата“\n  ПОКАЖИ (ВЗЕМИ ПРЕДМЕТ ОТ МАРКИРОВКИ ПОДРЕДИ ПО ВИСОЧИНА НАДОЛУ ПЪРВИТЕ 1)[1]\nКРАЙ"),
                E(Actions, "ДОБАВИ РЕД", "ДОБАВИ РЕД В СМЕТКА код; наименование; мярка; количество [; бележка]",
                    "Ред в сметката - след натискане на БУТОН, с преглед и потвърждение, една стъпка в „Назад“. Иска ПРАВА ЗАПИС В СМЕТКА.",
                    "ДОБАВИ РЕД В СМЕТКА „“; „Бетон {клас}“; „куб.м“; ЗАКРЪГЛИ(бетон; 2)", "РЕД"),
                E(Actions, "ИЗНЕСИ", "ИЗНЕСИ таблица В EXCEL име_на_файла\nИЗНЕСИ книга В EXCEL име_на_файла",
                    "Записва в Excel („Запази като“): таблицата - с удебелен заглавен ред и филтър; книгата от КНИГА() - оформена от скрипта, с формулите (Excel ги смята при отваряне). Само след натискане на БУТОН; след записа лентата предлага „Отвори“.",
                    "АКО БУТОН „Excel“\n  ИЗНЕСИ по_нива В EXCEL „Бетон по нива“\nКРАЙ", "EXCEL"),
                E(Actions, "ПРЕМЕСТИ", "ПРЕМЕСТИ задача НА ДЕН ден",
                    "Новото начало на задача от графика - денят, както в графика (първият е 1, като НАЧАЛО_ДЕН); задачата е ред от ЗАДАЧИ или номерът ѝ. За резултата на изчисление (RCPSP): програмата налага началата с организационни връзки КН, които се виждат в „Предшественици“ (с „орг“); новото прилагане сменя старите. Само след натискане на БУТОН и с ПРАВА ЗАПИС В ГРАФИК: в края потребителят вижда задачите със старото и новото начало и потвърждава; записът е една стъпка в „Назад“.",
                    "АКО БУТОН „Приложи в графика“\n  ЗА ВСЕКИ з В ЗАДАЧИ\n    ПРЕМЕСТИ з НА ДЕН начала[з.НОМЕР]\n  КРАЙ\nКРАЙ", "НА", "ДЕН"),
                E(Actions, "ПРОМЕНИ", "ПРОМЕНИ ред.ПОЛЕ = стойност",
                    "Сменя число в показаната сметка: ЦЕНА, НОРМА и К на ресурс (ред от РЕСУРСИ) или КОЛИЧЕСТВО на позиция (ред от РЕДОВЕ или ИЗБРАНО). Ресурс, общ за няколко анализа, се сменя веднъж. Само след натискане на БУТОН и с ПРАВА ЗАПИС В СМЕТКА: в края потребителят вижда промените (сега → ново) и потвърждава; записът е една стъпка в „Назад“.",
                    "к = ЧИСЛОВО ПОЛЕ „Коефициент“ ОТ 0,01 ДО 100 СТЪПКА 0,01 ПЪРВОНАЧАЛНО 1,1\nАКО БУТОН „Приложи“\n  ЗА ВСЕКИ р В РЕСУРСИ\n    АКО р.ВИД = „материал“\n      ПРОМЕНИ р.ЦЕНА = р.ЦЕНА * к\n    КРАЙ\n  КРАЙ\nКРАЙ"),
                E(Actions, "ПРЕОБРАЗУВАЙ", "ПРЕОБРАЗУВАЙ файл В нов_файл [КАТО вид]",
                    "Готово преобразуване на програмата, по разширенията: сметка .pe5, .pe4 или .efo в .pe7 и .pe7 в .pe5; сметка в Excel КАТО „КСС“, „КС“, „АНАЛИЗИ“, „АНАЛИЗИ С ФОРМУЛИ“ или „АНАЛИЗИ СЪКРАТЕНО“ (няколко - с „;“, лист на вид), в количества .peq или в график .pegantt; проектосметка .peq в сметка или в КС (.xlsx); КС от Excel в сметка (позициите без анализи). Само след натискане на БУТОН и с ПРАВА ФАЙЛОВЕ: в края потребителят вижда списъка и потвърждава, съществуващият файл се пази като .bak, а накрая има отчет по файл.",
                    "папка = ПАПКА „Стари сметки“\nАКО БУТОН „Към .pe7“\n  ЗА ВСЕКИ ф В ФАЙЛОВЕ(папка; „*.pe5; *.pe4“)\n    ПРЕОБРАЗУВАЙ ф В СМЕНИ_РАЗШИРЕНИЕ(ф; „.pe7“)\n  КРАЙ\nКРАЙ", "КАТО"),

                // ---- Главата на скрипта ----
                E(Header, "СКРИПТ", "СКРИПТ „Име“\nВЕРСИЯ „1.0“\nАВТОР „…“\nОПИСАНИЕ „…“",
                    "Главата - редовете в началото на файла. Със СКРИПТ „Име“ файлът от папката излиза в модулите; без него се пуска само в модула „Скриптове“. Старото ПЛЪГИН също се приема.",
                    "СКРИПТ „Бетон по нива“\nВЕРСИЯ „1.0“\nАВТОР „Мария Стоянова“", "ВЕРСИЯ", "АВТОР", "ОПИСАНИЕ", "ПЛЪГИН"),
                E(Header, "КАТЕГОРИЯ", "КАТЕГОРИЯ „Име“",
                    "Групира сходни скриптове: в таба „Скриптове“ скриптовете от една категория са един падащ бутон с името ѝ, а в мениджъра и в модула „Скриптове“ са заедно. Без категория скриптът е отделен бутон.",
                    "СКРИПТ „Мрежов график“\nКАТЕГОРИЯ „RCPSP“\nКЪДЕ ГРАФИК"),
                E(Header, "КЪДЕ", "КЪДЕ СТАРТ; СМЕТКА; ГРАФИК; КОЛИЧЕСТВА; БАЗА | ВСЯКЪДЕ",
                    "Къде излиза скриптът: бутон в таба „Скриптове“ на модула или карта на началния екран (СТАРТ).",
                    "КЪДЕ КОЛИЧЕСТВА; СМЕТКА", "СТАРТ", "ВСЯКЪДЕ"),
                E(Header, "ПРАВА", "ПРАВА ЧЕТЕНЕ; ЗАПИС В СМЕТКА; ЗАПИС В ГРАФИК; ФАЙЛОВЕ",
                    "Правата - ЧЕТЕНЕ по подразбиране. ЗАПИС В СМЕТКА позволява ДОБАВИ РЕД и ПРОМЕНИ, ЗАПИС В ГРАФИК - ПРЕМЕСТИ, а ФАЙЛОВЕ - ФАЙЛОВЕ(), СЪЩЕСТВУВА, ПРОЧЕТИ и ПРЕОБРАЗУВАЙ; потребителят ги разрешава при първото пускане.",
                    "ПРАВА ЧЕТЕНЕ; ЗАПИС В СМЕТКА", "ЧЕТЕНЕ", "ЗАПИС"),
                E(Header, "ЛИМИТ", "ЛИМИТ секунди",
                    "По-дълго изпълнение за сложни изчисления (RCPSP, оптимизации): от 3 до 600 секунди вместо 3, без лимита на стъпките. Изчислението е във фонов режим; лентата показва „Изчислява се…“ с НАПРЕДЪК и „Спри“. Изчисление след бутон не се прекъсва от промяна на данните.",
                    "СКРИПТ „Разпределение по ресурси“\nКАТЕГОРИЯ „RCPSP“\nКЪДЕ ГРАФИК\nЛИМИТ 60"),
            };

            // ---- Функции - от каталога ----
            foreach (FunctionInfo function in FunctionCatalog.All.OrderBy(x => x.Name, StringComparer.Ordinal))
            {
                // Functions are ordered by name with ordinal comparison, so Cyrillic names sort by
                // character code, not by culture rules. They get no alternate words, so ForWord
                // finds them only by their exact Name. The example text is looked up by that same
                // name.
                result.Add(E(Functions, function.Name, function.Signature, function.Description, FunctionExample(function.Name)));
            }

            // ---- Таблици - от каталога ----
            foreach (TableInfo table in TableCatalog.All)
            {
                // Builds a trailing sentence that lists field names separated by commas. For a
                // table with fields A and B this gives "Полета: A, B."; a table with no fields
                // gets an empty string, and its description ends in ". ".
                string fields = table.Fields.Count > 0
                    ? "Полета: " + string.Join(", ", table.Fields.Select(x => x.Name)) + "."
                    : string.Empty;
                // The table name serves as both the keyword and the syntax line, and the example
                // is always empty, so ToText prints only the name and the description. The catalog
                // description is capitalized and given a closing period before the field list.
                result.Add(E(Tables, table.Name, table.Name, Capitalize(table.Description) + ". " + fields, string.Empty));
            }
            return result;
        }

        /// <summary>
        /// Only the workbook-building functions get an example; every other name returns
        /// string.Empty, which ToText treats as "no example". The snippets build on each other: the
        /// book variable к from the КНИГА example is passed to ЛИСТ, and the sheet л from ЛИСТ is
        /// used by ЗАПИШИ, ОФОРМИ and the rest. Each snippet read alone assumes those earlier
        /// variables exist.
        /// </summary>
        private static string FunctionExample(string name)
        {
            switch (name)
            {
                case "КНИГА":
                    return "к = КНИГА({шрифт: „Arial“; размер: 10})\nл = ЛИСТ(к; „КСС“)\nЗАПИШИ(л; „A1“; „Количествено-стойностна сметка“)\nАКО БУТОН „Excel“\n  ИЗНЕСИ к В EXCEL „КСС“\nКРАЙ";
                case "ЛИСТ":
                    return "л = ЛИСТ(к; „КСС“; {мрежа: ЛЪЖА; мащаб: 90})";
                case "ЗАПИШИ":
                    // Besides writing rows, this example shows ПОСЛЕДЕН_РЕД and АДРЕС being
                    // combined to build a formula range and a total cell below the data.
                    return "ЗАПИШИ(л; „A4“; [„№“; „Наименование“; „Количество“; „Цена“; „Стойност“])\nпозиции = ВЗЕМИ НОМЕР; ПОЗИЦИЯ; КОЛИЧЕСТВО; ЕДИНИЧНА_ЦЕНА ОТ РЕДОВЕ\nЗАПИШИ(л; „A5“; позиции)\nпоследен = ПОСЛЕДЕН_РЕД(л)\nЗАПИШИ(л; АДРЕС(5; 5; последен; 5); „=ROUND(C5*D5; 2)“)\nл[АДРЕС(последен + 1; 5)] = „=SUM(E5:E{последен})“";
                case "ОФОРМИ":
                    return "ОФОРМИ(л; „A4:E4“; {дебел: ИСТИНА; фон: „светлосиньо“; рамка: „тънка“; хоризонтално: „център“; пренасяне: ИСТИНА})\nОФОРМИ(л; „C5:E40“; {формат: „# ##0,00“})\nОФОРМИ(л; „A1:E1“; {обедини: ИСТИНА; размер: 14})";
                case "ШИРИНИ":
                    return "ШИРИНИ(л; [6; 60; 12; 12; 14])";
                case "ЗАМРАЗИ":
                    return "ЗАМРАЗИ(л; „A5“)";
                case "ФИЛТЪР":
                    return "ФИЛТЪР(л; „A4:E40“)";
                case "ПЕЧАТ":
                    return "ПЕЧАТ(л; {хартия: „A4“; ориентация: „книжна“; побери: „ширина“; повтаряй: „4“; долу: „Стр. &P от &N“})";
                case "АДРЕС":
                    return "обхват = АДРЕС(5; 1; 40; 5)";
                case "ПОСЛЕДЕН_РЕД":
                    return "р = ПОСЛЕДЕН_РЕД(л) + 1";
            }
            // The fall-through value for any name without a case, including null.
            return string.Empty;
        }

        /// <summary>
        /// Uppercases only the first character with the invariant culture and leaves the rest as it
        /// is; "abc def" becomes "Abc def". Null or empty input gives an empty string instead of
        /// throwing on text[0].
        /// </summary>
        private static string Capitalize(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
