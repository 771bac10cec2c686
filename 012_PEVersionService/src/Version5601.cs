/*
 * Holds the release notes for 5.6.1 (5000 + 600 + 1 = 5601). It has two Feature entries, on the
 * new РСН databases and their tab, and one Bug entry on the kilowatt-hour dimension. AddingTests
 * is empty.
 */
using System;

namespace PEVersionService
{
    internal class Version5601 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 5;
            Cycle = 6;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Добавяне на изцяло нови бази данни РСН.");
            AddFеаture("Добавяне на нов таб за РСН.");
        }

        public override void FixingBugs()
        {
            AddBug("Фиксиране на грешка при дименсия киловат часа");
        }

        public override void AddingTests()
        {
        }
    }
}
