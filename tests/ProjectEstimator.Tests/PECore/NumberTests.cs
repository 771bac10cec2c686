/*
 * Checks ParsingHelper and MathHelper. TryParseNumber accepts a space, dot or comma as thousands
 * separator and a dot or comma as decimal mark. GetShortFilePath shortens file paths. MathHelper
 * rounding takes its precision from the static RoundingIndex, and that static is why the class
 * sits in the non-parallel collection.
 */
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PECore
{
    [Collection("PECore statics")]
    public class NumberTests
    {
        [Theory]
        [InlineData("1 500,33", 1500.33)]
        [InlineData("1.500,33", 1500.33)]
        [InlineData("1,500.33", 1500.33)]
        [InlineData("2,5", 2.5)]
        [InlineData("-3.5", -3.5)]
        public void NumbersParseWithEitherSeparator(string text, double expected)
        {
            Assert.True(ParsingHelper.TryParseNumber(text, out double value));
            Assert.Equal(expected, value, 10);
        }

        [Theory]
        [InlineData("12.34.56")]
        [InlineData("1e5")]
        [InlineData(" ")]
        public void MalformedNumbersAreRejected(string text)
        {
            // On failure the out value is left at 0.
            Assert.False(ParsingHelper.TryParseNumber(text, out double value));
            Assert.Equal(0, value);
        }

        [Fact]
        public void ShortPathOfBareFileNameKeepsTheName()
        {
            Assert.Equal(" ... file.txt", ParsingHelper.GetShortFilePath("file.txt", 25, 22));
        }

        [Fact]
        public void RoundingTakesHalvesAwayFromZero()
        {
            // RoundingIndex 2 rounds to two decimals, and midpoints go away from zero for both
            // signs.
            MathHelper.RoundingIndex = 2;
            Assert.Equal(1.01, MathHelper.Round(1.005));
            Assert.Equal(-1.01, MathHelper.Round(-1.005));
            Assert.Equal(2.3457, MathHelper.RoundTo4Digits(2.34565));

            // Price precision stays within 2..3 decimals.
            MathHelper.RoundingIndex = 5;
            Assert.Equal(1.235, MathHelper.Round(1.2346));
            // Restores the index that the other rounding assertions expect.
            MathHelper.RoundingIndex = 2;
        }
    }
}
