/*
 * Holds the release notes for 7.5.9, FullVersion 7509. Its single Bug entry is about a double
 * click on a maximized script window closing the program. AddingFeatures and AddingTests add
 * nothing.
 */
using System;

namespace PEVersionService
{
	internal class Version7509 : VersionBase
	{
		public override void SetVersionInformation()
		{
			Version = 7;
			Cycle = 5;
			Release = 9;
		}

		public override void AddingFeatures()
		{
		}

		public override void FixingBugs()
		{
			AddBug("Програмата се затваряше при двойно щракване върху бутона за затваряне на максимизиран прозорец на скрипт (или друг прозорец над главния) - второто щракване попадаше върху бутона за затваряне на самата програма.");
		}

		public override void AddingTests()
		{
		}
	}
}
