/*
 * Prices one resource line as quantity × k × unit price, all made positive, rounded at the
 * Resource level; 2 × 1.5 × 10 gives 30.
 */
using System;

using PECore;

namespace PEModel
{
	public static class ResourceCalculator
	{
		public static double CalculateResource(double quantity, double k, double unitPrice)
		{
			if (quantity < 0) quantity = Math.Abs(quantity);
			if (k < 0) k = Math.Abs(k);
			if (unitPrice < 0) unitPrice = Math.Abs(unitPrice);

			return MathHelper.Round(quantity * k * unitPrice, CalculationRoundingLavelType.Lavel1);
		}
	}
}
