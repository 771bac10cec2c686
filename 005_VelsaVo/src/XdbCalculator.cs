/*
 * Computes an analysis's direct sums per resource kind, the additional costs from the database's
 * percents and the final price, rounding to cents at each stage.
 */
using System;
using System.Collections.Generic;

namespace VelsaVo
{
    /// <summary>
    /// Изчислява преките и допълнителните съставки на стойността.
    /// </summary>
    public static class XdbCalculator
    {
        /// <summary>
        /// Сума на един ресурс: норма по коефициент по цена, закръглена до стотинка.
        /// </summary>
        public static double LineValue(double norm, double coefficient, double price)
        {
            // For example norm 2, coefficient 1.1 and price 10 give 22.00. Because each line is
            // rounded before summing, totals are sums of rounded lines.
            return Math.Round(norm * coefficient * price, 2);
        }

        /// <summary>
        /// Допълнителна стойност за един вид ресурс по процента му.
        /// </summary>
        public static double AdditionalValue(double component, double percent)
        {
            // For example a labour sum of 150.00 at 80 percent gives 120.00.
            return Math.Round(component * percent / 100.0, 2);
        }

        /// <summary>
        /// Изчислява сумите на един анализ от ресурсите му и процентите на базата.
        /// </summary>
        public static XdbTotals Calculate(IEnumerable<IXdbResourceValues> resources, XdbPercents percents)
        {
            XdbTotals totals = new XdbTotals();
            double hours = 0;

            // Without percents, no additional cost is added for any kind.
            if (percents == null) percents = new XdbPercents();

            if (resources != null)
            {
                foreach (IXdbResourceValues resource in resources)
                {
                    // Resources that report themselves as not well formed add nothing, not even
                    // hours.
                    if (!resource.IsWellFormed) continue;

                    double value = LineValue(resource.Norm, resource.Coefficient, resource.Price);
                    switch (resource.Kind)
                    {
                        // Labour hours add the norm alone, without the coefficient.
                        case XdbResourceKind.Work: totals.Work += value; hours += resource.Norm; break;
                        case XdbResourceKind.Material: totals.Materials += value; break;
                        case XdbResourceKind.Mechanization: totals.Mechanization += value; break;
                        case XdbResourceKind.Service: totals.Services += value; break;
                    }
                }
            }

            // Re-rounding removes the binary drift that builds up when many two-decimal values are
            // added.
            totals.Work = Math.Round(totals.Work, 2);
            totals.Materials = Math.Round(totals.Materials, 2);
            totals.Mechanization = Math.Round(totals.Mechanization, 2);
            totals.Services = Math.Round(totals.Services, 2);

            // Each kind's additional cost is rounded before the four are added. Work 100.00 and
            // materials 50.00 at 80 and 10 percent give 80.00 + 5.00 = 85.00 and a price of
            // 235.00.
            totals.Additional = Math.Round(
                AdditionalValue(totals.Work, percents.Work)
              + AdditionalValue(totals.Materials, percents.Materials)
              + AdditionalValue(totals.Mechanization, percents.Mechanization)
              + AdditionalValue(totals.Services, percents.Services), 2);

            totals.Price = Math.Round(totals.Work + totals.Materials + totals.Mechanization + totals.Services + totals.Additional, 2);
            totals.LabourHours = Math.Round(hours, 4);

            return totals;
        }
    }
}
