/*
 * Release notes for version 7, cycle 2, release 0, opening cycle 2. It brings updated РСН and АСН
 * norms replacing the old ones, and an in-program editor for .xdb analysis databases with search,
 * replace, validation and comparison between revisions.
 */
namespace PEVersionService
{
    /// <summary>
    /// Втори цикъл
    /// </summary>
    internal class Version7200 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 2;
            Release = 0;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Актуализирани разходни норми: базите РСН и АСН са в ревизия 2026-09 и заместват старите.");
            AddFеаture("Управление на базите данни: бази с анализи (.xdb) се отварят, редактират и записват в програмата - позиции, анализи и каталози на ресурсите, с търсене, заместване, валидации и сравнение между ревизии.");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
