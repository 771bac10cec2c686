/*
 * Release notes for version 7, cycle 0, release 4, centred on saving. Errors are shown or logged
 * instead of vanishing, a name is suggested from the title, and saving goes through a temporary
 * file so an interrupted write keeps the old file. The fixes cover unsaved new estimates, missing
 * or upper-case extensions, and unanswered prompts.
 */
namespace PEVersionService
{
    internal class Version7004 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 0;
            Release = 4;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Грешките вече не изчезват тихо: важните се показват, а всички се записват в errors.log.");
            AddFеаture("Записът предлага име по заглавието на сметката и папката на последния файл.");
            AddFеаture("Записът минава през временен файл - прекъснат запис не поврежда предишната сметка.");
        }

        public override void FixingBugs()
        {
            AddBug("Нова сметка не се записваше, въпреки че диалогът за запис се появяваше.");
            AddBug("Име без разширение даваше файл, който после не се отваря.");
            AddBug("Въпросът за запазване при изход и при отваряне на друг файл не изчакваше отговора.");
            AddBug("Експортите и PDF-ът на графика записваха файл без разширение.");
            AddBug("Файлове с главни букви в разширението не се разпознаваха.");
        }

        public override void AddingTests()
        {
            // The one test entry covers the extension and suggested-name rules above.
            AddTest("Проверка на разширенията и предложените имена при запис.");
        }
    }
}
