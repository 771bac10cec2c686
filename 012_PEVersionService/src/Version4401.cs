/*
 * Holds the release notes for 4.4.1, FullVersion 4401. It has twelve Feature entries on new
 * panels, speed-ups and database search options. It also has four Bug entries on grouping,
 * undo/redo and rounding display, and one Test entry.
 */
using System;

namespace PEVersionService
{
    internal class Version4401 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 4;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            // The first four entries name the new panels, one per call.
            AddFеаture("Добавен е нов панел за анализ.");
            AddFеаture("Добавен е панел за единични резултати.");
            AddFеаture("Добавен е панел за крайни резултати.");
            AddFеаture("Добавен е панел за резултати за времето.");
            AddFеаture("Оптимизирана е скоростта за зареждане на програмата.");
            AddFеаture("Оптимизирано е времето за стартиране на базата даннни.");
            AddFеаture("Оптимизирано е времето за търсене при базата данни.");
            AddFеаture("Премахната е настройката за височина на анализа.");
            AddFеаture("Добавени са настроки за търсене в базата данни.");
            AddFеаture("Добавени са опции за търсене по Нвр и по име на ресурси в анализи в базата данни.");
            AddFеаture("Оптимизирани са видовете таблици на основната.");
            AddFеаture("Актуализирана е базата данни Box.");
        }

        public override void FixingBugs()
        {
            // Bug entries are appended after the single test entry below.
            AddBug("Оправена е липсата на актуализация при групирането на анализ.");
            AddBug("Фиксиран е бъгът с актуализацията на броят на ходовете за undo и redo.");
            AddBug("Фиксиран е бъгът с актуализация на бутоните за undo и redo.");
            AddBug("Фирсиран е бъга с визуализацията на закръгленията във видове таблици.");
        }

        public override void AddingTests()
        {
            // One Test entry, on search with logical and, or and phrase matching.
            AddTest("Добавени са тестове за търсене с логическо и, или и по фраза.");
        }
    }
}
