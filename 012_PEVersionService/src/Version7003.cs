/*
 * Release notes for version 7, cycle 0, release 3. They cover silent automatic update checks with
 * verified downloads, a rewritten help with partial-word search, Help tabs in two subprograms, and
 * construction technologies split out. The fixes cover user dimensions blocking start-up and
 * search-and-insert options.
 */
namespace PEVersionService
{
    internal class Version7003 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 0;
            Release = 3;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Автоматични ъпдейти: тиха проверка след стартиране, изтегляне с прогрес и проверка на файла.");
            AddFеаture("Изцяло обновена помощ с раздели за График, Актуване и Начисления и търсене по част от дума.");
            AddFеаture("Таб „Помощ“ в подпрограмите Актуване и График.");
            AddFеаture("Строителните технологии са отделени - ще бъдат самостоятелна програма.");
        }

        public override void FixingBugs()
        {
            AddBug("Промяна по потребителските дименсии можеше да блокира следващото стартиране на програмата.");
            AddBug("„Вмъкни“ и „Вмъкни във всички открити“ в търсенето не работеха с копиран анализ или ресурс.");
            AddBug("Отметката „Търси в анализа на позицията“ не действаше самостоятелно.");
        }

        public override void AddingTests()
        {
        }
    }
}
