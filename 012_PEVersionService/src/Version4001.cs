/*
 * Holds the release notes for 4.0.1, FullVersion 4001, which has the longest bug list in these
 * files. It has six Feature entries, among them the version system itself and settings for the
 * calculation model. It also has sixteen Bug entries and one Test entry.
 */
using System;

namespace PEVersionService
{
    internal class Version4001 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 4;
            Cycle = 0;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            // Feature entries on the version system, the calculation-model settings dialog,
            // warnings and the error system, in this order.
            AddFеаture("Система за версии.");
            AddFеаture("Добавяне на диалог за настройките на изчислителният модел.");
            AddFеаture("Добавяне на предопреждения при промяна на стандартните настройки на изчислителният модел.");
            AddFеаture("Добавяне на предопреждение за грешни ниво при експорт към Excel.");
            AddFеаture("Система за грешки.");
            AddFеаture("Добавяне на предопреждения за Primavera.");
        }

        /// <summary>
        /// Sixteen Bug entries, each its own item in call order. They end up after the single test
        /// entry because FixingBugs runs last.
        /// </summary>
        public override void FixingBugs()
        {
            AddBug("Оправяне на добавянето на ред от базата данни.");
            AddBug("Слагане на защита за опит върху експорта на файл, който в момента е отворен.");
            AddBug("Оправяне на бъгове с групирането на ресурсите в анализа.");
            AddBug("Оправяне на филтъра на основната таблица.");
            AddBug("SpinBox'a на 'Други' вече приема 0%.");
            AddBug("Всички допълнителни трябва да приемат 0%.");
            AddBug("Оправяне на сериализирането и десериализирато към клипборд на ред.");
            AddBug("Фиксиране на прблема с грешен път на файла при експорт Project.");
            AddBug("Фиксиране на нивото на изчисление по подразбиране (по подразбиране е Lavel 1).");
            AddBug("След добавяне на ред той не се маркира.");
            AddBug("Фиксиране на проблеми с бутона за триене на позиции.");
            AddBug("Фиксиране на при експорт към Excel да дава съобщение за грешка при ниво различно от 1во.");
            AddBug("Фиксиране на групирането в анализ при умножение с коефициент не работи.");
            AddBug("Фиксиране на бъгове с функцията за калибриране.");
            AddBug("Фиксиране на грешната номерация на подверсиите.");
            AddBug("Фиксиране на проблеми при грешка с лиценз при празен код на хард диска.");
        }

        public override void AddingTests()
        {
            // One Test entry stating that the version passes all tests.
            AddTest("Версията преминава всички тестове.");
        }
    }
}
