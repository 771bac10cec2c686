/*
 * Holds the release notes for 4.2.1, FullVersion 4201. Five Feature entries cover the labour,
 * materials, machinery and other breakdown tables and the documentation system. Thirteen Bug
 * entries and three Test entries follow.
 */
using System;

namespace PEVersionService
{
    internal class Version4201 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 2;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            // Four table entries in the same resource order used elsewhere: labour, materials,
            // machinery, other.
            AddFеаture("Добавен е нова таблица: Разбивка труд");
            AddFеаture("Добавен е нова таблица: Разбивка материали");
            AddFеаture("Добавен е нова таблица: Разбивка механизация");
            AddFеаture("Добавен е нова таблица: Разбивка други");
            AddFеаture("Добавен е система за документация.");
        }

        /// <summary>
        /// Thirteen entries mixing fixes for exports, dialogs and the object information fields.
        /// They land after the three tests in Features.
        /// </summary>
        public override void FixingBugs()
        {
            AddBug("Фиксиран е бъга с оставащи помощни прозорци след затваряне на програмата.");
            AddBug("Фиксиран е бъга с липсващата колоно за печалба в таблицата за начисления.");
            AddBug("Фиксиран е бъга с липсващият диалогов прозорец при командата 'Вмъкни само анализ'.");
            AddBug("Фиксиран е бъга с двойно добавяне на РН при ресурси с еднакво име, когато е стартирана командата за рекапитулиране на анализ.");
            AddBug("Фиксиран е бъга с единичната цена при експортиране в Excel.");
            AddBug("Фиксиран е бъга с хвърляне на exception при маркиране на ред с празен анализ.");
            AddBug("Фиксиран е бъга с грешно име на sheet в експортиа на справките за ресурси.");
            AddBug("Фиксиран е бъга с нестартиращ се файл след експорта на справките за ресурси.");
            AddBug("Оправено е грешното описание на настройката за височина на анализа.");
            AddBug("Добавено е пренасянето на нови редови и е добаен скролбар на описанието на обекта.");
            AddBug("Добавени са тултипове на всички полета за информация на обектата.");
            AddBug("Фиксиран е бъг с уеднаквяване на експортите на анализ между генериран файл и копирано съдържание.");
            AddBug("Фиксиран е бъг в експорта на разбивката за единична цена.");
        }

        /// <summary>
        /// Test entries on automation for КСС and the unit-price breakdown, and on unit tests for
        /// rounding edge values.
        /// </summary>
        public override void AddingTests()
        {
            AddTest("Добавена е тестова автоматизация за КСС");
            AddTest("Добавена е тестова автоматизация за разбивката на единичната цена");
            AddTest("Добавени са нови unit тестове със специфични гранични стойности на закръгленията.");
        }
    }
}
