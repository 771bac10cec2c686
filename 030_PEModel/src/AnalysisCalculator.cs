/*
 * Turns the per-resource-type prices of an analysis into rounded totals. It covers the direct and
 * additional sums, the additional share from a rate, the unit price, profit and unit price with
 * profit, plus execution time and output per 8 hours. Every input is reduced to its absolute value
 * first, so a sign never lowers a total: -12.5 counts as 12.5. Sums are rounded through MathHelper
 * at the Analysis level and values per unit at the UnitPrice level. Both CalculateUnitProfit
 * overloads and CalculateUnitTypeProfit rely on ProfitByRate, which pools amounts that carry the
 * same profit rate before rounding.
 */
using System;
using System.Collections.Generic;

using PECore;

namespace PEModel
{
	public static class AnalysisCalculator
	{
		/// <summary>
		/// Adds the nine direct prices (work, material, mechanization, five custom resource types,
		/// other) and rounds the sum once at the Analysis level; for example 10 + 4.5 + 2 with the
		/// rest zero gives Round(16.5).
		/// </summary>
		public static double CalculateDirectPrice(double directPriceForWork,
												  double directPriceForMaterial,
												  double directPriceForMechanization,
												  double directPriceForCustomResource01,
												  double directPriceForCustomResource02,
												  double directPriceForCustomResource03,
												  double directPriceForCustomResource04,
												  double directPriceForCustomResource05,
												  double directPriceForOther)
		{
			if (directPriceForWork < 0) directPriceForWork = Math.Abs(directPriceForWork);
			if (directPriceForMaterial < 0) directPriceForMaterial = Math.Abs(directPriceForMaterial);
			if (directPriceForMechanization < 0) directPriceForMechanization = Math.Abs(directPriceForMechanization);
			if (directPriceForCustomResource01 < 0) directPriceForCustomResource01 = Math.Abs(directPriceForCustomResource01);
			if (directPriceForCustomResource02 < 0) directPriceForCustomResource02 = Math.Abs(directPriceForCustomResource02);
			if (directPriceForCustomResource03 < 0) directPriceForCustomResource03 = Math.Abs(directPriceForCustomResource03);
			if (directPriceForCustomResource04 < 0) directPriceForCustomResource04 = Math.Abs(directPriceForCustomResource04);
			if (directPriceForCustomResource05 < 0) directPriceForCustomResource05 = Math.Abs(directPriceForCustomResource05);
			if (directPriceForOther < 0) directPriceForOther = Math.Abs(directPriceForOther);

			return MathHelper.Round(directPriceForWork +
									directPriceForMaterial +
									directPriceForMechanization +
									directPriceForCustomResource01 +
									directPriceForCustomResource02 +
									directPriceForCustomResource03 +
									directPriceForCustomResource04 +
									directPriceForCustomResource05 +
									directPriceForOther, CalculationRoundingLavelType.Lavel2);
		}

		/// <summary>
		/// Variable-length form of the direct sum: any number of prices, each made positive, added
		/// and rounded at the Analysis level; an empty argument list rounds a zero sum.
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
		/// Same shape as CalculateDirectPrice for the additional prices; all nine parameters,
		/// including the five custom-resource ones, enter the sum in the same way.
		/// </summary>
		public static double CalculateAdditionalPrice(double additionalPriceForWork,
													  double additionalPriceForMaterial,
													  double additionalPriceForMechanization,
													  double directPriceForCustomResource01,
													  double directPriceForCustomResource02,
													  double directPriceForCustomResource03,
													  double directPriceForCustomResource04,
													  double directPriceForCustomResource05,
													  double additionalPriceForOther)
		{
			if (additionalPriceForWork < 0) additionalPriceForWork = Math.Abs(additionalPriceForWork);
			if (additionalPriceForMaterial < 0) additionalPriceForMaterial = Math.Abs(additionalPriceForMaterial);
			if (additionalPriceForMechanization < 0) additionalPriceForMechanization = Math.Abs(additionalPriceForMechanization);
			if (directPriceForCustomResource01 < 0) directPriceForCustomResource01 = Math.Abs(directPriceForCustomResource01);
			if (directPriceForCustomResource02 < 0) directPriceForCustomResource02 = Math.Abs(directPriceForCustomResource02);
			if (directPriceForCustomResource03 < 0) directPriceForCustomResource03 = Math.Abs(directPriceForCustomResource03);
			if (directPriceForCustomResource04 < 0) directPriceForCustomResource04 = Math.Abs(directPriceForCustomResource04);
			if (directPriceForCustomResource05 < 0) directPriceForCustomResource05 = Math.Abs(directPriceForCustomResource05);
			if (additionalPriceForOther < 0) additionalPriceForOther = Math.Abs(additionalPriceForOther);

			return MathHelper.Round(additionalPriceForWork +
									additionalPriceForMaterial +
									additionalPriceForMechanization +
									directPriceForCustomResource01 +
									directPriceForCustomResource02 +
									directPriceForCustomResource03 +
									directPriceForCustomResource04 +
									directPriceForCustomResource05 +
									additionalPriceForOther, CalculationRoundingLavelType.Lavel2);
		}

		/// <summary>
		/// The rate is a plain multiplier, so a direct price of 200 at rate 0.1 gives 20 before
		/// rounding, while a rate of 10 would give 2000.
		/// </summary>
		public static double CalculateSubAdditionalPrice(double directPrice, double additionalRate)
			{
			if (directPrice < 0) directPrice = Math.Abs(directPrice);
			if (additionalRate < 0) additionalRate = Math.Abs(additionalRate);

			return MathHelper.Round(directPrice * additionalRate, CalculationRoundingLavelType.Lavel2);
		}

		/// <summary>
		/// Totals execution times like the price sums, but rounds with MathHelper.RoundTo4Digits
		/// instead of a rounding level.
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
		/// rounding, which here uses MathHelper.Round without a rounding level.
		/// </summary>
		public static double CalcultateUnitPer8h(double executionTime)
		{
			if (executionTime < 0) executionTime = Math.Abs(executionTime);
			// Zero time returns 0 instead of dividing by zero.
			if (executionTime == 0) return 0;

			return MathHelper.Round(8 / executionTime);
		}

		/// <summary>
		/// Unit price is direct plus additional, rounded at the UnitPrice level rather than the
		/// Analysis level used for its parts.
		/// </summary>
		public static double CalculateUnitPrice(double directPrice, double additionalPrice)
		{
			if (directPrice < 0) directPrice = Math.Abs(directPrice);
			if (additionalPrice < 0) additionalPrice = Math.Abs(additionalPrice);

			return MathHelper.Round(directPrice + additionalPrice, CalculationRoundingLavelType.Lavel3);
		}

		/// <summary>
		/// Profit on a whole unit price at one rate: 150 at 0.08 gives 12 before rounding; the
		/// other overload applies a separate rate per resource type and price kind instead.
		/// </summary>
		public static double CalculateUnitProfit(double unitPrice, double profitRate)
		{
			if (unitPrice < 0) unitPrice = Math.Abs(unitPrice);
			if (profitRate < 0) profitRate = Math.Abs(profitRate);

			return MathHelper.Round(unitPrice * profitRate, CalculationRoundingLavelType.Lavel3);
		}
				

        /// <summary>
        /// Profit from 18 unit amounts with the matching rates from ProfitBase. The order is direct
        /// then additional, each as work, materials, mechanization, custom 01 to 05, others. The
        /// amounts and rates arrays below must keep that same order, because ProfitByRate pairs
        /// them by index.
        /// </summary>
        public static double CalculateUnitProfit(double unitDirectWork,
                                                 double unitDirectMaterials,
                                                 double unitDirectMechanization,
                                                 double unitDirectCustomResource01,
                                                 double unitDirectCustomResource02,
                                                 double unitDirectCustomResource03,
                                                 double unitDirectCustomResource04,
                                                 double unitDirectCustomResource05,
                                                 double unitDirectOthers,
                                                 double unitAdditionalWork,
                                                 double unitAdditionalMaterials,
                                                 double unitAdditionalMechanization,
                                                 double unitAdditionalCustomResource01,
                                                 double unitAdditionalCustomResource02,
                                                 double unitAdditionalCustomResource03,
                                                 double unitAdditionalCustomResource04,
                                                 double unitAdditionalCustomResource05,
                                                 double unitAdditionalOthers,
                                                 ProfitBase profit)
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

            // Without a profit base there are no rates, so the profit is 0.
            if (profit == null) return 0;

			#region Calculate

			double[] amounts = new double[] {unitDirectWork,
											 unitDirectMaterials,
											 unitDirectMechanization,
											 unitDirectCustomResource01,
											 unitDirectCustomResource02,
											 unitDirectCustomResource03,
											 unitDirectCustomResource04,
											 unitDirectCustomResource05,
											 unitDirectOthers,
											 unitAdditionalWork,
											 unitAdditionalMaterials,
											 unitAdditionalMechanization,
											 unitAdditionalCustomResource01,
											 unitAdditionalCustomResource02,
											 unitAdditionalCustomResource03,
											 unitAdditionalCustomResource04,
											 unitAdditionalCustomResource05,
											 unitAdditionalOthers };

			// Rate i must belong to amount i, so a new resource type has to be added to both
			// arrays at the same position. A shorter rates array makes ProfitByRate throw, and a
			// misplaced entry silently pairs the wrong values.
			double[] rates = new double[] {profit.DirectWorkProfit,
										   profit.DirectMaterialProfit,
										   profit.DirectMechanizationProfit,
										   profit.DirectCustomResource01Profit,
										   profit.DirectCustomResource02Profit,
										   profit.DirectCustomResource03Profit,
										   profit.DirectCustomResource04Profit,
										   profit.DirectCustomResource05Profit,
										   profit.DirectOtherProfit,
										   profit.AdditionalWorkProfit,
										   profit.AdditionalMaterialProfit,
										   profit.AdditionalMechanizationProfit,
										   profit.AdditionalCustomResource01Profit,
										   profit.AdditionalCustomResource02Profit,
										   profit.AdditionalCustomResource03Profit,
										   profit.AdditionalCustomResource04Profit,
										   profit.AdditionalCustomResource05Profit,
										   profit.AdditionalOtherProfit };

            return ProfitByRate(amounts, rates);
			
			#endregion
		}


		/// <summary>
		/// Profit for one resource type from its direct and additional amounts and their two rates;
		/// when both rates are equal the amounts are pooled, so 30 and 20 at 0.1 each give
		/// Round(Round(50) * 0.1).
		/// </summary>
		public static double CalculateUnitTypeProfit(double direct,
													 double additional,
													 double directRate,
													 double additionalRate)
		{
			return ProfitByRate(new double[] { Math.Abs(direct), Math.Abs(additional) }, 
								new double[] { directRate, additionalRate });
		}

		/// <summary>
		/// Groups amounts by profit rate and rounds once per distinct rate. Each group's sum is
		/// rounded at the Analysis level, multiplied by the rate and rounded again; the group
		/// results are then summed and rounded at the UnitPrice level. Example: amounts 10, 5, 3
		/// with rates 0.1, 0.1, 0.2 form groups 0.1 with 15 and 0.2 with 3, giving 1.5 + 0.6 = 2.1
		/// before the final rounding. rates needs at least as many entries as amounts.
		/// </summary>
		private static double ProfitByRate(double[] amounts, double[] rates)
		{
			// Each entry is a two-element array: [0] holds the rate, [1] the running total of
			// amounts at that rate.
			List<double[]> directList = new List<double[]>();

			for (int i = 0; i < amounts.Length; i++)
			{
				// Rates are made positive here, so callers pass them as they are.
				double rate = Math.Abs(rates[i]);
				// A pair with a zero amount or a zero rate adds nothing and is left out of the
				// groups.
				if (amounts[i] == 0 || rate == 0) continue;

				// Rates are matched by exact double equality, so 0.1 and a computed 0.1000000001
				// form separate groups.
				double[] item = directList.Find(g => g[0] == rate);
				if (item == null)
				{
					directList.Add(new double[] { rate, amounts[i] });
				}
				else
				{
					item[1] += amounts[i];
				}
			}

			double result = 0;

			foreach (double[] item in directList)
			{
                result += MathHelper.Round(MathHelper.Round(item[1], CalculationRoundingLavelType.Lavel2) * item[0], CalculationRoundingLavelType.Lavel2);
			}

			return MathHelper.Round(result, CalculationRoundingLavelType.Lavel3);
		}

		/// <summary>
		/// Clears the sign of a value in place for the 18-amount CalculateUnitProfit overload.
		/// </summary>
		private static void Abs(ref double doubleValue)
		{
            if (doubleValue < 0) doubleValue = Math.Abs(doubleValue);
		}

		/// <summary>
		/// Final price per unit: unit price plus unit profit, both made positive and rounded at the
		/// UnitPrice level, so 100 and 8 give 108.
		/// </summary>
		public static double ClalculateUnitPriceWithProfit(double unitPrice, double unitProfit)
		{
			if (unitPrice < 0) unitPrice = Math.Abs(unitPrice);
			if (unitProfit < 0) unitProfit = Math.Abs(unitProfit);

			return MathHelper.Round(unitPrice + unitProfit, CalculationRoundingLavelType.Lavel3);
		}
	}
}
