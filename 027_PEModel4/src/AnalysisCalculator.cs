/*
 * Turns the prices of a version 4 analysis, with its four resource kinds (work, material,
 * mechanization, other), into rounded totals: the direct and additional sums, the additional
 * share from a rate, the unit price, profit at one rate and unit price with profit, plus execution
 * time and output per 8 hours. Every input is reduced to its absolute value first. Sums are
 * rounded at the Analysis level and values per unit at the UnitPrice level.
 */
using System;

using PECore;

namespace PEModel4
{
    public static class AnalysisCalculator
    {
        /// <summary>
        /// Adds the four direct prices and rounds the sum once at the Analysis level; for example
        /// 10 + 4.5 + 2 + 0 gives Round(16.5).
        /// </summary>
        public static double CalculateDirectPrice(double directPriceForWork,
                                                  double directPriceForMaterial,
                                                  double directPriceForMechanization,
                                                  double directPriceForOther)
        {
            if (directPriceForWork < 0) directPriceForWork = Math.Abs(directPriceForWork);
            if (directPriceForMaterial < 0) directPriceForMaterial = Math.Abs(directPriceForMaterial);
            if (directPriceForMechanization < 0) directPriceForMechanization = Math.Abs(directPriceForMechanization);
            if (directPriceForOther < 0) directPriceForOther = Math.Abs(directPriceForOther);

            return MathHelper.Round(directPriceForWork +
                                    directPriceForMaterial +
                                    directPriceForMechanization +
                                    directPriceForOther, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// Any number of prices, each made positive, added and rounded at the Analysis level; an
        /// empty argument list rounds a zero sum.
        /// </summary>
        public static double CalculateSubDirectPrice(params double[] prices)
        {
            double result = 0;

            foreach (double item in prices)
            {
                result += item < 0 ? Math.Abs(item) : item;
            }

            return MathHelper.Round(result, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// Same shape as CalculateDirectPrice for the four additional prices.
        /// </summary>
        public static double CalculateAdditionalPrice(double additionalPriceForWork,
                                                      double additionalPriceForMaterial,
                                                      double additionalPriceForMechanization,
                                                      double additionalPriceForOther)
        {
            if (additionalPriceForWork < 0) additionalPriceForWork = Math.Abs(additionalPriceForWork);
            if (additionalPriceForMaterial < 0) additionalPriceForMaterial = Math.Abs(additionalPriceForMaterial);
            if (additionalPriceForMechanization < 0) additionalPriceForMechanization = Math.Abs(additionalPriceForMechanization);
            if (additionalPriceForOther < 0) additionalPriceForOther = Math.Abs(additionalPriceForOther);

            return MathHelper.Round(additionalPriceForWork +
                                    additionalPriceForMaterial +
                                    additionalPriceForMechanization +
                                    additionalPriceForOther, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// The rate is a plain multiplier, so a direct price of 200 at rate 0.1 gives 20 before
        /// rounding.
        /// </summary>
        public static double CalculateSubAdditionalPrice(double directPrice, double additionalRate)
        {
            if (directPrice < 0) directPrice = Math.Abs(directPrice);
            if (additionalRate < 0) additionalRate = Math.Abs(additionalRate);

            return MathHelper.Round(directPrice * additionalRate, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// Totals execution times like the price sums, but rounds with MathHelper.RoundTo4Digits.
        /// </summary>
        public static double CalculateExecutionTime(params double[] executionTimes)
        {
            double result = 0;

            foreach (double item in executionTimes)
            {
                result += item < 0 ? Math.Abs(item) : item;
            }

            return MathHelper.RoundTo4Digits(result);
        }

        /// <summary>
        /// Units finished in 8 hours from the time per unit: 0.5 gives 8 / 0.5 = 16 before
        /// rounding; zero time gives 0.
        /// </summary>
        public static double CalcultateUnitPer8h(double executionTime)
        {
            if (executionTime < 0) executionTime = Math.Abs(executionTime);
            if (executionTime == 0) return 0;

            return MathHelper.Round(8 / executionTime);
        }

        /// <summary>
        /// Unit price is direct plus additional, rounded at the UnitPrice level.
        /// </summary>
        public static double CalculateUnitPrice(double directPrice, double additionalPrice)
        {
            if (directPrice < 0) directPrice = Math.Abs(directPrice);
            if (additionalPrice < 0) additionalPrice = Math.Abs(additionalPrice);

            return MathHelper.Round(directPrice + additionalPrice, CalculationRoundingLavelType.Lavel3);
        }

        /// <summary>
        /// Profit on a whole unit price at one rate: 150 at 0.08 gives 12 before rounding.
        /// </summary>
        public static double CalculateUnitProfit(double unitPrice, double profitRate)
        {
            if (unitPrice < 0) unitPrice = Math.Abs(unitPrice);
            if (profitRate < 0) profitRate = Math.Abs(profitRate);

            return MathHelper.Round(unitPrice * profitRate, CalculationRoundingLavelType.Lavel3);
        }

        /// <summary>
        /// Final price per unit: unit price plus unit profit, rounded at the UnitPrice level, so
        /// 100 and 8 give 108.
        /// </summary>
        public static double ClalculateUnitPriceWithProfit(double unitPrice, double unitProfit)
        {
            if (unitPrice < 0) unitPrice = Math.Abs(unitPrice);
            if (unitProfit < 0) unitProfit = Math.Abs(unitProfit);

            return MathHelper.Round(unitPrice + unitProfit, CalculationRoundingLavelType.Lavel3);
        }
    }
}
