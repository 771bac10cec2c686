/*
 * Holds a material preset with code, name, unit and Dsr value. These are the same fields as
 * MaterialModel except the text unit price, and each one raises change notifications through
 * SetProperty.
 */
using PECore;

namespace PEDataBaseModel
{
    public class PredefinedMaterial : ModelBase
    {
        private string _code;
        public string Code { get => _code; set => SetProperty(ref _code, value); }

        private string _name;
        public string Name { get => _name; set => SetProperty(ref _name, value); }

        private string _dimension;
        public string Dimension { get => _dimension; set => SetProperty(ref _dimension, value); }

        private double _dsr;
        public double Dsr { get => _dsr; set => SetProperty(ref _dsr, value); }

        /// <summary>
        /// Makes a value copy of the four fields into a new instance.
        /// </summary>
        public override object Clone()
        {
            return new PredefinedMaterial()
            {
                Code = Code,
                Name = Name,
                Dimension = Dimension,
                Dsr = Dsr,
            }
            ;
        }
    }
}
