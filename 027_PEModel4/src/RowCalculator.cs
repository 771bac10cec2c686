/*
 * Computes per-row money and time figures. Direct and additional prices are sums of four
 * components; sub-prices, totals, profit and execution time are a unit value times a quantity.
 * Every method replaces negative inputs with their absolute values, and the nullable forms return
 * 0 as soon as either operand is null. Money results round at the Row level, while execution time
 * and days call MathHelper.Round without a level.
 */
using PECore;
using System;

namespace PEModel4
{
    public static class RowCalculator
    {
        /// <summary>
        /// Adds the four direct cost components; for example work 10, material -4, mechanization 0
        /// and other 1 give 15 before rounding.
        /// </summary>
        public static double CalculateDirectPrice(double directWorkPrice, double directMaterialPrice, double directMechanizationPrice, double directOtherPrice)
        {
            if (directWorkPrice < 0)
                directWorkPrice = Math.Abs(directWorkPrice);
            if (directMaterialPrice < 0)
                directMaterialPrice = Math.Abs(directMaterialPrice);
            if (directMechanizationPrice < 0)
                directMechanizationPrice = Math.Abs(directMechanizationPrice);
            if (directOtherPrice < 0)
                directOtherPrice = Math.Abs(directOtherPrice);
            return MathHelper.Round(directWorkPrice + directMaterialPrice + directMechanizationPrice + directOtherPrice, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Returns 0 when the unit price is missing, even if a quantity is given; a unit price of
        /// 2.5 with quantity -4 gives 10.
        /// </summary>
        public static double CalculateSubDirectPrice(double? unitDirectPrice, double? quantity)
        {
            if (!unitDirectPrice.HasValue)
                return 0;
            if (unitDirectPrice.Value < 0)
                unitDirectPrice = Math.Abs((double)unitDirectPrice);
            if (!quantity.HasValue)
                return 0;
            if (quantity.Value < 0)
                quantity = Math.Abs((double)quantity);
            return MathHelper.Round(unitDirectPrice.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Additional-cost counterpart of CalculateDirectPrice, with the same absolute-value and
        /// Row rounding rules.
        /// </summary>
        public static double CalculateAdditionalPrice(double additionalWorkPrice, double additionalMaterialPrice, double additionalMechanizationPrice, double additionalOtherPrice)
        {
            if (additionalWorkPrice < 0)
                additionalWorkPrice = Math.Abs(additionalWorkPrice);
            if (additionalMaterialPrice < 0)
                additionalMaterialPrice = Math.Abs(additionalMaterialPrice);
            if (additionalMechanizationPrice < 0)
                additionalMechanizationPrice = Math.Abs(additionalMechanizationPrice);
            if (additionalOtherPrice < 0)
                additionalOtherPrice = Math.Abs(additionalOtherPrice);
            return MathHelper.Round(additionalWorkPrice + additionalMaterialPrice + additionalMechanizationPrice + additionalOtherPrice, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Null checks run one operand at a time, so the quantity is not examined when the unit
        /// price is null; either null gives 0.
        /// </summary>
        public static double CalculateSubAdditionalPrice(double? unitAdditinoalPrice, double? quantity)
        {
            if (!unitAdditinoalPrice.HasValue)
                return 0;
            if (unitAdditinoalPrice.Value < 0)
                unitAdditinoalPrice = Math.Abs((double)unitAdditinoalPrice);
            if (!quantity.HasValue)
                return 0;
            if (quantity.Value < 0)
                quantity = Math.Abs((double)quantity);
            return MathHelper.Round(unitAdditinoalPrice.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Multiplies unit execution time by quantity; 1.5 per unit times 6 units gives 9, rounded
        /// without a Row level.
        /// </summary>
        public static double CalculateTotalExecutionTime(double? unitExecutionTime, double? quantity)
        {
            if (!unitExecutionTime.HasValue)
                return 0;
            if (unitExecutionTime.Value < 0)
                unitExecutionTime = Math.Abs((double)unitExecutionTime);
            if (!quantity.HasValue)
                return 0;
            if (quantity.Value < 0)
                quantity = Math.Abs((double)quantity);
            return MathHelper.Round(unitExecutionTime.Value * quantity.Value);
        }

        /// <summary>
        /// Converts total execution time into days of 8 units each; for example 20 gives 2.5, and
        /// -12 gives 1.5 after taking the absolute value.
        /// </summary>
        public static double CalculateTotalExecutionDays(double? totalExecutionTime)
        {
            if (!totalExecutionTime.HasValue)
                return 0;
            if (totalExecutionTime.Value < 0)
                totalExecutionTime = Math.Abs((double)totalExecutionTime);
            // The divisor is a literal 8, so changing the length of a working day means editing
            // this line.
            return MathHelper.Round(totalExecutionTime.Value / 8);
        }

        /// <summary>
        /// Total price is unit price times quantity at the Row rounding level; a null on either
        /// side yields 0, not an exception.
        /// </summary>
        public static double CalculateTotalPrice(double? unitPrice, double? quantity)
        {
            if (!unitPrice.HasValue)
                return 0;
            if (unitPrice.Value < 0)
                unitPrice = Math.Abs((double)unitPrice);
            if (!quantity.HasValue)
                return 0;
            if (quantity.Value < 0)
                quantity = Math.Abs((double)quantity);
            return MathHelper.Round(unitPrice.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Profit follows the same pattern, so a negative unit profit is counted as positive; for
        /// example -3 times 2 gives 6.
        /// </summary>
        public static double CalculateProfit(double? unitProfit, double? quantity)
        {
            if (!unitProfit.HasValue)
                return 0;
            if (unitProfit.Value < 0)
                unitProfit = Math.Abs((double)unitProfit);
            if (!quantity.HasValue)
                return 0;
            if (quantity.Value < 0)
                quantity = Math.Abs((double)quantity);
            return MathHelper.Round(unitProfit.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Total including profit, again a unit value times the absolute quantity, rounded at the
        /// Row level.
        /// </summary>
        public static double CalculateTotalPriceWothProfit(double? unitPriceWithProfit, double? quantity)
        {
            if (!unitPriceWithProfit.HasValue)
                return 0;
            if (unitPriceWithProfit.Value < 0)
                unitPriceWithProfit = Math.Abs((double)unitPriceWithProfit);
            if (!quantity.HasValue)
                return 0;
            if (quantity.Value < 0)
                quantity = Math.Abs((double)quantity);
            return MathHelper.Round(unitPriceWithProfit.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }
    }
}
