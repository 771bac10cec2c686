/*
 * Holds the release notes for 4.1.1, FullVersion 4101, which cover the new group export module.
 * Its twenty-five Feature entries are one per export kind or option. Two Bug entries concern
 * branch sums of direct costs, and two Test entries concern automated calculation tests.
 */
using System;
namespace PEVersionService
{
    internal class Version4101 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 1;
            Release = 1;
        }

        /// <summary>
        /// One entry per export kind, kept in the order of the calls. The first announces the
        /// module itself.
        /// </summary>
        public override void AddingFeatures()
        {
            AddFеаture("Добавен е модул за групов експорт.");
            AddFеаture("Добавен е експорт на КСС.");
            AddFеаture("Добавен е експорт на КС.");
            AddFеаture("Добавен е експорт на Анализи.");
            AddFеаture("Добавен е експорт на Анализи с формули.");
            AddFеаture("Добавен е експорт на Анализи (съкратен формат).");
            AddFеаture("Добавен е експорт на Таблица производителност.");
            AddFеаture("Дебавен е експорт на Разпределение ресурси.");
            AddFеаture("Дебавен е експорт на Разпределение ресурси тип Труд.");
            AddFеаture("Дебавен е експорт на Разпределение ресурси тип Материали.");
            AddFеаture("Дебавен е експорт на Разпределение ресурси тип Механизация.");
            AddFеаture("Дебавен е експорт на Разпределение ресурси тип Други");
            AddFеаture("Дебавен е експорт на Акт 19.");
            AddFеаture("Дебавен е експорт на Акт 19 с материали.");
            AddFеаture("Дебавен е експорт на Единични цени.");
            AddFеаture("Дебавен е експорт на Преки разходи.");
            AddFеаture("Дебавен е експорт на Допълнителни разходи.");
            AddFеаture("Дебавен е експорт на Пълен експорт.");
            AddFеаture("Дебавен е експорт на Справка Труд.");
            AddFеаture("Дебавен е експорт на Справка Материали.");
            AddFеаture("Дебавен е експорт на Справка Механизация.");
            AddFеаture("Дебавен е експорт на Справка Други.");
            AddFеаture("Дебавен е експорт на Стандартен график.");
            AddFеаture("Дебавен е експорт на Стандартен график с формули.");
            // The last Feature entry adds the option to export the whole estimate or only a
            // selected part.
            AddFеаture("Дебавен е опция при експорта за цяла сметка или само избрана част от нея.");
        }

        public override void FixingBugs()
        {
            // The two Bug entries differ only in the cost type they name: materials and then
            // machinery.
            AddBug("Фиксиран е бъг със сумирането по клонове на преките разходи за материали.");
            AddBug("Фиксиран е бъг със сумирането по клонове на преките разходи за механизация.");
        }

        /// <summary>
        /// Both Test entries come before the Bug entries in Features, because AddingTests runs
        /// first.
        /// </summary>
        public override void AddingTests()
        {
            AddTest("Добавен е система за изчислителни автоматизирани тестове.");
            AddTest("Добавен е изчислителен автоматизиран тест за анализи.");
        }
    }
}
