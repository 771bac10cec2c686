/*
 * Sums the computed columns of a clone row. Every negative input is added as its absolute value,
 * so deductions never lower the sum. Price sums are rounded at the CloneRow level, and the
 * labour-hour sums use the one-argument MathHelper.Round.
 */
using PECore;
using System;

namespace PEModel
{
    /// <summary>
    /// Формули за изчисляемите колони на клон.
    /// </summary>
    public static class CloneCalculator
    {
        /// <summary>
        /// Универсална формула за Цена.<br />
        /// <br />
        /// Отрицателните стойности се сумират с абсолютната си стойност.<br />
        /// <br />
        /// Резултатът се закръглява през
        /// <see cref="MathHelper.Round(double, CalculationRoundingLavelType)"/>.
        /// </summary>
        public static double Sum(double value1, double value2, double value3, double value4)
        {
            // Example: -3, 2, 0 and 1 sum to 6 before rounding.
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
        /// Същото като версията с 4 аргумента, но приема произволен
        /// брой (вкл. нула) и сумира всички с <c>abs</c>.
        /// </summary>
        public static double Sum(params double[] values)
        {
            double sum = 0;
            // An empty array sums to 0, which is then rounded.
            foreach (var v in values)
                sum += v < 0 ? Math.Abs(v) : v;

            return MathHelper.Round(sum, CalculationRoundingLavelType.Lavel5);
        }

        /// <summary>
        /// Nullable вариант — null стойностите се пропускат, останалите се сумират с <c>abs</c>.
        /// </summary>
        public static double Sum(params double?[] values)
        {
            double sum = 0;
            foreach (var v in values)
                sum += v != null && v < 0 ? Math.Abs((double)v) : v ?? 0;

            return MathHelper.Round(sum, CalculationRoundingLavelType.Lavel5);
        }

        /// <summary>
        /// Формула за <b>Трудоемкост чов.ч.</b> — отрицателните стойности се сумират
        /// с абсолютната си стойност, закръгляне с <see cref="MathHelper.Round(double)"/>.
        /// </summary>
        public static double SumForTime(params double[] values)
        {
            double sum = 0;
            foreach (var v in values)
                sum += v < 0 ? Math.Abs(v) : v;

            // Rounded with the default overload and not with the CloneRow level used by the price
            // sums.
            return MathHelper.Round(sum);
        }

        /// <summary>
        /// Nullable вариант — null се брои за 0, останалите се сумират с <c>abs</c>.
        /// </summary>
        public static double SumForTime(params double?[] values)
        {
            double sum = 0;
            foreach (var v in values)
                sum += v != null && v < 0 ? Math.Abs((double)v) : v ?? 0;

            return MathHelper.Round(sum);
        }
    }
}
