/*
 * Keeps a cloned row and four delivery settings. Row hands them to the delivery helper on every
 * read, so the returned row is rebuilt from the current values each time.
 */
using PEModel;
using PECommon.Helpers;

namespace PEGenerators.Delivery.Model
{
    public class DeliveryModel
    {
        string deliveryName;
        string deliveryDim;
        double deliveryQuantity;
        double targetPrice;

        RowModel row;

        public RowModel Row { get => GeneratorLogicHelper.DeliveryGenerator(row, deliveryName, deliveryDim, deliveryQuantity, targetPrice); }

        public string DeliveryName { get => deliveryName; set => deliveryName = value; }
        public string DeliveryDim { get => deliveryDim; set => deliveryDim = value; }
        public double DeliveryQuantity { get => deliveryQuantity; set => deliveryQuantity = value; }
        public double TargetPrice { get => targetPrice; set => targetPrice = value; }

        public DeliveryModel(RowModel originalRow)
        {
            row = (RowModel)originalRow.Clone();

            // Defaults are a fixed name, the row's own dimension and a quantity of 1.0; the target
            // price starts at 0 from the field's default.
            deliveryName = "Примерно име";
            deliveryDim = row.RowDimension;
            deliveryQuantity = 1.0;
        }
    }
}
