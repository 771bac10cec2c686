/*
 * Turns the cost parts and quantities of an estimate row into rounded money, profit and
 * labour-time figures. Every method depends only on its arguments. Negative inputs are replaced by
 * their absolute value, and a null nullable input makes the result zero. Results pass through
 * MathHelper.Round, with the Price level for money. CalculateDirectPrice and
 * CalculateAdditionalPrice sum per-resource prices. The Sub, Total and Profit methods multiply a
 * unit figure by a quantity. CalculateRowProfit and CalculateTypeTotal combine figures already
 * computed. No state is shared, so the methods may be called in any order.
 */
using PECore;
using System;

namespace PEModel
{
    /// <summary>
    /// Статичен клас, който трябва да изчислява всички цени и
    /// структурни данни необходими за запълване на редовете
    /// </summary>
    public static class RowCalculator
    {
        /// <summary>
        /// Изчислява директната цена на бранша/реда.
        /// </summary>
        /// <returns>Директна цена на бранша/реда.</returns>
        public static double CalculateDirectPrice(double directWorkPrice, double directMaterialPrice,
            double directMechanizationPrice, double directCustomResource01Price, double directCustomResource02Price,
            double directCustomResource03Price, double directCustomResource04Price, double directCustomResource05Price,
            double directOtherPrice)
        {
            // Уверява се че всичко е позитивно.
            if (directWorkPrice < 0) directWorkPrice = Math.Abs(directWorkPrice);
            if (directMaterialPrice < 0) directMaterialPrice = Math.Abs(directMaterialPrice);
            if (directMechanizationPrice < 0) directMechanizationPrice = Math.Abs(directMechanizationPrice);
            if (directCustomResource01Price < 0) directCustomResource01Price = Math.Abs(directCustomResource01Price);
            if (directCustomResource02Price < 0) directCustomResource02Price = Math.Abs(directCustomResource02Price);
            if (directCustomResource03Price < 0) directCustomResource03Price = Math.Abs(directCustomResource03Price);
            if (directCustomResource04Price < 0) directCustomResource04Price = Math.Abs(directCustomResource04Price);
            if (directCustomResource05Price < 0) directCustomResource05Price = Math.Abs(directCustomResource05Price);
            if (directOtherPrice < 0) directOtherPrice = Math.Abs(directOtherPrice);

            // The nine parts are summed after their signs are corrected and rounded only once at
            // the end. For example, parts 10.5 and -2 with zero for the rest give 10.5 + 2 = 12.5
            // before rounding.
            return MathHelper.Round(directWorkPrice + directMaterialPrice + directMechanizationPrice +
                directCustomResource01Price + directCustomResource02Price + directCustomResource03Price +
                directCustomResource04Price + directCustomResource05Price + directOtherPrice, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Изчислява директна цена на ред.
        /// </summary>
        /// <returns>Директна цена на ред.</returns>
        public static double CalculateSubDirectPrice(double? unitDirectPrice, double? quantity)
        {
            // 0, ако някое от полетата е null
            if (unitDirectPrice == null) return 0d;
            // Only a negative value is replaced, so -4 becomes 4 and the product is never
            // negative.
            if (unitDirectPrice.Value < 0d) unitDirectPrice = Math.Abs(unitDirectPrice.Value);

            // This is checked after the unit price, so a null quantity yields 0 even when the
            // price is valid.
            if (quantity == null) return 0d;
            if (quantity.Value < 0d) quantity = Math.Abs(quantity.Value);

            // Example: unit price 12.5 and quantity -3 give 12.5 * 3 = 37.5 before rounding at the
            // Price level.
            return MathHelper.Round(unitDirectPrice.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Изчислява допълнителната цена на бранша/реда.
        /// </summary>
        /// <returns>Допълнителната цена на бранша/реда.</returns>
        public static double CalculateAdditionalPrice(double additionalWorkPrice, double additionalMaterialPrice,
            double additionalMechanizationPrice, double additionalCustomResource01Price, double additionalCustomResource02Price,
            double additionalCustomResource03Price, double additionalCustomResource04Price, double additionalCustomResource05Price,
            double additionalOtherPrice)
        {
            // Уверява се че всичко е позитивно.
            if (additionalWorkPrice < 0) additionalWorkPrice = Math.Abs(additionalWorkPrice);
            if (additionalMaterialPrice < 0) additionalMaterialPrice = Math.Abs(additionalMaterialPrice);
            if (additionalMechanizationPrice < 0) additionalMechanizationPrice = Math.Abs(additionalMechanizationPrice);
            if (additionalCustomResource01Price < 0) additionalCustomResource01Price = Math.Abs(additionalCustomResource01Price);
            if (additionalCustomResource02Price < 0) additionalCustomResource02Price = Math.Abs(additionalCustomResource02Price);
            if (additionalCustomResource03Price < 0) additionalCustomResource03Price = Math.Abs(additionalCustomResource03Price);
            if (additionalCustomResource04Price < 0) additionalCustomResource04Price = Math.Abs(additionalCustomResource04Price);
            if (additionalCustomResource05Price < 0) additionalCustomResource05Price = Math.Abs(additionalCustomResource05Price);
            if (additionalOtherPrice < 0) additionalOtherPrice = Math.Abs(additionalOtherPrice);

            // Follows the same scheme as CalculateDirectPrice, applied to the additional resource
            // prices. The corrected parts are summed and rounded once at the Price level.
            return MathHelper.Round(additionalWorkPrice + additionalMaterialPrice + additionalMechanizationPrice +
                additionalCustomResource01Price + additionalCustomResource02Price + additionalCustomResource03Price +
                additionalCustomResource04Price + additionalCustomResource05Price + additionalOtherPrice, CalculationRoundingLavelType.Lavel4);
        }

        
        /// <summary>
        /// Изчислява цена на ред.
        /// </summary>
        /// <returns>Цена на ред.</returns>
        public static double CalculateSubAdditionalPrice(double? unitAdditinoalPrice, double? quantity)
        {
            // 0, ако някое от полетата е null
            if (unitAdditinoalPrice == null) return 0d;
            if (unitAdditinoalPrice.Value < 0d) unitAdditinoalPrice = Math.Abs((double)unitAdditinoalPrice);

            if (quantity == null) return 0d;
            if (quantity.Value < 0d) quantity = Math.Abs((double)quantity);

            // Example: an additional unit price of 4 and a quantity of 2.5 give 10 before
            // rounding.
            return MathHelper.Round(unitAdditinoalPrice.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Изчислява общо време за изпълнение.
        /// </summary>
        /// <returns>Общо време за изпълнение в човеко-часове.</returns>
        public static double CalculateTotalExecutionTime(double? unitExecutionTime, double? quantity)
        {
            // 0, ако някое от полетата е null
            if (unitExecutionTime == null) return 0d;
            if (unitExecutionTime.Value < 0d) unitExecutionTime = Math.Abs((double)unitExecutionTime);

            if (quantity == null) return 0d;
            if (quantity.Value < 0d) quantity = Math.Abs((double)quantity);

            // Labour time uses the Round overload without a level, unlike the money methods. For
            // example, 2.5 per unit for a quantity of 4 gives 10.
            return MathHelper.Round(unitExecutionTime.Value * quantity.Value);
        }

        /// <summary>
        /// Изчислява общото време за изпълнение в ден.
        /// </summary>
        public static double CalculateTotalExecutionDays(double? totalExecutionTime)
        {
            // 0, ако полето е null
            if (totalExecutionTime == null) return 0d;
            if (totalExecutionTime.Value < 0d) totalExecutionTime = Math.Abs((double)totalExecutionTime);

            // The total is divided by 8: 20 gives 2.5 before rounding. Because the sign is flipped
            // first, -20 also gives 2.5.
            return MathHelper.Round(totalExecutionTime.Value / 8d);
        }

        /// <summary>
        /// Изчислява цена на ред.
        /// </summary>
        /// <returns>Цена на ред.</returns>
        public static double CalculateTotalPrice(double? unitPrice, double? quantity)
        {
            // 0, ако някое от полетата е null
            if (unitPrice == null) return 0d;
            if (unitPrice.Value < 0d) unitPrice = Math.Abs(unitPrice.Value);

            if (quantity == null) return 0d;
            if (quantity.Value < 0d) quantity = Math.Abs(quantity.Value);

            // Example: unit price 7.2 for 10 units gives 72 before rounding at the Price level.
            return MathHelper.Round(unitPrice.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Изчислява печалба.
        /// </summary>
        /// <returns>Печалба.</returns>
        public static double CalculateProfit(double? unitProfit, double? quantity)
        {
            // 0, ако някое от полетата е null
            if (unitProfit == null) return 0d;
            if (unitProfit.Value < 0d) unitProfit = Math.Abs((double)unitProfit);

            if (quantity == null) return 0d;
            if (quantity.Value < 0d) quantity = Math.Abs((double)quantity);

            // Unit profit is scaled by quantity like the prices. For example, 1.2 per unit for 50
            // units gives 60.
            return MathHelper.Round(unitProfit.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Изчислява печалбата на реда.
        /// </summary>
        public static double CalculateRowProfit(double? totalPrice, double? totalPriceWithProfit)
        {
            // Nulls count as zero, and a negative difference is clamped to zero. A price of 100
            // with 115 gives 15, while 100 with 90 gives 0. A missing totalPrice makes the whole
            // totalPriceWithProfit count as profit.
            return MathHelper.Round(Math.Max(0d, totalPriceWithProfit.GetValueOrDefault() - totalPrice.GetValueOrDefault()), CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Изчислява цена на ред с печалба.
        /// </summary>
        /// <returns>Цена на ред с печалба.</returns>
        public static double CalculateTotalPriceWothProfit(double? unitPriceWithProfit, double? quantity)
        {
            // 0, ако някое от полетата е null
            if (unitPriceWithProfit == null) return 0d;
            if (unitPriceWithProfit.Value < 0d) unitPriceWithProfit = Math.Abs(unitPriceWithProfit.Value);

            if (quantity == null) return 0d;
            if (quantity.Value < 0d) quantity = Math.Abs(quantity.Value);

            // Uses the same multiply-and-round scheme, here with the unit price that already
            // includes profit.
            return MathHelper.Round(unitPriceWithProfit.Value * quantity.Value, CalculationRoundingLavelType.Lavel4);
        }

        /// <summary>
        /// Сумира всички стойности на типа.
        /// </summary>
        public static double? CalculateTypeTotal(double? direct, double? additional, double? profit)
        {
            // Missing parts count as zero instead of making the total null, so direct 100,
            // additional null and profit 20 give 120. Unlike the other methods, signs are not
            // corrected here, so a negative part lowers the total.
            return MathHelper.Round(direct.GetValueOrDefault() + additional.GetValueOrDefault() + profit.GetValueOrDefault(), CalculationRoundingLavelType.Lavel4);
        }
    }
}
