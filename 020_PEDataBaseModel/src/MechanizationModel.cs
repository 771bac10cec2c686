/*
 * Describes one machinery entry of a database catalogue by code, name, unit and a unit price held
 * as text. It provides a one-line listing and a value copy through Clone.
 */

namespace PEDataBaseModel
{
    public class MechanizationModel : PECore.ModelBase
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

        /// <summary>
        /// Gives Dimension a default unit so a new entry is not blank; setting Dimension replaces
        /// it.
        /// </summary>
        public MechanizationModel()
        {
            dimension = "мсм";
        }

        public override string ToString()
        {
            return $"Механизация: {code}, {name}, {dimension}, {unitPrice}\n";
        }

        /// <summary>
        /// The copy takes Dimension from the source, so the source's value overwrites the
        /// constructor default.
        /// </summary>
        public override object Clone()
        {
            return new MechanizationModel()
            {
                Code = this.Code,
                Name = this.Name,
                Dimension = this.Dimension,
                UnitPrice = this.UnitPrice
            };
        }
    }
}
