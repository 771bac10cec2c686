/*
 * Holds the release notes for 4.6.1, FullVersion 4601. It has thirteen Feature entries on a
 * suppliers module, new dimensions, confirmation and search dialogs, quantity precision and
 * exports. It also has two Bug entries and no tests.
 */
using System;

namespace PEVersionService
{
    internal class Version4601 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 6;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Добавен е нов модул: Suppliers Managaer");
            AddFеаture("Създадена е интеграция със Suppliers Manager, като нов таб.");
            // The new time dimensions this entry lists are part of the text only; nothing here
            // defines them.
            AddFеаture("Разширение са възможностите на дименсии с добавянето на машино - месец, седмица, чад и минута.");
            AddFеаture("Добавен е диалог за потвърждаване при масово зануляване на коефициенти.");
            AddFеаture("Добавен е диалог за потвърждаване при масово заместване на часова ставка.");
            AddFеаture("Добавен е диалог за търсене в сметката.");
            AddFеаture("Добавен е функционалност за вмъкване вътре в диалога за търсене.");
            // Repeats an earlier entry word for word. Features is a plain list with no duplicate
            // check, so both items are kept and the text appears twice.
            AddFеаture("Добавен е диалог за търсене в сметката.");
            AddFеаture("Добавени са три нови команда за вмъкване в ресурсните справки.");
            AddFеаture("Добавена в настройка за смятане с количества до 4ти знак.");
            AddFеаture("Добавен е валидация за збаците на количеството.");
            AddFеаture("Добавен е експорт на график с ресурси.");
            AddFеаture("Добавен е валидация на дименсии при импорт от Excel.");
        }

        public override void FixingBugs()
        {
            // Two Bug entries, appended after all thirteen features.
            AddBug("Изчистен е бъг с редове, които не могат да се изтрият.");
            AddBug("Командата вмъкни само анализ вече работи не само за редове но и за анализи.");
        }

        public override void AddingTests()
        {
        }
    }
}
