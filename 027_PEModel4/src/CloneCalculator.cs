/*
 * Sums cost components for a group of rows. Any negative input is turned into its absolute value
 * before adding, and the total is rounded once at the Common level. SumForTime calls
 * MathHelper.Round without a level.
 */
using PECore;
using System;

namespace PEModel4
{
    public static class CloneCalculator
    {
        /// <summary>
        /// Fixed four-value form of the sum; for example -2, 3, 0 and 5 add up to 10 before
        /// rounding, because the -2 counts as 2.
        /// </summary>
        public static double Sum(double value1, double value2, double value3, double value4)
        {
            if (value1 < 0)
                value1 = Math.Abs(value1);
            if (value2 < 0)
                value2 = Math.Abs(value2);
            if (value3 < 0)
                value3 = Math.Abs(value3);
            if (value4 < 0)
                value4 = Math.Abs(value4);
            return MathHelper.Round(value1 + value2 + value3 + value4, CalculationRoundingLavelType.Lavel5);
        }

        public static double Sum(params double[] values)
        {
            double result = 0;
            foreach (double value in values)
                result += value < 0 ? Math.Abs(value) : value;
            return MathHelper.Round(result, CalculationRoundingLavelType.Lavel5);
        }

        /// <summary>
        /// Null entries are skipped rather than treated as errors, so an all-null or empty array
        /// yields a rounded 0.
        /// </summary>
        public static double Sum(params double?[] values)
        {
            double result = 0;
            foreach (double? value in values)
                if (value.HasValue)
                    result += value < 0 ? Math.Abs(value.Value) : value.Value;
            return MathHelper.Round(result, CalculationRoundingLavelType.Lavel5);
        }

        public static double SumForTime(params double[] values)
        {
            double result = 0;
            foreach (double value in values)
                result += value < 0 ? Math.Abs(value) : value;
            return MathHelper.Round(result);
        }
    }
}
