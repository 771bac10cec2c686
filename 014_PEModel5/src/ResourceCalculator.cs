/*
 * Computes a resource's value as quantity times k times unit price, all taken as absolute values
 * and rounded at the Resource level. Example: 2 × 1.5 × 10 gives 30.
 */
using PECore;
using System;

namespace PEModel5
{
    /// <summary>
    /// Изчисления на стойността на ресурс.
    /// </summary>
    public static class ResourceCalculator
    {
        public static double CalculateResource(double quantity, double k, double unitPrice)
        {
            quantity = Math.Abs(quantity);
            k = Math.Abs(k);
            unitPrice = Math.Abs(unitPrice);
            return MathHelper.Round(quantity * k * unitPrice, CalculationRoundingLavelType.Lavel1);
        }
    }
}
