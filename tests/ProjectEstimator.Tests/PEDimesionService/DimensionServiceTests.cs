/*
 * Checks DimensionService.Convert between spellings of units of one kind, and the
 * ArgumentException it throws for units of different kinds. Also checks the upper-case Cyrillic
 * lookup that maps spellings to a normalised lower-case form.
 */
using System;
using PEDimesionService;
using Xunit;

namespace ProjectEstimator.Tests.PEDimesionService
{
    public class DimensionServiceTests
    {
        [Fact]
        public void ConvertsBetweenUnitsOfOneKindThroughTheirSpellings()
        {
            var service = new DimensionService();

            Assert.Equal(1.5, service.Convert(1500, "мм", "м"), 10);
            Assert.Equal(0.25, service.Convert(250, "g", "kg"), 10);
            // The expected result means these two spellings differ by a factor of 5.
            Assert.Equal(0.6, service.Convert(3, "wd", "ww"), 10);
            Assert.Throws<ArgumentException>(() => service.Convert(1, "kg", "m"));
        }

        [Fact]
        public void CapitalCyrillicGroupSpellsAreaMultiplesInCapitals()
        {
            var upper = DimensionsHelper.GetCirilicUpperCaseDimension();

            // The key may or may not have a space before the unit, and both forms map to the same
            // value.
            Assert.Equal("10m2", upper["10 М2"]);
            Assert.Equal("100m2", upper["100М2"]);
        }
    }
}
