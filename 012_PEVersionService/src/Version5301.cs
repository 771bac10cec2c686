/*
 * Holds the release notes for 5.3.1, FullVersion 5301. It has two Feature entries, for the updated
 * РСН and АСН databases, added in that order; no bugs or tests are recorded.
 */
using System;

namespace PEVersionService
{
    internal class Version5301 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 5;
            Cycle = 3;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Добавен е актуализирана база РСН.");
            AddFеаture("Добавен е актуализирана база АСН.");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
