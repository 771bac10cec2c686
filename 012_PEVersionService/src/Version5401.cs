/*
 * Holds the release notes for 5.4.1, FullVersion 5401. It contains one Feature entry on
 * construction technologies; the bug and test overrides are empty.
 */
using System;

namespace PEVersionService
{
    internal class Version5401 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 5;
            Cycle = 4;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Добавяне на строителни технологии.");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
