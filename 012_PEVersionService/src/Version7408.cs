/*
 * Release notes for version 7, cycle 4, release 8. They cover reinforcement multipliers, new bar
 * shapes, taller take-off rows, a license lock screen and user panel, and price scaling by a
 * factor.
 */
namespace PEVersionService
{
    internal class Version7408 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 8;
        }

        public override void AddingFeatures()
        {
            // The optional element count multiplies the whole entry: 10х100N10x500 is 10 beams of
            // 100 bars each, so 1000 bars of 500 cm, 5000 m of bar.
            AddFеаture("Количества: брой еднакви елементи пред записа на армировката - „10х100N10x500“ (10 греди по 100 пръта); в редактора - поле „Елементи“. Множителят не е задължителен.");
            AddFеаture("Количества: нови форми на прътите по конструктивните проекти - столче, кобилица (‾\\_/‾), фиба, корито, лежащо П (⊐), стълбищни пръти (с и без кука) и S-дистанционер; в редактора формите са бутони с малки схеми.");
            AddFеаture("Количества: редовете в „Таблица“, „Справка“, „Общо“ и „Армировка“ са по-високи (като в сметката) и съдържанието им е центрирано вертикално.");
            AddFеаture("Лиценз: без активен лиценз работната част е заключена с карта, която казва защо (грешен потребител, няма лиценз за компютъра, няма връзка), и води до „Файл“ → „Потребител“.");
            AddFеаture("Лиценз: новият панел „Потребител“ - състояние, сериен номер (смяната на източника - с потвърждение), вход, „Провери“, „Смени“ и „Изход“; проверката е на заден план.");
            // Prices × K multiplies the unit prices of all resources, or of chosen types, by one
            // factor, and can be undone.
            AddFеаture("Сметка: бутон „Цени × К“ - умножава единичните цени на всички ресурси (или на избрани видове) по коефициент от диалог; отменя се с „Отмени“.");
        }

        public override void FixingBugs()
        {
            // The fix is a naming one: the shape _/‾\_ is now called Отклонен, and Кобилица names
            // ‾\_/‾.
            AddBug("Количества: формата _/‾\\_ в редактора на армировката се казваше „Кобилица“ - вече е „Отклонен“, а „Кобилица“ е истинската форма ‾\\_/‾.");
        }

        public override void AddingTests()
        {
        }
    }
}
