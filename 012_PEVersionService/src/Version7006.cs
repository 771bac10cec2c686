/*
 * Release notes for version 7, cycle 0, release 6, with a single feature: an Errors button on the
 * Help tab that shows, copies and clears the recorded errors.
 */
namespace PEVersionService
{
    /// <summary>
    /// Грешките в едно копче
    /// </summary>
    internal class Version7006 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 0;
            Release = 6;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Нов преглед на грешките: таб „Помощ“, бутон „Грешки“ - показва записаните грешки, копира ги и ги изчиства.");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
