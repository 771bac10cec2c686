/*
 * Builds or rebalances a row's resource breakdown so its price, including per-type additional
 * rates and profit, reaches a target. MultipliGenerator scales quantities; CalibrateGenerator
 * solves one parameter of one resource for the gap to the target; MinimalTargetPrice gives the
 * price left when that parameter is zeroed. DeliveryGenerator and ProportionGenerator replace the
 * resource list outright. These three require Profit to be a plain ProfitModel and apply (1 +
 * rate) factors from AdditionalValues.
 */
using PECore;
using PEModel;
using System;

namespace PECommon.Helpers
{
    public static class GeneratorLogicHelper
    {
        /// <summary>
        /// Returns the row unchanged if it is invalid or has no resources; otherwise it scales the
        /// quantities of row.CloneThis(), not of row itself.
        /// </summary>
        public static RowModel MultipliGenerator(this RowModel row, double multipliValue)
        {
            if (!IsRowValid(row))
            {
                return row;
            }

            if (row.RowAnalisys.Resources.Count == 0)
            {
                return row;
            }

            // A negative value divides instead of multiplying: -4 becomes 0.25, so quantities
            // shrink to a quarter.
            if (multipliValue < 0)
            {
                multipliValue = 1.0 / Math.Abs(multipliValue);
            }

            // Zero is treated as 1, yielding an unscaled copy rather than zeroing every quantity.
            if (multipliValue == 0)
            {
                multipliValue = 1;
            }

            var newRow = row.CloneThis();

            foreach (var item in newRow.RowAnalisys.Resources)
            {
                item.Quantity *= multipliValue;
            }

            newRow.RaiseAll();

            return newRow.CloneThis();
        }

        /// <summary>
        /// Assumes a resource adds Quantity × K × UnitPrice × (1 + type rate) × (1 + profit) to the
        /// row price. That is linear in each of the first three, so the change to one of them is
        /// the price gap divided by the product of the others. The passed resource is changed in
        /// place and its CloneThis is returned. A null row or resource, or a negative target,
        /// returns it untouched.
        /// </summary>
        public static ResourceModel CalibrateGenerator(this RowModel row, ResourceModel resource, CalibrateMode mode, double targetUnitPrice)
        {
            if (row == null)
            {
                return resource;
            }

            if (resource == null)
            {
                return resource;
            }

            if (targetUnitPrice < 0)
            {
                return resource;
            }

            if (!(row.AdditionalValues.Profit is ProfitModel))
            {
                throw new NotImplementedException("Генераторът не поддържа сложни дефиниции за проценти");
            }

            // Recomputes the row so UnitPriceWithProfitRate reflects its current resources and
            // rates; .Value throws InvalidOperationException if the price is null.
            DeepUpdate(row);

            var targetedValueRate = ((ProfitModel)row.AdditionalValues.Profit).Profit + 1;
            double resourceRate = 0;

            var unitPrice = row.UnitPriceWithProfitRate.Value;

            var deltaValue = targetUnitPrice - unitPrice;

            // Uses the additional rate of the resource's own type; any other type throws.
            switch (resource.ResourceType)
            {
                case ResourceType.Work:
                    resourceRate = 1 + row.AdditionalValues.WorkRate;
                    break;
                case ResourceType.Material:
                    resourceRate = 1 + row.AdditionalValues.MaterialRate;
                    break;
                case ResourceType.Mechanization:
                    resourceRate = 1 + row.AdditionalValues.MechanizationRate;
                    break;
                case ResourceType.Other:
                    resourceRate = 1 + row.AdditionalValues.OtherRate;
                    break;
                default:
                    throw new NotImplementedException("Използван е непознат тип ресурс.");
            }

            switch (mode)
            {
                // Example: with K 1, UnitPrice 10, work rate 0.2 and profit 0.1, the divisor is 1
                // × 10 × 1.2 × 1.1 = 13.2. A current price of 100 and a target of 113.2 give a gap
                // of 13.2, so Quantity grows by 1. Only this mode rounds, to four decimals.
                case CalibrateMode.Quantity:
                    // If either divisor parameter is zero or negative, the resource is left as it
                    // was, avoiding division by zero; the other two modes use the same guard.
                    if (resource.K > 0 && resource.UnitPrice > 0) // Ако нито един от параметрите не е нула.
                    {
                        resource.Quantity += Math.Round((deltaValue / (resource.K * resource.UnitPrice * resourceRate * targetedValueRate)), 4);
                    }

                    break;
                case CalibrateMode.K:
                    if (resource.Quantity > 0 && resource.UnitPrice > 0) // Ако нито един от параметрите не е нула.
                    {
                        resource.K += (deltaValue / (resource.Quantity * resource.UnitPrice * resourceRate * targetedValueRate));
                    }

                    break;
                case CalibrateMode.UnitPrice:
                    if (resource.Quantity > 0 && resource.K > 0)// Ако нито един от параметрите не е нула.
                    {
                        resource.UnitPrice += (deltaValue / (resource.Quantity * resource.K * resourceRate * targetedValueRate));
                    }

                    break;
                default:
                    throw new NotImplementedException("Използван е непозат тип за калибриране.");
            }

            return resource.CloneThis();
        }

        /// <summary>
        /// Дава минималната възможна цена с която се достигат сумарни проценти, по текущите проценти и ако текущият ресурс е нулиран.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static double MinimalTargetPrice(this RowModel row,PEModel.ResourceModel resource, PECore.CalibrateMode calibrateMode)
        {
            if (!IsRowValid(row))
            {
                return 0;
            }

            // On a CloneThis copy, zeroes the parameter named by the mode for the resource at the
            // same position, then reads that copy's price with profit. The resource must be an
            // element of row.RowAnalisys.Resources; otherwise IndexOf gives -1 and the indexing
            // throws.
            int index = row.RowAnalisys.Resources.IndexOf(resource);
            var workingRow = row.CloneThis();
            var currentResource = workingRow.RowAnalisys.Resources[index];

            switch (calibrateMode)
            {
                case CalibrateMode.Quantity:
                    workingRow.RowAnalisys.Resources[index].Quantity = 0;
                    break;
                case CalibrateMode.K:
                    workingRow.RowAnalisys.Resources[index].K = 0;
                    break;
                case CalibrateMode.UnitPrice:
                    workingRow.RowAnalisys.Resources[index].UnitPrice = 0;
                    break;
                default:
                    throw new NotImplementedException("Използван е неразпознат режим за калибриране.");
            }

            var unitPrice = workingRow.UnitPriceWithProfitRate;

            return unitPrice.Value;
        }

        /// <summary>
        /// Replaces the clone's resources with a single material resource. It is priced so that
        /// Quantity × K × UnitPrice × (1 + material rate) × (1 + profit) equals TargetPrice; no
        /// DeepUpdate is done here.
        /// </summary>
        public static RowModel DeliveryGenerator(this RowModel row, string DeliveryName, string DeliveryDim, double DeliveryQuantity, double TargetPrice)
        {
            if (!(row.AdditionalValues.Profit is ProfitModel))
            {
                throw new NotImplementedException("Генераторът не поддържа сложни дефиниции за проценти");
            }

            var newRow = row.CloneThis();            
            double profitValue = ((ProfitModel)row.AdditionalValues.Profit).Profit + 1;
            double matRate = row.AdditionalValues.MaterialRate + 1;

            var newResource = new ResourceModel();
            newResource.Code = "-";
            newResource.ResourceName = DeliveryName;            
            newResource.ResourceDimension = DeliveryDim;
            newResource.Quantity = DeliveryQuantity;
            newResource.K = 1;
            newResource.ResourceType = ResourceType.Material;

            newRow.Code = "Дос 001";

            // Example: TargetPrice 120, quantity 10, profit 0.2 and material rate 0 give 120 / (10
            // × 1 × 1.2 × 1) = 10. A quantity of 0 gives an infinite or NaN price, since double
            // division does not throw.
            newResource.UnitPrice = TargetPrice / (DeliveryQuantity * newResource.K * profitValue * matRate);

            newRow.RowAnalisys.Resources.Clear();
            newRow.RowAnalisys.Resources.Add(newResource);

            return newRow;
        }

        /// <summary>
        /// Replaces the resources with up to four generated ones whose costs split targetPrice by
        /// the work, material and mechanization shares. A type with a zero share gets no resource.
        /// The list order is work, material, auxiliary material, mechanization.
        /// </summary>
        public static RowModel ProportionGenerator(this RowModel row, double targetPrice, double partWork, double partMaterials, double partMechanization,
                                           string workName, double workUnitPrice,
                                           string materialName, string materialDim, double materialAdditional,
                                           string mechanizationName, double mechanizationUnitPrice)
        {
            if (!(row.AdditionalValues.Profit is ProfitModel))
            {
                throw new NotImplementedException("Генераторът не поддържа сложни дефиниции за проценти");
            }

            var newRow = row.CloneThis();
            DeepUpdate(newRow);
            // The sum of the shares is rounded before the comparison, so 0.7, 0.2 and 0.1 count as
            // 1. Otherwise the original row is returned, not the updated copy.
            if (Math.Round(partWork + partMaterials + partMechanization, 10) != 1)
            {
                return row;
            }

            double profitRate = ((ProfitModel)row.AdditionalValues.Profit).Profit + 1;
            double workRate = row.AdditionalValues.WorkRate + 1;
            double matRate = row.AdditionalValues.MaterialRate + 1;
            double mechRate = row.AdditionalValues.MechanizationRate + 1;

            // Profit is removed first, then each share is divided by its type's factor. Example: a
            // target of 132 with profit 0.1 leaves 120; a work share of 0.5 gives 60; a work rate
            // of 0.2 leaves 50 of base work cost.
            targetPrice /= profitRate;
            var targetWork = (targetPrice * partWork) / workRate;
            var targetMat = (targetPrice * partMaterials) / matRate;
            var targetMech = (targetPrice * partMechanization) / mechRate;

            ResourceModel work = null;
            ResourceModel material = null;
            ResourceModel auxiliaryMaterial = null;
            ResourceModel mechanization = null;

            if (partWork > 0)
            {
                work = new ResourceModel(ResourceType.Work);
                work.Code = "";
                work.ResourceName = workName;
                work.ResourceDimension = "Ч.Ч.";
                work.K = 1;
                work.UnitPrice = workUnitPrice;

                // With workUnitPrice 10, the 50 above becomes a quantity of 5; a price of 0 gives
                // quantity 0.
                if (work.UnitPrice > 0)
                {
                    work.Quantity = targetWork / (work.UnitPrice * work.K);
                }

                if (work.UnitPrice == 0)
                {
                    work.Quantity = 0;
                }
            }

            if (partMaterials > 0)
            {
                material = new ResourceModel(ResourceType.Material);
                auxiliaryMaterial = new ResourceModel(ResourceType.Material); ;

                material.Code = "";
                material.ResourceName = materialName;
                material.ResourceDimension = materialDim;
                material.K = 1;
                material.Quantity = 1;

                auxiliaryMaterial.Code = "";
                auxiliaryMaterial.ResourceName = "Помощни материали";
                auxiliaryMaterial.ResourceDimension = "%";
                auxiliaryMaterial.K = 1;
                auxiliaryMaterial.Quantity = materialAdditional;


                // Both material lines share one price, so if each contributes Quantity × K ×
                // UnitPrice, their sum is targetMat. Example: targetMat 110 with
                // materialAdditional 0.1 gives a price of 100, and 100 × 1 + 100 × 0.1 = 110.
                material.UnitPrice = targetMat / (1 + materialAdditional);
                auxiliaryMaterial.UnitPrice = targetMat / (1 + materialAdditional);
            }

            if (partMechanization > 0)
            {
                mechanization = new ResourceModel(ResourceType.Mechanization);
                mechanization.Code = "";
                mechanization.ResourceName = mechanizationName;
                mechanization.ResourceDimension = "МСМ";
                mechanization.K = 1;
                mechanization.UnitPrice = mechanizationUnitPrice;
                // A mechanizationUnitPrice of 0 makes this quantity infinite or NaN.
                mechanization.Quantity = targetMech / (mechanization.UnitPrice * mechanization.K);
            }


            newRow.RowAnalisys.Resources.Clear();

            if (work != null)
            {
                newRow.RowAnalisys.Resources.Add(work);
            }

            if (material != null)
            {
                newRow.RowAnalisys.Resources.Add(material);
            }

            if (auxiliaryMaterial != null)
            {
                newRow.RowAnalisys.Resources.Add(auxiliaryMaterial);
            }

            if (mechanization != null)
            {
                newRow.RowAnalisys.Resources.Add(mechanization);
            }


            return newRow;
        }

        /// <summary>
        /// True when the row, its analysis and the analysis's resource list are all non-null; an
        /// empty list still counts as valid.
        /// </summary>
        private static bool IsRowValid(RowBase row)
        {
            if (row == null)
            {
                return false;
            }

            if (row.RowAnalisys == null)
            {
                return false;
            }

            if (row.RowAnalisys.Resources == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls the row's own DeepUpdate with CloneThis of its additional values and numeration.
        /// If the row has none, it uses a default model from AdditionalValuesFactory and a new
        /// NumerationModel instead.
        /// </summary>
        private static void DeepUpdate(RowBase row)
        {
            var headerValues = row.AdditionalValues == null ? AdditionalValuesFactory.CreateAdditionalValuesModel() : row.AdditionalValues.CloneThis();
            var numeration = row.NumerationModel == null ? new NumerationModel() : row.NumerationModel.CloneThis();

            row.DeepUpdate(headerValues, numerationModel: numeration);
        }
    }
}
