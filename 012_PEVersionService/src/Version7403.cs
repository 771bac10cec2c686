/*
 * Release notes for version 7, cycle 4, release 3, with one fix: dimension conversion mishandled
 * 100 kg, mm2, cm3 and mm3, so 1 × 100 kg became 0.001 kg instead of 100 kg.
 */
namespace PEVersionService
{
    internal class Version7403 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 3;
        }

        public override void AddingFeatures()
        {
        }

        public override void FixingBugs()
        {
            AddBug("„Конверт. по дим.“ и вмъкването на анализи от базата преобразуваха грешно 100 кг, мм2, см3 и мм3 - например 1 x 100 кг се смяташе за 0,001 кг вместо за 100 кг.");
        }

        public override void AddingTests()
        {
        }
    }
}
