/*
 * Totals values across the whole estimate. Negative inputs are replaced by their absolute values,
 * and the sum is rounded once at the Estimating level, so an empty input gives a rounded 0.
 */
using PECore;
using System;

namespace PEModel4
{
    public static class EstimatingCalculator
    {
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

        /// <summary>
        /// The model's result properties pass arrays built from their top-level rows here; a
        /// negative row value still raises the total.
        /// </summary>
        public static double Sum(params double[] values)
        {
            double result = 0;
            foreach (double value in values)
                result += value < 0 ? Math.Abs(value) : value;
            return MathHelper.Round(result, CalculationRoundingLavelType.Lavel5);
        }
    }
}
