/*
 * Builds a resource report of labour, materials or machinery from executed quantities. Executed
 * quantities are summed per estimate Guid, over all acts or over a single act. The estimate is
 * then walked, and for every position with an analysis each resource of the requested type is
 * multiplied by the executed quantity. Resources that match on every compared field are merged
 * into one report line.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PECore;

namespace PEModel
{
    /// <summary>
    /// Преглед труд/материали/механизация по актове.
    /// Чист калкулатор — не пипа UI/PEContext.
    /// </summary>
    public static class ActingResourceReportCalculator
    {
        public static Dictionary<string, double> GetExecutedQuantities(ActingModel actingModel)
        {
            var executedQuantities = new Dictionary<string, double>();

            if (actingModel == null)
                return executedQuantities;

            // Addition does not depend on order, but acts are taken in the same chronological
            // order used elsewhere.
            foreach (var act in ActingCalculator.GetOrderedActs(actingModel))
                AccumulateExecutedQuantities(act, executedQuantities);

            return executedQuantities;
        }

        /// <summary>
        /// A null act gives an empty dictionary, so the report built from it is empty.
        /// </summary>
        public static Dictionary<string, double> GetExecutedQuantities(ActModel act)
        {
            var executedQuantities = new Dictionary<string, double>();
            AccumulateExecutedQuantities(act, executedQuantities);
            return executedQuantities;
        }

        private static void AccumulateExecutedQuantities(
                                            ActModel act,
                                            Dictionary<string, double> executedQuantities)
        {
            if (act == null)
                return;

            act.IterateRows(row =>
            {
                // Branch, custom and Guid-less rows never count. Rows of deleted positions are
                // summed but find no estimate row in BuildReport, so they add nothing.
                if (row.IsBranch || row.IsCustom || row.RowGuid == null)
                    return;

                if (!row.CurrentQuantity.HasValue)
                    return;

                // On a miss, prev is 0, so the first quantity for a Guid starts the sum.
                executedQuantities.TryGetValue(row.RowGuid, out var prev);
                executedQuantities[row.RowGuid] = prev + row.CurrentQuantity.Value;
            });
        }

        public static ObservableCollection<ResourceReportModel> BuildReport(
                                                                    EstimatingModel estimatingModel,
                                                                    ActingModel actingModel,
                                                                    ResourceType resourceType)
        {
            return BuildReport(
                estimatingModel,
                GetExecutedQuantities(actingModel),
                resourceType);
        }

        public static ObservableCollection<ResourceReportModel> BuildReport(
                                                                    EstimatingModel estimatingModel,
                                                                    ActModel act,
                                                                    ResourceType resourceType)
        {
            return BuildReport(
                estimatingModel,
                GetExecutedQuantities(act),
                resourceType);
        }

        /// <summary>
        /// Сумира ресурсите по реални изпълнени количества.
        /// </summary>
        private static ObservableCollection<ResourceReportModel> BuildReport(
                                                                    EstimatingModel estimatingModel, 
                                                                    Dictionary<string, double> executedQuantities,
                                                                    ResourceType resourceType)
        {
            var resources = new ObservableCollection<ResourceReportModel>();
            if (estimatingModel == null)
                return resources;

            EstimatingIteratorHelper.Iterate(estimatingModel, 
                rowBase =>
                {
                    // Only RowModel positions with an analysis and a resource list contribute, so
                    // FlatRowModel rows add no resources.
                    if (!(rowBase is RowModel row) ||
                            row.RowAnalisys == null ||
                            row.RowAnalisys.Resources == null)
                        return;

                    // A net executed quantity of zero, for example 5 and then -5 across acts,
                    // skips the position entirely, and its resources are not counted in
                    // NumberOfUses.
                    if (row.Guid == null ||
                            !executedQuantities.TryGetValue(row.Guid, out double executedQuantity) ||
                            executedQuantity == 0)
                        return;

                    foreach (var res in row.RowAnalisys.Resources.Where(r => r.ResourceType == resourceType))
                        AddResource(resources, res, executedQuantity);
                });

            return resources;
        }

        /// <summary>
        /// Добавя един ресурс в отчета, като при съвпадение по Code, ResourceName,
        /// ResourceDimension, K, UnitPrice и ResourceType новите количества се
        /// събират към вече съществуващия ред.
        /// </summary>
        private static void AddResource(
                                    ObservableCollection<ResourceReportModel> resources,
                                    ResourceModel resource, 
                                    double executedQuantity)
        {
            // Linear search over the lines already added. The match uses exact equality on every
            // field, including the double K and UnitPrice, so resources that differ by any
            // fraction stay on separate lines.
            foreach (var res in resources)
            {
                if (resource.Code == res.Code && 
                        resource.ResourceName == res.ResourceName && 
                        resource.ResourceDimension == res.ResourceDimension && 
                        resource.K == res.K && 
                        resource.UnitPrice == res.UnitPrice && 
                        resource.ResourceType == res.ResourceType)
                {
                    // Example: a resource with 0.5 per unit on a position executed 20 adds 10.
                    // NumberOfUses counts how many positions fed the line.
                    res.Quantity += executedQuantity * resource.Quantity;
                    res.NumberOfUses += 1;
                    return;
                }
            }

            resources.Add(
                new ResourceReportModel(resource)
                {
                    Quantity = executedQuantity * resource.Quantity,
                    NumberOfUses = 1,
                });
        }
    }
}
