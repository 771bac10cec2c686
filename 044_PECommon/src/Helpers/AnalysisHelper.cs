/*
 * Converts a database analysis into an AnalysisModel by copying each resource's code, name,
 * dimension, type, quantity, K and unit price. It can optionally override the price of work
 * resources.
 */
using PEDataBaseModel;
using PEModel;
using System;

namespace PECommon.Helpers
{
    public static class AnalysisHelper
    {
        public static AnalysisModel ToAnalysis(this AnalisysModel dbAnalysis, double? standardWorkRate = null)
        {
            if (dbAnalysis == null)
            {
                return null;
            }

            // Returns null rather than an empty model for a null analysis or one without
            // resources, so callers must check the result.
            if (dbAnalysis.Resources.Count == 0)
            {
                return null;
            }

            var analysis = new AnalysisModel();

            for (int i = 0; i < dbAnalysis.Resources.Count; i++)
            {
                analysis.Resources.Add(new PEModel.ResourceModel()
                {
                    Code = dbAnalysis.Resources[i].Code,
                    ResourceName = dbAnalysis.Resources[i].Name,
                    ResourceDimension = dbAnalysis.Resources[i].Dimension,
                    ResourceType = dbAnalysis.Resources[i].Type,
                    Quantity = dbAnalysis.Resources[i].Quantity,
                    K = dbAnalysis.Resources[i].K,
                    UnitPrice = dbAnalysis.Resources[i].UnitPrice,
                });

            }

            // The override replaces the price of every Work resource. With standardWorkRate 15, a
            // work resource priced 12.5 becomes 15, while materials keep their copied price.
            if (standardWorkRate.HasValue)
            {
                foreach (var item in analysis.Resources)
                {
                    if (item.ResourceType == PECore.ResourceType.Work)
                    {
                        item.UnitPrice = standardWorkRate.Value;
                    }
                }
            }

            return analysis;
        }
    }
}
