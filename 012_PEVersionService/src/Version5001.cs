/*
 * Declares version 5.0.0 with no entries at all. Because Release is 0, FullVersion is 5000, not
 * the 5001 in the class name.
 */
using System;

namespace PEVersionService
{
    internal class Version5001 : VersionBase
    {
        public override void SetVersionInformation()
        {
            Version = 5;
            Cycle = 0;
            Release = 0;
        }

        public override void AddingFeatures()
        {
        }

        public override void FixingBugs()
        {
        }

        public override void AddingTests()
        {
        }
    }
}
