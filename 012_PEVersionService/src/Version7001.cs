/*
 * Release notes for version 7, cycle 0, release 1. They cover much faster start-up, databases
 * loaded in the background, Undo/Redo that groups quick edits into one step, a cached license
 * check, and precompilation at install.
 */
namespace PEVersionService
{
    internal class Version7001 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 0;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Многократно по-бързо стартиране на програмата.");
            AddFеаture("Базите с анализи и технологиите се зареждат на заден план след показването на прозореца.");
            AddFеаture("Нова Undo/Redo система: серия от бързи промени се връща като една стъпка, а селекцията и фокусът се запазват.");
            AddFеаture("Кеширана лицензна проверка - програмата не чака интернет при стартиране.");
            AddFеаture("Предварителна компилация (NGEN) при инсталация за по-бърз студен старт.");
        }

        /// <summary>
        /// Both entries go through AddBug, though the second records removed modules rather than a
        /// fixed fault.
        /// </summary>
        public override void FixingBugs()
        {
            AddBug("Селекцията със стрелките маркира целия ред в основната таблица.");
            AddBug("Премахнати са неподдържаните модули PE Explorer, Suppliers Manager и PIPSMR.");
        }

        public override void AddingTests()
        {
        }
    }
}
