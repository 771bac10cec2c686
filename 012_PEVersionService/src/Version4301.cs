/*
 * Holds the release notes for 4.3.1, FullVersion 4301. The Feature entries cover the dimension
 * system and error viewing, and one Test entry covers dimension conversion.
 */
using System;

namespace PEVersionService
{
    internal class Version4301 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 3;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            // The entry ending in a colon is followed by sub-items added as separate Feature
            // entries. They read as one group only because list order keeps them together, so
            // inserting a call between them would split the group.
            AddFеаture("Добавяне на система с дименсии:");
            AddFеаture("основа");
            AddFеаture("интерфейс за управление на дименсиите");
            AddFеаture("генератор за конвертиране");
            AddFеаture("валидация за дименсии");
            AddFеаture("валидация при добавяне от базата данни с опции за корекция");
            // Same pattern: this entry is followed by its single sub-item on the status-bar error
            // list.
            AddFеаture("Добавяне на функционалност за преглед на грешки в Release");
            AddFеаture("списък с грешките в статусбара");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
            AddTest("Добавен е тест за конвертиране на дименсии.");
        }
    }
}
