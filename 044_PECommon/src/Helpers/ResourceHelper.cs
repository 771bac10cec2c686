/*
 * Merges a resource into an analysis's resource list. It also highlights the estimate rows whose
 * analyses contain a chosen resource, marking them through Flag and FlagMessage.
 */
using System;
using System.Linq;
using PECore;
using PEModel;

namespace PECommon.Helpers
{
    public static class ResourceHelper
    {
        public static void AddToExistingResource(this AnalysisModel analysisModel, ResourceModel resourceModel)
        {
            // Does nothing when either argument is null or when the analysis has no resource list.
            if (resourceModel == null || analysisModel == null || analysisModel?.Resources == null)
            {
                return;
            }

            var resources = analysisModel.Resources;
            ResourceModel originalResource = null;
            // The loop does not stop at the first match, so if several resources match, the last
            // one receives the added quantity.
            foreach (var resource in resources)
            {
                if (!resource.IsBaseOfResourceEquals(resourceModel))
                {
                    continue;
                }

                originalResource = resource;
            }

            if (originalResource != null)
            {
                // Adding a quantity of 3 to a matching resource with quantity 2 leaves 5, and no
                // new entry is created.
                originalResource.Quantity += resourceModel.Quantity;
                return;
            }

            // With no match, the result of CloneThis is appended instead of the passed object.
            resources.Add(resourceModel.CloneThis());
        }

        public static void SelectResourceInEstimating(this EstimatingModel estimating, ResourceModel selectedResource = null)
        {
            if (estimating == null)
            {
                return;
            }

            // A null selection clears the flag and message on every row the iterator visits.
            if (selectedResource == null)
            {
                EstimatingIteratorHelper.Iterate(estimating, row => {
                    row.Flag = RowFlag.None;
                    row.FlagMessage = string.Empty;
                });

                return;
            }

            // Rows that are null, are not RowModel, or have no analysis are skipped and keep
            // whatever flag they had.
            EstimatingIteratorHelper.Iterate(estimating, row => {
                if (row == null)
                {
                    return;
                }

                if (!(row is RowModel))
                {
                    return;
                }

                if (((RowModel)row).RowAnalisys == null)
                {
                    return;
                }

                // A match needs all five fields equal, including an exact double comparison of
                // UnitPrice.
                var resourcesCollection = ((RowModel)row).RowAnalisys.Resources.Where(r => r.ResourceType == selectedResource.ResourceType && 
                                                                                            r.Code == selectedResource.Code && 
                                                                                            r.ResourceName == selectedResource.ResourceName && 
                                                                                            r.ResourceDimension == selectedResource.ResourceDimension && 
                                                                                            r.UnitPrice == selectedResource.UnitPrice);

                var containsResource = resourcesCollection != null && resourcesCollection.Count() > 0;

                // Non-matching rows are reset to None, which clears a highlight left over from an
                // earlier selection.
                row.Flag = containsResource ? RowFlag.Yellow : RowFlag.None;
                row.FlagMessage = containsResource ? $"Този ред съдъра ресура '{selectedResource.ResourceName}'" : string.Empty;

            });

        }

    }
}
