/*
 * Checks the row generators on a small row whose unit price with profit is worked out below:
 * calibrating the work quantity to a target, the lowest target left without the work, a delivery
 * row, a proportion split and a negative multiplier. Price recalculates the row with its own
 * surcharges before reading, so each check sees current values.
 */
using System.Linq;
using PECommon.Helpers;
using PECore;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.PECommon
{
    public class GeneratorLogicTests
    {
        /// <summary>Work 2 h × 10 and material 1 × 30 with work 80%, material 10% and profit 10%: 75.9.</summary>
        private static RowModel Row()
        {
            RowModel row = RowFactory.CreateRow();
            row.AdditionalValues = AdditionalValuesFactory.CreateAdditionalValuesModel();
            ResourceModel work = ResourceFactory.CreateWorkResource(10);
            work.Quantity = 2;
            ResourceModel material = ResourceFactory.CreateMaterialResource();
            material.Quantity = 1;
            material.UnitPrice = 30;
            row.RowAnalisys.Resources.Add(work);
            row.RowAnalisys.Resources.Add(material);
            row.Quantity = 1;
            return row;
        }

        /// <summary>
        /// Runs DeepUpdate on the row with its own AdditionalValues and a new numeration, then
        /// reads UnitPriceWithProfitRate through Value, which throws if the row has no price.
        /// </summary>
        private static double Price(RowModel row)
        {
            row.DeepUpdate(row.AdditionalValues, new NumerationModel());
            return row.UnitPriceWithProfitRate.Value;
        }

        [Fact]
        public void GeneratorsReachTheTargetPrice()
        {
            RowModel row = Row();
            // Work 2 × 10 × 1.8 = 36 and material 30 × 1.1 = 33 give 69, and 69 × 1.1 = 75.9; six
            // decimals absorb double rounding.
            Assert.Equal(75.9, Price(row), 6);

            // 19.8 more through the work quantity: 1 × 10 × 1.8 × 1.1 per hour.
            ResourceModel work = row.RowAnalisys.Resources[0];
            row.CalibrateGenerator(work, CalibrateMode.Quantity, 95.7);
            // 95.7 − 75.9 = 19.8 is exactly one more hour, so the quantity goes from 2 to 3.
            Assert.Equal(3, work.Quantity, 6);
            Assert.Equal(95.7, Price(row), 6);

            // Without the work the material alone is left: 30 × 1.1 × 1.1.
            Assert.Equal(36.3, row.MinimalTargetPrice(work, CalibrateMode.Quantity), 6);

            // One material of 4 units: 96.8 / (4 × 1.1 × 1.1).
            RowModel delivery = Row().DeliveryGenerator("Доставка", "бр", 4, 96.8);
            Assert.Equal(20, delivery.RowAnalisys.Resources.Single().UnitPrice, 6);
            Assert.Equal(96.8, Price(delivery), 6);

            // 198 without profit is 180: half work, a quarter each material and machines.
            RowModel proportion = Row().ProportionGenerator(198, 0.5, 0.25, 0.25, "Работник", 10, "Материал", "м3", 0.1, "Машина", 20);
            Assert.Equal(4, proportion.RowAnalisys.Resources.Count);
            Assert.Equal(198, Price(proportion), 6);
            // 0.7 + 0.2 + 0.1 is a little under 1 in doubles.
            Assert.Equal(198, Price(Row().ProportionGenerator(198, 0.7, 0.2, 0.1, "Работник", 10, "Материал", "м3", 0.1, "Машина", 20)), 6);
        }

        [Fact]
        public void NegativeMultiplierDividesTheQuantities()
        {
            RowModel row = Row();
            // A multiplier of −4 divides by 4: 2 → 0.5 and 1 → 0.25, while the source row keeps
            // its quantity of 2, so the result is a separate row.
            RowModel result = row.MultipliGenerator(-4);

            Assert.Equal(new[] { 0.5, 0.25 }, result.RowAnalisys.Resources.Select(r => r.Quantity));
            Assert.Equal(2, row.RowAnalisys.Resources[0].Quantity);
        }
    }
}
