/*
 * Describes one resource line inside an analysis: code, name, unit, quantity, a coefficient K, a
 * unit price, and a resource type that says which cost share it belongs to. Price is the product
 * of quantity, K and unit price, computed on read. The setters of those three inputs raise Price
 * so bound views refresh. AnalisysModel groups these lines by Type to build the price shares and
 * the labour time.
 */
using System;

namespace PEDataBaseModel
{
    public class ResourceModel : PECore.ModelBase
    {
        private string code;
        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        private string dimension;
        public string Dimension
        {
            get { return dimension; }
            set { SetProperty(ref dimension, value); }
        }
        private double quantity;
        public double Quantity
        {
            get { return quantity; }
            set
            {
                SetProperty(ref quantity, value);
                UpdateResult();
            }
        }
        private double k;
        public double K
        {
            get { return k; }
            set
            {
                SetProperty(ref k, value);
                UpdateResult();
            }
        }
        private double unitPrice;
        public double UnitPrice
        {
            get { return unitPrice; }
            set
            {
                SetProperty(ref unitPrice, value);
                UpdateResult();
            }
        }
        /// <summary>
        /// Example: Quantity 2, K 1.5 and UnitPrice 10 give 30. If any factor is 0, the price is 0.
        /// </summary>
        public double Price
        {
            get { return Quantity * K * UnitPrice; }
        }

        private PECore.ResourceType type;
        public PECore.ResourceType Type
        {
            get { return type; }
            set { SetProperty(ref type, value); }
        }

        /// <summary>
        /// Gives the heading label for the resource's share. A Type outside the four listed values
        /// throws NotImplementedException.
        /// </summary>
        public string ResourceTypeDescription
        {
            get
            {
                switch (Type)
                {
                    case PECore.ResourceType.Work:
                        return "I. Труд";
                    case PECore.ResourceType.Material:
                        return "II. Материали";
                    case PECore.ResourceType.Mechanization:
                        return "III. Механизация";
                    case PECore.ResourceType.Other:
                        return "IV. Други";
                    default:
                        throw new NotImplementedException("Не описан тип ресурс.");
                }
            }
        }

        public ResourceModel()
        {}

        /// <summary>
        /// Builds a placeholder line with quantity and K of 1 and unit price 0, so its Price stays
        /// 0 until a price is entered. Type is left at its default value.
        /// </summary>
        public static ResourceModel CreateOtherResource()
        {
            return new ResourceModel() { Code="-", Name="Ресурс тип 'Други'", Dimension="м-ка", Quantity=1, K=1, UnitPrice=0};
        }

        /// <summary>
        /// Copies every value, including the type through its backing field, so the clone is
        /// independent of the source.
        /// </summary>
        public override object Clone()
        {
            return new ResourceModel()
            {
                Code = this.Code,
                Name = this.Name,
                Dimension = this.Dimension,
                Quantity = this.Quantity,
                K = this.K,
                UnitPrice = this.UnitPrice,
                Type = this.type
            };
        }

        private void UpdateAll()
        {
            OnPropertysChanged(nameof(Code), nameof(Name), nameof(Dimension), 
                nameof(Quantity), nameof(K), nameof(UnitPrice), nameof(Type), 
                nameof(ResourceTypeDescription), nameof(Price));
        }

        private void UpdateResult()
        {
            OnPropertyChanged(nameof(Price));
        }
    }
}
