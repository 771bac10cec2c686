/*
 * Describes one material in a database catalogue: code, name, unit of measure, the Dsr value and a
 * unit price kept as text. ToString gives a one-line listing. Clone copies all five values into a
 * new instance.
 */

namespace PEDataBaseModel
{
    public class MaterialModel : PECore.ModelBase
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

        /// <summary>
        /// Доставна складска цена
        /// </summary>
        private double dsr;
        public double Dsr
        {
            get { return dsr; }
            set { SetProperty(ref dsr, value); }
        }

        /// <summary>
        /// Held as a string, unlike the numeric Dsr; nothing here parses it.
        /// </summary>
        private string unitPrice;
        public string UnitPrice
        {
            get { return unitPrice; }
            set { SetProperty(ref unitPrice, value); }
        }

        public MaterialModel()
        { }

        public override string ToString()
        {
            return $"Други: {code}, {name}, {dimension}, {unitPrice}, {dsr}\n";
        }

        /// <summary>
        /// All members are strings or doubles, so the copy shares no mutable state with the
        /// original.
        /// </summary>
        public override object Clone()
        {
            return new MaterialModel()
            {
                Code = this.Code,
                Name = this.Name,
                Dimension = this.Dimension,
                Dsr = this.Dsr,
                UnitPrice = this.UnitPrice
            };
        }
    }

}
