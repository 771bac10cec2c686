/*
 * Release notes for version 7, cycle 4, release 1, fixes only. Dense PDF drawings froze take-off
 * while zooming or scrolling; page images are now smaller, drawn one at a time, and the program
 * may use more memory. Help also reopens after being closed.
 */
namespace PEVersionService
{
    internal class Version7401 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 7;
            Cycle = 4;
            Release = 1;
        }

        public override void AddingFeatures()
        {
        }

        public override void FixingBugs()
        {
            AddBug("Тежки PDF чертежи с много линии (гъсти разпределения) блокираха количествата при мащабиране и скролиране - чертежът спираше да се обновява и програмата не реагираше. Изображенията на страницата вече са по-малки, рисуват се по едно наведнъж, а програмата може да ползва повече памет.");
            AddBug("Помощта не се отваряше втори път, след като прозорецът ѝ е затворен.");
        }

        public override void AddingTests()
        {
        }
    }
}
