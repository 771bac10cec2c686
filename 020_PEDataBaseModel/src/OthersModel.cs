/*
 * Describes one entry of the catalogue of other services by code, name, unit and a unit price held
 * as text. ToString lists it on one line, and Clone makes an independent copy of the four strings.
 */

namespace PEDataBaseModel
{
    public class OthersModel : PECore.ModelBase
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
        private string unitPrice;
        public string UnitPrice
        {
            get { return unitPrice; }
            set { SetProperty(ref unitPrice, value); }
        }

        public OthersModel()
        { }

        /// <summary>
        /// Reads the backing fields directly and ends with a newline, so DataBaseModel.ToString can
        /// stack entries one per line.
        /// </summary>
        public override string ToString()
        {
            return $"Други: {code}, {name}, {dimension}, {unitPrice}\n";
        }

        public override object Clone()
        {
            return new OthersModel()
            {
                Code = this.Code,
                Name = this.Name,
                Dimension = this.Dimension,
                UnitPrice = this.UnitPrice
            };
        }
    }
}
