/*
 * Holds the surcharge rates applied on top of each cost share, as fractions. The defaults are 0.8
 * for labour, 0.2 for materials, 0.2 for machinery and 0 for other costs. CMPModel.ParametersPrice
 * multiplies each share by its rate. DataBaseModel and IndexDataModel each keep one set for the
 * whole database.
 */

namespace PEDataBaseModel
{
    public class ParametersModel : PECore.ModelBase
    {
        private double workParameter = 0.8;
        public double WorkParameter
        {
            get { return workParameter; }
            set { SetProperty(ref workParameter, value); }
        }

        private double materialParameter = 0.2;
        public double MaterialParameter
        {
            get { return materialParameter; }
            set { SetProperty(ref materialParameter, value); }
        }

        private double mechanizationParameter = 0.2;
        public double MechanizationParameter
        {
            get { return mechanizationParameter; }
            set { SetProperty(ref mechanizationParameter, value); }
        }

        private double otherParameter = 0;
        public double OtherParameter
        {
            get { return otherParameter; }
            set { SetProperty(ref otherParameter, value); }
        }

        public ParametersModel()
        {
        }

        /// <summary>
        /// Prints the rates as percentages by multiplying by 100, so the default labour rate 0.8
        /// appears as 80.
        /// </summary>
        public override string ToString()
        {
            string res = "";
            res += "Параметри";
            res += "=========";
            res += $"Труд: {workParameter * 100}\n";
            res += $"Материали: {materialParameter * 100}\n";
            res += $"Механизация: {mechanizationParameter * 100}\n";
            res += $"Други: {otherParameter * 100}\n\n";

            return res;
        }

        /// <summary>
        /// A value copy: all four rates are doubles, so editing the clone leaves the source
        /// unchanged.
        /// </summary>
        public override object Clone()
        {
            return new ParametersModel()
            {
                WorkParameter = this.WorkParameter,
                MaterialParameter = this.MaterialParameter,
                MechanizationParameter = this.MechanizationParameter,
                OtherParameter = this.OtherParameter
            };
        }
    }
}
