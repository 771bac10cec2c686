/*
 * Release notes for version 7, cycle 0, release 7. The update check and error viewer move to
 * Settings, and .pe5 saving works in the installed program. Save As now takes the format from the
 * chosen filter, not from the suggested extension, so choosing the new format cannot lose acts.
 */
namespace PEVersionService
{
    internal class Version7007 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 0;
            Release = 7;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Проверка за нова версия и преглед на грешките вече са в „Настройки“.");
        }

        public override void FixingBugs()
        {
            AddBug("Записът в стар формат (.pe5) не работеше при инсталирана програма - липсваше библиотека в пакета.");
            AddBug("При „Запамети като“ форматът се определя от избрания филтър, а не от разширението в предложеното име - иначе сметка можеше да се запише в стар формат въпреки избора на нов и да загуби актовете си.");
        }

        /// <summary>
        /// The test checks that every program library goes into the installer package.
        /// </summary>
        public override void AddingTests()
        {
            AddTest("Проверка, че всички библиотеки на програмата влизат в инсталационния пакет.");
        }
    }
}
