/*
 * Release notes for version 7, cycle 4, release 0. They introduce quantity take-off from PDF
 * drawings in a new .peq file that embeds the PDFs, so it opens without the originals.
 */
namespace PEVersionService
{
    internal class Version7400 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 0;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Количества от PDF чертежи - нов вид файл .peq (Файл → Нови к-ва): дължини, площи, обеми и бройки се мерят направо върху PDF чертежите, а файлът съдържа самите PDF-и и се отваря и без тях.");
            // The measuring tools include per-page scale calibration, length, polyline, area with
            // cut-outs and count, and height added to length or area. There are also snapping and
            // ortho mode, templates with shortcuts, and union, intersection and subtraction
            // between areas.
            AddFеаture("Количества: калибрация на мащаба за всяка страница; инструменти Дължина, Полилиния, Площ (с изрези) и Брой; височина към дължината или площта; прилепване към чертежа и орто режим; шаблони на инструментите с бързи клавиши; копиране и поставяне; подредба и операции между площите (обединение, сечение, изваждане).");
            AddFеаture("Количества: страниците се добавят от PDF файлове (и с пускане на файловете върху изгледа), преименуват се, изтриват се и се изрязват (трим), без да се променя PDF-ът.");
            AddFеаture("Количества: таблица с маркировките с редакция направо в нея, допълнителни колони (текст, число, формула), справка с групиране и изглед „Общо“; експорт в PDF с нанесените маркировки, в Excel и в CSV.");
            // Older take-off files are converted into the new format, and the original file is
            // left unchanged.
            AddFеаture("Файловете на PE Quantities се отварят и се преобразуват в новия формат - оригиналът не се променя.");
            AddFеаture("Нов начален екран при стартиране и нова икона на програмата.");
            AddFеаture("Помощ за количествата в таба „Помощ“ и в началната страница на документацията.");
        }

        /// <summary>
        /// The only fix concerns the help window clipping page text and the Search button.
        /// </summary>
        public override void FixingBugs()
        {
            AddBug("Прозорецът на помощта режеше текста на страниците вдясно и бутона „Търси“.");
        }

        public override void AddingTests()
        {
        }
    }
}
