/*
 * Release notes for version 7, cycle 0, release 5. An unfilled title is no longer offered as a
 * file name, and dialog answers are no longer handled while the window is still closing.
 */
namespace PEVersionService
{
    internal class Version7005 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 0;
            Release = 5;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Незапълненото заглавие на обекта вече не се предлага като име на файл.");
        }

        public override void FixingBugs()
        {
            AddBug("Отговорът на въпрос от диалог се обработваше, докато прозорецът още се затваря - оттам идваше грешката „Cannot ... while a Window is closing“ при изход.");
        }

        public override void AddingTests()
        {
        }
    }
}
