/*
 * Holds the release notes for 4.0.2, FullVersion 4002. Six Feature entries cover the estimate
 * iterator, zeroing the K coefficient and new validations. Five Bug entries cover copying and
 * exporting analyses and calibration, and two Test entries follow.
 */
using System;

namespace PEVersionService
{
    internal class Version4002 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 0;
            Release = 2;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Добавена е абстрактен итератор на сметката.");
            AddFеаture("Добавена е функция за зануляване на коефициента К по анализите.");
            AddFеаture("Добавена е опция за зануляване на коефициент при въвеждане от базата данни с разходни норми.");
            AddFеаture("Добавени са нови начални стойности за ресурс.");
            AddFеаture("Добавена е нова валидация за липсващи основания.");
            AddFеаture("Добавена е нова валидация за липсващи димесии.");
        }

        public override void FixingBugs()
        {
            // Bug entries are appended last, after the two tests below, because FixingBugs runs
            // after AddingTests.
            AddBug("Фиксиран е бъгът с грешна печалба при копирането на анлиз в клипборда в Excel формат.");
            AddBug("Фиксиран е бъга с разликата между формата на анализа межуд копирането и екпортирането към Excel.");
            AddBug("Фиксиран е бъг с добавяне на две инстанции от ред (бял празне ред).");
            AddBug("Фиксиран е бъга с обединяване на ресурси при копиране на ред.");
            AddBug("Фиксиран е бъг при калибриране с погрешно изчисляване на търсена цена при праметри, които са 0.");
        }

        /// <summary>
        /// The two tests cover zeroing K in a resource and in an analysis, matching the second and
        /// third feature entries.
        /// </summary>
        public override void AddingTests()
        {
            AddTest("Тестове за зануляване на коефициента К в ресурс.");
            AddTest("Тестове за зануляване на коефициента К в анализ.");
        }
    }
}
