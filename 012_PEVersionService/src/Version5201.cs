/*
 * Holds the release notes for 5.2.1, FullVersion 5201. Six Feature entries cover flat-price and
 * КСС import, analysis export and generation, validation and indexed database search. The Bug and
 * Test lists stay empty.
 */
using System;
namespace PEVersionService
{
    internal class Version5201 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 5;
            Cycle = 2;
            Release = 1;
        }
        public override void AddingFeatures()
        {
            // Each call adds one item. The six texts become six separate Feature entries in the
            // order written.
            AddFеаture("Добавен е импорт за плоски цени.");
            AddFеаture("Добавен е разширен импрот на КСС.");
            AddFеаture("Експорта на анализи вече добавя и плоските редове.");
            AddFеаture("Добавен е нов генератор за анализи.");
            AddFеаture("Добавена е нова валидация.");
            AddFеаture("Добавено е индексно търсене в базата данни.");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
