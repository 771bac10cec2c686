/*
 * Release notes for version 7, cycle 4, release 2, fixes only. Estimate import and row insertion
 * failed right after pasting. At high zoom, take-off areas and labels were drawn over the toolbar
 * and the title bar.
 */
namespace PEVersionService
{
    internal class Version7402 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 2;
        }

        public override void AddingFeatures()
        {
        }

        public override void FixingBugs()
        {
            AddBug("Импортът на сметка от Excel и „Вмъкни ред от Excel“ спираха с грешка веднага след поставяне на редовете.");
            AddBug("Количества: при голям мащаб площите и етикетите им излизаха извън чертежа - върху лентата с инструменти и заглавието на прозореца.");
        }

        public override void AddingTests()
        {
        }
    }
}
