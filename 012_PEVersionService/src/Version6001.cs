/*
 * Release notes for version 6, cycle 0, release 1. They cover euro-priced РСН and АСН databases, a
 * new РСН tab, a new spreadsheet export for schedules, and one fix for the license dropping when a
 * flash drive is plugged in.
 */
namespace PEVersionService
{
    internal class Version6001 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 6;
            Cycle = 0;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Добавяне на бази данни РСН в евро.");
            AddFеаture("Добавяне на бази данни АСН в евро.");
            AddFеаture("Нов таб за РСН.");
            AddFеаture("Добавяне на нов екселски ескпорт за графици.");
        }

        public override void FixingBugs()
        {
            AddBug("Фиксиране на бъг с падане на лиценз при закачане на флашка.");
        }

        /// <summary>
        /// Left empty, so this release adds no test entries.
        /// </summary>
        public override void AddingTests()
        {
        }
    }
}
