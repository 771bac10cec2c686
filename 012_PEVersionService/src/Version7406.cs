/*
 * Release notes for version 7, cycle 4, release 6. They add reinforcement text, a bar-shape
 * editor, a reinforcement schedule and a cut-out tool for take-off, plus four stability fixes.
 */
namespace PEVersionService
{
    internal class Version7406 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 6;
        }

        public override void AddingFeatures()
        {
            // The notation reads count, diameter in mm and bar length in cm, so 10N12x199 means
            // ten 12 mm bars of 199 cm each, 19.9 m in total; the weight in kg is derived from
            // these.
            AddFеаture("Количества: инструмент „Текст“ за армировка - записът „10N12x199“ или „100ф8х100“ (брой, диаметър в mm, дължина на пръта в cm) дава теглото в kg, общата дължина и броя пръти.");
            AddFеаture("Количества: редактор на армировката (двоен клик върху надписа) - позиции с форма на пръта (прав, Г, скоба, Z, стреме, кобилица) и размери като числа до страните; дължината на пръта се смята сама.");
            AddFеаture("Количества: спецификация на армировката (бутон „Армировка“) - всички позиции със схемите на прътите, общо по диаметри, печат и Excel.");
            // Cut-outs subtract from area, volume and framing, while their outline adds to the
            // perimeter.
            AddFеаture("Количества: инструмент „Изрез“ - реже от площта; изрязаното се вади от площта, обема и обрамчването, а контурът на изреза влиза в периметъра. Изрезите може да са много.");
        }

        public override void FixingBugs()
        {
            // The fixes cover ribbon drop-downs failing after about 25 days of Windows uptime,
            // concurrent WebClient use in the license and update checks, exports onto a file open
            // elsewhere, and shutdown leaving the process running.
            AddBug("Падащите менюта в лентата спираха да се отварят, след като Windows е работил без рестарт повече от около 25 дни.");
            AddBug("Проверката на лиценза и на обновленията понякога гърмеше с „WebClient does not support concurrent I/O operations“.");
            AddBug("Експорт върху файл, отворен в Excel, вече казва ясно, че файлът трябва да се затвори.");
            AddBug("Затварянето на програмата понякога завършваше с грешка и оставяше процеса да виси.");
        }

        public override void AddingTests()
        {
        }
    }
}
