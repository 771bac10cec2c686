/*
 * Computes the figures of a row's analysis: the direct and additional sums across the nine
 * resource types, execution time and output per 8 hours, the unit price, its profit and the price
 * with profit. Every method first makes each input non-negative, so a negative amount never lowers
 * a result. Analysis sums are rounded through MathHelper at the Analysis level and unit figures at
 * the Unit level. The methods share no state, so they can be called in any order.
 */
using PECore;
using System;

namespace PEModel5
{
    /// <summary>
    /// Изчисления на стойностите в анализа на ред.
    /// </summary>
    public static class AnalysisCalculator
    {
        /// <summary>
        /// Adds the nine direct prices after taking the absolute value of each. Example: work 10,
        /// material -5 and the rest 0 give 10 + 5 = 15, which is then rounded at the Analysis
        /// level.
        /// </summary>
        public static double CalculateDirectPrice(double directPriceForWork, double directPriceForMaterial, double directPriceForMechanization, double directPriceForCustomResource01, double directPriceForCustomResource02, double directPriceForCustomResource03, double directPriceForCustomResource04, double directPriceForCustomResource05, double directPriceForOther)
        {
            Abs(ref directPriceForWork);
            Abs(ref directPriceForMaterial);
            Abs(ref directPriceForMechanization);
            Abs(ref directPriceForCustomResource01);
            Abs(ref directPriceForCustomResource02);
            Abs(ref directPriceForCustomResource03);
            Abs(ref directPriceForCustomResource04);
            Abs(ref directPriceForCustomResource05);
            Abs(ref directPriceForOther);
            double sum = directPriceForWork + directPriceForMaterial + directPriceForMechanization
                + directPriceForCustomResource01 + directPriceForCustomResource02 + directPriceForCustomResource03
                + directPriceForCustomResource04 + directPriceForCustomResource05 + directPriceForOther;
            return MathHelper.Round(sum, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// Sums any number of price parts as absolute values, so calling it with no arguments gives
        /// 0. Example: (12.5, -2.5) gives 15.
        /// </summary>
        public static double CalculateSubDirectPrice(params double[] prices)
        {
            double sum = 0d;
            foreach (double price in prices)
            {
                sum += Math.Abs(price);
            }
            return MathHelper.Round(sum, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// Uses the same nine-way absolute sum as CalculateDirectPrice, here over the additional
        /// amounts.
        /// </summary>
        public static double CalculateAdditionalPrice(double additionalPriceForWork, double additionalPriceForMaterial, double additionalPriceForMechanization, double directPriceForCustomResource01, double directPriceForCustomResource02, double directPriceForCustomResource03, double directPriceForCustomResource04, double directPriceForCustomResource05, double additionalPriceForOther)
        {
            Abs(ref additionalPriceForWork);
            Abs(ref additionalPriceForMaterial);
            Abs(ref additionalPriceForMechanization);
            Abs(ref directPriceForCustomResource01);
            Abs(ref directPriceForCustomResource02);
            Abs(ref directPriceForCustomResource03);
            Abs(ref directPriceForCustomResource04);
            Abs(ref directPriceForCustomResource05);
            Abs(ref additionalPriceForOther);
            double sum = additionalPriceForWork + additionalPriceForMaterial + additionalPriceForMechanization
                + directPriceForCustomResource01 + directPriceForCustomResource02 + directPriceForCustomResource03
                + directPriceForCustomResource04 + directPriceForCustomResource05 + additionalPriceForOther;
            return MathHelper.Round(sum, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// Multiplies a direct price by its rate, both taken as absolute values. Example: a direct
        /// price of 100 at a rate of 0.8 gives 80.
        /// </summary>
        public static double CalculateSubAdditionalPrice(double directPrice, double additionalRate)
        {
            Abs(ref directPrice);
            Abs(ref additionalRate);
            return MathHelper.Round(directPrice * additionalRate, CalculationRoundingLavelType.Lavel2);
        }

        /// <summary>
        /// Totals execution times as absolute values and rounds with RoundTo4Digits instead of a
        /// CalculationRoundingLavelType level.
        /// </summary>
        public static double CalculateExecutionTime(params double[] executionTimes)
        {
            double sum = 0d;
            foreach (double executionTime in executionTimes)
            {
                sum += Math.Abs(executionTime);
            }
            return MathHelper.RoundTo4Digits(sum);
        }

        /// <summary>
        /// Turns a time per unit into units per 8 hours by dividing 8 by the time. Example: 2 gives
        /// 4 and 0.5 gives 16.
        /// </summary>
        public static double CalcultateUnitPer8h(double executionTime)
        {
            Abs(ref executionTime);
            // A zero time returns 0 instead of dividing by zero, which for doubles would give
            // infinity.
            if (executionTime == 0d)
            {
                return 0d;
            }
            return MathHelper.Round(8d / executionTime);
        }

        /// <summary>
        /// The unit price is the direct price plus the additional price, both absolute. Example:
        /// 120 and 30 give 150.
        /// </summary>
        public static double CalculateUnitPrice(double directPrice, double additionalPrice)
        {
            Abs(ref directPrice);
            Abs(ref additionalPrice);
            return MathHelper.Round(directPrice + additionalPrice, CalculationRoundingLavelType.Lavel3);
        }

        /// <summary>
        /// Applies a single profit rate to the whole unit price. Example: 150 at 0.1 gives 15.
        /// </summary>
        public static double CalculateUnitProfit(double unitPrice, double profitRate)
        {
            Abs(ref unitPrice);
            Abs(ref profitRate);
            return MathHelper.Round(unitPrice * profitRate, CalculationRoundingLavelType.Lavel3);
        }

        /// <summary>
        /// Multiplies each of the nine direct and nine additional unit amounts by its own rate from
        /// profit, so resource types can carry different profit rates. Example: direct work 100 at
        /// 0.1 plus direct material 50 at 0.05, all else 0, gives 10 + 2.5 = 12.5. The rates are
        /// used as given, without taking absolute values, and profit must not be null because its
        /// members are read directly.
        /// </summary>
        public static double CalculateUnitProfit(double unitDirectWork, double unitDirectMaterials, double unitDirectMechanization, double unitDirectCustomResource01, double unitDirectCustomResource02, double unitDirectCustomResource03, double unitDirectCustomResource04, double unitDirectCustomResource05, double unitDirectOthers, double unitAdditionalWork, double unitAdditionalMaterials, double unitAdditionalMechanization, double unitAdditionalCustomResource01, double unitAdditionalCustomResource02, double unitAdditionalCustomResource03, double unitAdditionalCustomResource04, double unitAdditionalCustomResource05, double unitAdditionalOthers, ProfitBase profit)
        {
            Abs(ref unitDirectWork);
            Abs(ref unitDirectMaterials);
            Abs(ref unitDirectMechanization);
            Abs(ref unitDirectCustomResource01);
            Abs(ref unitDirectCustomResource02);
            Abs(ref unitDirectCustomResource03);
            Abs(ref unitDirectCustomResource04);
            Abs(ref unitDirectCustomResource05);
            Abs(ref unitDirectOthers);
            Abs(ref unitAdditionalWork);
            Abs(ref unitAdditionalMaterials);
            Abs(ref unitAdditionalMechanization);
            Abs(ref unitAdditionalCustomResource01);
            Abs(ref unitAdditionalCustomResource02);
            Abs(ref unitAdditionalCustomResource03);
            Abs(ref unitAdditionalCustomResource04);
            Abs(ref unitAdditionalCustomResource05);
            Abs(ref unitAdditionalOthers);

            // The direct contributions are summed first and the additional ones added afterwards;
            // the total is rounded once at the end, not term by term.
            double directProfit = unitDirectWork * profit.DirectWorkProfit
                + unitDirectMaterials * profit.DirectMaterialProfit
                + unitDirectMechanization * profit.DirectMechanizationProfit
                + unitDirectCustomResource01 * profit.DirectCustomResource01Profit
                + unitDirectCustomResource02 * profit.DirectCustomResource02Profit
                + unitDirectCustomResource03 * profit.DirectCustomResource03Profit
                + unitDirectCustomResource04 * profit.DirectCustomResource04Profit
                + unitDirectCustomResource05 * profit.DirectCustomResource05Profit
                + unitDirectOthers * profit.DirectOtherProfit;

            double totalProfit = directProfit
                + unitAdditionalWork * profit.AdditionalWorkProfit
                + unitAdditionalMaterials * profit.AdditionalMaterialProfit
                + unitAdditionalMechanization * profit.AdditionalMechanizationProfit
                + unitAdditionalCustomResource01 * profit.AdditionalCustomResource01Profit
                + unitAdditionalCustomResource02 * profit.AdditionalCustomResource02Profit
                + unitAdditionalCustomResource03 * profit.AdditionalCustomResource03Profit
                + unitAdditionalCustomResource04 * profit.AdditionalCustomResource04Profit
                + unitAdditionalCustomResource05 * profit.AdditionalCustomResource05Profit
                + unitAdditionalOthers * profit.AdditionalOtherProfit;

            return MathHelper.Round(totalProfit, CalculationRoundingLavelType.Lavel3);
        }

        /// <summary>
        /// Replaces a negative value in place with its magnitude. Zero, positive values and NaN are
        /// left untouched.
        /// </summary>
        private static void Abs(ref double doubleValue)
        {
            if (doubleValue < 0d)
            {
                doubleValue = Math.Abs(doubleValue);
            }
        }

        /// <summary>
        /// Adds the absolute unit price and unit profit and rounds at the Unit level. Example: 150
        /// and 15 give 165.
        /// </summary>
        public static double ClalculateUnitPriceWithProfit(double unitPrice, double unitProfit)
        {
            Abs(ref unitPrice);
            Abs(ref unitProfit);
            return MathHelper.Round(unitPrice + unitProfit, CalculationRoundingLavelType.Lavel3);
        }
    }
}
