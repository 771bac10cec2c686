/*
 * Holds the release notes for 7.5.1: Version 7, Cycle 5 and Release 1 give FullVersion 7501. When
 * an instance is constructed, it adds four Feature entries and one Bug entry to Features.
 */
using System;

namespace PEVersionService
{
    internal class Version7501 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 5;
            Release = 1;
        }

        /// <summary>
        /// Entries are appended in call order. The third and fourth describe the optional
        /// unit-price column on Excel import and typing a flat row's price directly.
        /// </summary>
        public override void AddingFeatures()
        {
            AddFеаture("„Файл“ → „Технологии“: 1 164 технологични карти Tech CARD 2027 (строителство, интериор, инсталации, инфраструктура) в изгледи „Дърво“ и „Каталог“; търсене от заглавната лента (Ctrl+L), а картата се отваря отдясно с всички точки, таблиците и картинките, с предишна и следваща (Alt+← / Alt+→).");
            AddFеаture("„Файл“ → „Нов“: импортът от Excel е в картата „Сметка“ („или Импорт от Excel“) и в реда „График“ („От Excel“); бутонът за импорт в „Отвори“ е махнат.");
            AddFеаture("Импорт на КСС от Excel с готови цени: четвъртата колона „ед. цена“ е по избор - позициите с цена стават плоски редове с тази цена (без анализ), позициите без цена са обикновени редове. Цената се чете със запетая или точка, с интервали между хилядите и с „лв.“; при импорт на график цените влизат в задачите.");
            AddFеаture("Цената на плосък ред се въвежда направо в колоната „Цена“ на сметката (двоен клик или F2); при позициите с анализ цената остава от анализа.");
        }

        public override void FixingBugs()
        {
            // Pairs with the fourth feature entry: a flat row's price is now kept when the file is
            // saved and reopened.
            AddBug("Цената на плосък ред не се записваше във файла и след отваряне ставаше 0.");
        }

        public override void AddingTests()
        {
        }
    }
}
