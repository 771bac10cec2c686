/*
 * Release notes for version 7, cycle 1, release 1, about the license. The computer's serial number
 * can come from the network card or the Windows installation. The fixes keep the serial steady
 * when adapters appear, and pick among physical adapters regardless of the order Windows lists
 * them in.
 */
namespace PEVersionService
{
    /// <summary>
    /// Лиценз и сигурност – първи цикъл
    /// </summary>
    internal class Version7101 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 1;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Серийният номер на компютъра може да се образува по мрежовата карта или по инсталацията на Windows - изборът е в „Настройки“, раздел „Потребител“.");
        }

        public override void FixingBugs()
        {
            AddBug("Серийният номер вече не се сменя сам при смяна на мрежов адаптер (VPN, докинг станция, виртуална машина) - дотогава лицензът се обезсилваше без причина.");
            AddBug("Мрежовата карта за серийния номер се избира между физическите адаптери и не зависи от реда, в който Windows ги връща.");
        }

        /// <summary>
        /// The test entry records that the serial computation itself stays unchanged.
        /// </summary>
        public override void AddingTests()
        {
            AddTest("Проверка, че пресмятането на серийния номер остава непроменено.");
        }
    }
}
