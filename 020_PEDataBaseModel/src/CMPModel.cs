/*
 * Models one line of the estimate tree: a node with code, name, unit and descriptions that is
 * either a priced row or holds child nodes in Rows. The direct costs come from its AnalisysModel.
 * ParametersPrice adds surcharges by multiplying each cost share by the matching rate in its
 * ParametersModel, and Price is the sum of both. All prices are computed on read, and the private
 * update methods raise the names views need to read them again.
 */
using PECore;
using System.Collections.ObjectModel;

namespace PEDataBaseModel
{
    public class CMPModel : ModelBase
    {
        private ObservableCollection<CMPModel> rows;
        public ObservableCollection<CMPModel> Rows
        {
            get { return rows; }
            set { SetProperty(ref rows, value); }
        }

        private RowType rowType = RowType.Row;
        public RowType RowType
        {
            get { return rowType; }
            set { SetProperty(ref rowType, value); }
        }       

        private string code = string.Empty;
        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }

        private string name = string.Empty;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private string dimension = string.Empty;
        public string Dimension
        {
            get { return dimension; }
            set { SetProperty(ref dimension, value); }
        }

        private string description = string.Empty;
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private string longDescription = string.Empty;
        public string LongDescription
        {
            get { return longDescription; }
            set { SetProperty(ref longDescription, value); }
        }

        private ParametersModel parameters;
        public ParametersModel Parameters
        {
            get { return parameters; }
            set { SetProperty(ref parameters, value); UpdateCalculations(); }
        }

        private AnalisysModel analisys;
        public AnalisysModel Analisys
        {
            get { return analisys; }
            set { SetProperty(ref analisys, value); UpdateCalculations(); }
        }

        /// <summary>
        /// Example with the default rates 0.8, 0.2, 0.2 and 0: labour 100, materials 50, machinery
        /// 20 and other 10 give direct costs of 180. ParametersPrice is 80 + 10 + 4 + 0 = 94, so
        /// Price is 274.
        /// </summary>
        public double Price
        {
            get { return WorkPrice + MaterialPrice + MechanizationPrice + OtherPrice + ParametersPrice; }
        }

        public double WorkPrice
        {
            // Each share falls back to 0 when Analisys is null, so Price and ParametersPrice can
            // still be computed without an analysis.
            get { if (Analisys != null) { return Analisys.WorkPrice; } else { return 0; } }
        }

        public double MaterialPrice
        {
            get { if (Analisys != null) { return Analisys.MaterialPrice; } else { return 0; } }
        }

        public double MechanizationPrice
        {
            get { if (Analisys != null) { return Analisys.MechanizationPrice; } else { return 0; } }
        }

        public double OtherPrice
        {
            get { if (Analisys != null) { return Analisys.OtherPrice; } else { return 0; } }
        }

        /// <summary>
        /// Unlike the shares, this sum is not rounded again. With Parameters null it is 0, and
        /// Price is then only the direct costs.
        /// </summary>
        public double ParametersPrice
        {
            get
            {
                if (Parameters != null)
                {
                    return WorkPrice * Parameters.WorkParameter
                     + MaterialPrice * Parameters.MaterialParameter
                     + MechanizationPrice * Parameters.MechanizationParameter
                     + OtherPrice * Parameters.OtherParameter;
                }
                return 0;
            }
        }

        public double TimeForExecution
        {
            get { if (analisys != null) { return analisys.TimeForExecution; } else { return 0; } }
        }

        /// <summary>
        /// Only rows show a time; group nodes give an empty string. The value uses four decimals
        /// and at least one integer digit, so 3 prints as 3.0000 and 0.5 as 0.5000, with the
        /// current culture's decimal separator.
        /// </summary>
        public string TimeForExecutionString
        {
            get
            {
                if (rowType != RowType.Row)
                    return string.Empty;

                return TimeForExecution.ToString("#0.0000");
            }
        }

        public CMPModel()
        {
            Rows = new ObservableCollection<CMPModel>();
            parameters = new ParametersModel();
            analisys = new AnalisysModel();
        }

        private void Update()
        {
            OnPropertysChanged(nameof(RowType), nameof(Code), nameof(Name), nameof(Dimension), nameof(Description), nameof(LongDescription));
            UpdateCalculations();
        }

        /// <summary>
        /// Raises the inputs together with every derived price. The price getters hold no state, so
        /// views only read them again on these notifications.
        /// </summary>
        private void UpdateCalculations()
        {
            OnPropertysChanged(nameof(Parameters), nameof(Analisys),
                    nameof(TimeForExecution),
                    nameof(WorkPrice), nameof(MaterialPrice), nameof(MechanizationPrice), nameof(OtherPrice), nameof(ParametersPrice),
                    nameof(Price));
        }

        public override string ToString()
        {
            return $"СМР: {Code}, {Name}, {Dimension}" + "\n";
        }

        /// <summary>
        /// The clone gets its own Parameters and Analisys copies. Rows is assigned by reference, so
        /// child nodes are shared with the original.
        /// </summary>
        public override object Clone()
        {
            return new CMPModel()
            {
                Rows = this.Rows,
                RowType = this.RowType,
                Code = this.Code,
                Name = this.Name,
                Dimension = this.Dimension,
                Description = this.Description,
                LongDescription = this.LongDescription,
                Parameters = (ParametersModel)this.Parameters.Clone(),
                Analisys = (AnalisysModel)this.Analisys.Clone()
            };
        }

        public CMPModel CloneThis()
        {
            return (CMPModel)this.Clone();
        }
    }
}
