/*
 * Release notes for version 7, cycle 2, release 10, the largest schedule update. It adds
 * standalone .pegantt schedules not tied to an estimate and spreadsheet import merged into one
 * split button. It also adds a financial schedule, progress and delay on the Gantt chart, split
 * tasks and zero-day events, and autosave with crash recovery for schedules and databases.
 */
namespace PEVersionService
{
    internal class Version7210 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 2;
            Release = 10;
        }

        public override void AddingFeatures()
        {
            AddFеаture("„Файл“ → „Нов график“: самостоятелен график (.pegantt), който не е обвързан със сметка - задачи и клонове с ръчно въведени количество, единична цена, Нвр и норма на механизацията, с всички изгледи на графика, печат и връщане на ход назад.");
            AddFеаture("В „Отвори“ импортът от Excel е в един бутон: „Импортирай сметка от Excel“, а от стрелката му - „Импортирай график от Excel“ (клоновете и позициите стават клонове и задачи на нов график).");
            AddFеаture("Финансов график: стойността на работите по седмици, декади, месеци, тримесечия или години, със или без натрупване.");
            AddFеаture("Прогрес на изпълнението и на актуването върху гант чарта: процент изпълнение на задачите, планът към статус датата и дните закъснение.");
            AddFеаture("Разцепване на задачи (прекъсване на работата) и събития с 0 дни в графика.");
            AddFеаture("Автоматичният запис и възстановяването след срив важат и за графиците (.pegantt) и за базите (.xdb).");
        }

        /// <summary>
        /// The fixes span several areas. Billing reports get contract value without add-ons, a
        /// remainder that reaches zero, unforeseen work outside the contract, estimate-style
        /// rounding and acts sorted by date. Add-ons such as VAT now load correctly on open, undo
        /// and variants. The rest cover schedule calculations and column layout, tolerant
        /// spreadsheet import, and .pe5 saving that warns before losing acts, schedule or variants.
        /// </summary>
        public override void FixingBugs()
        {
            AddBug("Справките на актуването: стойността по договор е без добавките и остатъкът по договора вече стига нула, непредвидените работи са извън договора, стойностите се закръглят като в сметката, а актовете се подреждат по дата.");
            AddBug("Добавките от файла (ДДС, непредвидени и др.) вече се зареждат вярно при отваряне, връщане на ход назад и варианти.");
            AddBug("Графикът: поправени са изчисленията на дните, механизацията, мрежовия график и приспаданията; ширината и подредбата на колоните се пазят във файла; изрязване и вмъкване на позиции в сметката не губи данните им в графика.");
            AddBug("Импортът от Excel не гърми при каквато и да е подредба на нивата и пропуска празните редове.");
            AddBug("Записът в стар формат (.pe5) пита, преди да загуби актовете, графика или вариантите, а при заключен файл предлага запис на друго място.");
        }

        public override void AddingTests()
        {
        }
    }
}
