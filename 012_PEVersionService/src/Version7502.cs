/*
 * Holds the release notes for 7.5.2 (7000 + 500 + 2 = 7502). It has two Feature entries, on window
 * corners and on spelling in the technology cards, and one Bug entry on the dark bottom panels.
 * The base constructor appends all of them to Features.
 */
using System;

namespace PEVersionService
{
    internal class Version7502 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 5;
            Release = 2;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Обли ъгли на прозорците в Windows 11 - главният прозорец и диалозите изрично ги искат от системата (досега на някои компютри оставаха прави).");
            AddFеаture("„Технологии“: поправени правописни грешки в имената и текста на технологичните карти (около 3 200 места - например „ИНФРАСТРУКТУРА“, „ПОЖАРОЗАЩИТА“, „ЕЛЕКТРО ИНСТАЛАЦИИ“, „ВОДОПРЕНОСНИ МРЕЖИ“).");
        }

        public override void FixingBugs()
        {
            AddBug("Тъмните долни панели („Анализ“, „Бележки“) нямаха равномерно заоблени горни ъгли - заглавната им ивица запълваше ъгъла.");
        }

        /// <summary>
        /// No Test entries are recorded for this release.
        /// </summary>
        public override void AddingTests()
        {
        }
    }
}
