/*
 * Sums the computed columns of an estimate row, adding every negative input as its absolute value
 * and rounding the result at the EstimatingRow level. The overloads take four fixed values, any
 * number of values, or nullable values where null counts as 0.
 */
using PECore;
using System;

namespace PEModel
{
    /// <summary>
    /// Формули за изчисляемите колони на сметката.
    /// </summary>
    public static class EstimatingCalculator
    {
        /// <summary>
        /// Универсална формула за Цена.<br />
        /// <br />
        /// Отрицателните стойности се сумират с абсолютната си стойност.<br />
        /// <br />
        /// Резултатът се закръглява през
        /// <see cref="MathHelper.Round(double, CalculationRoundingLavelType)"/> с
        /// <see cref="CalculationRoundingLavelType.Lavel5"/>.
        /// </summary>
        public static double Sum(double value1, double value2, double value3, double value4)
        {
            // Example: 10, -2.5, 0 and 4 sum to 16.5 before rounding.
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
        /// Общо сумиране с масив от стойности. Всеки отрицателен аргумент се
        /// сумира с абсолютна стойност (Abs), както при фиксираните 4.
        /// </summary>
        public static double Sum(params double[] values)
        {
            double sum = 0;
            // An empty array gives the rounded value of 0.
            foreach (var v in values)
                sum += v < 0 ? Math.Abs(v) : v;

            return MathHelper.Round(sum, CalculationRoundingLavelType.Lavel5);
        }

        /// <summary>
        /// Nullable вариант — null се брои за 0, отрицателните стойности се
        /// сумират с абсолютната си стойност.
        /// </summary>
        public static double Sum(params double?[] values)
        {
            double sum = 0;
            // A negative value adds its magnitude, and null adds nothing.
            foreach (var v in values)
                sum += v != null && v < 0 ? Math.Abs((double)v) : v ?? 0;
            return MathHelper.Round(sum, CalculationRoundingLavelType.Lavel5);
        }
    }
}
