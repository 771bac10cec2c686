/*
 * Release notes for version 7, cycle 1, release 2. Saving checks the end of the written file, so a
 * cut-short write is reported. A damaged file now gives a message naming it. The path is set only
 * after a successful read, temporary files go to the system temp folder, and read failures are
 * logged.
 */
namespace PEVersionService
{
    internal class Version7102 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 1;
            Release = 2;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Записът сверява края на записания файл: прекъснат или непълен запис вече се съобщава веднага, вместо да мине за успешен.");
        }

        public override void FixingBugs()
        {
            AddBug("Отварянето на повреден или непълен файл гърмеше с „Object reference not set to an instance of an object“ - сега програмата казва кой е файлът и че не може да бъде прочетен.");
            AddBug("Пътят на файла се задаваше преди прочитането му - след неуспешно отваряне следващият запис можеше да презапише чужд файл.");
            AddBug("Временният файл при запис се пише в системната временна папка, а не в папката на сметката - синхронизираните папки (Google Drive, OneDrive) го качваха в облака заедно със сметката.");
            AddBug("Причината, поради която файл не може да се прочете, влиза в дневника с грешки, вместо да изчезне.");
        }

        public override void AddingTests()
        {
        }
    }
}
