/*
 * Release notes for version 7, cycle 0, release 2, all features. They add a Schedule subprogram
 * kept in sync with the estimate, with a linear Gantt view, an event network with critical path,
 * workforce diagrams with К1 and К2, machinery and material charts, a task dialog, and print or
 * PDF from A4 to A0.
 */
namespace PEVersionService
{
    internal class Version7002 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 0;
            Release = 2;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Нова подпрограма „График“: календарни графици, синхронизирани автоматично със сметката.");
            AddFеаture("Линеен график с таблица, гант и технологични връзки между дейностите.");
            AddFеаture("Мрежов график по събития с критичен път, пан, зуум и мини-карта.");
            AddFеаture("Диаграма на работната ръка със средна и максимална численост и коефициенти К1 и К2.");
            AddFеаture("График на механизацията и диаграми на механизацията и материалите.");
            AddFеаture("Диалог „Задача“ с времетраене, работна ръка, механизация, материали и предшественици.");
            AddFеаture("Визуални настройки на лентите и запис на колонното състояние във файла.");
            AddFеаture("Печат и PDF на всички изгледи на графика във формати от A4 до A0.");
        }

        /// <summary>
        /// Left empty, so this release adds no bug entries.
        /// </summary>
        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
