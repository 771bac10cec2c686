/*
 * Release notes for version 7, cycle 2, release 1, fixes only. Catalogue changes to price, unit,
 * code or name now reach every analysis that uses the resource, and opening an .xdb straight from
 * a folder no longer leaves the ribbon grey.
 */
namespace PEVersionService
{
    /// <summary>
    /// Втори цикъл – поправки на базите
    /// </summary>
    internal class Version7201 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 2;
            Release = 1;
        }

        public override void AddingFeatures()
        {
        }

        public override void FixingBugs()
        {
            AddBug("Смяна на цена, мярка, шифър или име в каталога на базата вече влиза и в анализите на всички позиции, които ползват ресурса.");
            AddBug("При отваряне на база (.xdb) направо от папката лентата на програмата оставаше сива.");
        }

        public override void AddingTests()
        {
        }
    }
}
