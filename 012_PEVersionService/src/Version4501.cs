/*
 * Holds the release notes for 4.5.1, FullVersion 4501. Nine Feature entries cover inserting
 * analyses, new reference databases, resource sorting and a new analysis export type. There are
 * three Bug entries, and AddingTests is empty.
 */
using System;

namespace PEVersionService
{
    internal class Version4501 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 5;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Вмъкването само на анализ вече добавя и кода на позицията от, която е копиран.");
            // Five entries for the added databases, one per resource kind, each with its source
            // named in the text.
            AddFеаture("Добавена е база данни с видове позиции от наличните сметки (PE Explorer).");
            AddFеаture("Добавена е база данни с часови ставки (PE Explorer).");
            AddFеаture("Добавена е база данни с материали (PE Explorer).");
            AddFеаture("Добавена е база данни с механизация (PE Explorer).");
            AddFеаture("Добавена е база данни с други (PE Explorer).");
            AddFеаture("Добавени са команди за сортиране на ресурсите в анализ.");
            AddFеаture("Добавени са команди за сортиране на ресурсите във всички анализи.");
            AddFеаture("Добавен е нов тип експорт на анализи.");
        }

        public override void FixingBugs()
        {
            AddBug("Изчистен е е бъга с липсващи Нвр при отваряне на базата данни и с настроена запетайка за дробен разделител.");
            AddBug("Изчистен е бъга със смяна на опциите за търсене в базата данни.");
            // Recorded as a Bug entry, although its text is about documentation screenshots.
            AddBug("Актуализирани са всички screenshot'е в документацията");
        }

        public override void AddingTests()
        {
        }
    }
}
