/*
 * For one estimate row, picks the names of its most expensive materials, joined into a single
 * comma-separated string.
 */
using PEModel;
using System.Collections.Generic;
using System.Linq;

namespace PEExport.EstimatingExport
{
    /// <summary>
    /// Строи низ от имената на най-скъпите материали на реда, докато натрупаната им
    /// стойност достигне <paramref name="thresholdPercentage"/>% от общата стойност на материалите.
    /// </summary>
    public static class SignificantMaterialsHelper
    {
        /// <param name="row">редът, чиито материали се обхождат.</param>
        /// <param name="thresholdPercentage">колко % от стойността трябва да покрият показаните материали (по-малка стойност → по-малко имена).</param>
        public static string GetSignificantMaterials(RowModel row, double thresholdPercentage = 50)
        {
            // A null row, or a row without a resource list, gives an empty string rather than an
            // error.
            if (row == null || row.RowAnalisys == null || row.RowAnalisys.Resources == null)
                return string.Empty;

            // Sorting by descending Price makes the loop take the costliest materials first.
            var materials = row.RowAnalisys.Resources
                .Where(r => r.ResourceType == PECore.ResourceType.Material)
                .OrderByDescending(r => r.Price)
                .ToList();

            if (!materials.Any())
                return string.Empty;

            var threshold = materials.Sum(m => m.Price) * (thresholdPercentage / 100);
            var result = new List<string>();
            double accumulated = 0;

            // Each name is added before the check, so at least one name is returned. Example: with
            // prices 60, 30 and 10 and the default 50, the threshold is 50, and the first material
            // alone reaches 60, so only its name is returned. With 80, two names are needed (60 +
            // 30 = 90).
            foreach (var resource in materials)
            {
                result.Add(resource.ResourceName);
                accumulated += resource.Price;
                if (accumulated >= threshold)
                    break;
            }

            return string.Join(", ", result);
        }
    }
}
