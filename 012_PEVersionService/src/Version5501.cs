/*
 * Holds the release notes for 5.5.1, FullVersion 5501. It has a single Feature entry on new
 * construction technologies, and its FixingBugs and AddingTests add nothing.
 */
using System;

namespace PEVersionService
{
    internal class Version5501 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 5;
            Cycle = 5;
            Release = 1;
        }

        public override void AddingFeatures()
        {
            AddFеаture("Добавяне на нови строителни технологии.");
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
