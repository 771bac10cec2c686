/*
 * Represents one estimating database: header information, surcharge parameters, the CMP items, and
 * four resource catalogues for labour, materials, machinery and other services. The constructor
 * fills every member with an empty instance, so ToString and Clone can read them on a fresh
 * object. UpdateAll announces every member again to bound views after bulk changes. ToString
 * builds a plain-text listing section by section. Clone copies the header parts but shares the
 * catalogues.
 */
using PECore;
using System.Collections.ObjectModel;

namespace PEDataBaseModel
{
    public class DataBaseModel : ModelBase
    {
        private InfoModel _information;
        public InfoModel Information
        {
            get { return _information; }
            set
            { SetProperty(ref _information, value); }
        }

        private ParametersModel _parameters;
        public ParametersModel Parameters
        {
            get { return _parameters; }
            set
            { SetProperty(ref _parameters, value); }
        }

        private ObservableCollection<CMPModel> cmp;
        public ObservableCollection<CMPModel> CMP
        {
            get { return cmp; }
            set { SetProperty(ref cmp, value); }
        }

        private ObservableCollection<WorkModel> work;
        public ObservableCollection<WorkModel> Work
        {
            get { return work; }
            set { SetProperty(ref work, value); }
        }

        private ObservableCollection<MaterialModel> materials;
        public ObservableCollection<MaterialModel> Materials
        {
            get { return materials; }
            set { SetProperty(ref materials, value); }
        }

        private ObservableCollection<MechanizationModel> mechanization;
        public ObservableCollection<MechanizationModel> Mechanization
        {
            get { return mechanization; }
            set { SetProperty(ref mechanization, value); }
        }

        private ObservableCollection<OthersModel> others;
        public ObservableCollection<OthersModel> Others
        {
            get { return others; }
            set { SetProperty(ref others, value); }
        }

        public DataBaseModel()
        {
            _information = new InfoModel();
            _parameters = new ParametersModel();
            cmp = new ObservableCollection<CMPModel>();
            work = new ObservableCollection<WorkModel>();
            materials = new ObservableCollection<MaterialModel>();
            mechanization = new ObservableCollection<MechanizationModel>();
            others = new ObservableCollection<OthersModel>();
        }

        /// <summary>
        /// Raises a change for each member by name. It also raises one for "DataModel", which is
        /// not a property of this class, so listeners keyed on that name refresh too.
        /// </summary>
        public void UpdateAll()
        {
            OnPropertyChanged(nameof(Information));
            OnPropertyChanged(nameof(Parameters));
            OnPropertyChanged(nameof(CMP));
            OnPropertyChanged(nameof(Work));
            OnPropertyChanged(nameof(Materials));
            OnPropertyChanged(nameof(Mechanization));
            OnPropertyChanged(nameof(Others));
            OnPropertyChanged("DataModel");
        }

        /// <summary>
        /// Appends the Information and Parameters text first. Then it writes one underlined heading
        /// per section, followed by each entry's own ToString. An empty collection still prints its
        /// heading.
        /// </summary>
        public override string ToString()
        {
            string res = "";

            res += Information.ToString();
            res += Parameters.ToString();

            res += "\nСМР";
            res += "\n===\n";
            // Each entry's text ends with its own newline, so entries appear one per line under
            // the heading.
            for (int i = 0; i < CMP.Count; i++)
            {
                res += CMP[i].ToString();
            }

            res += "\nСпецификация Труд";
            res += "\n=================\n";
            for (int i = 0; i < Work.Count; i++)
            {
                res += Work[i].ToString();
            }

            res += "\nСпецификация Материали";
            res += "\n======================\n";
            for (int i = 0; i < Materials.Count; i++)
            {
                res += Materials[i].ToString();
            }

            res += "\nСпецификация Механизация";
            res += "\n========================\n";
            for (int i = 0; i < Mechanization.Count; i++)
            {
                res += Mechanization[i].ToString();
            }

            res += "\nСпецификация Услуги";
            res += "\n===================\n";
            for (int i = 0; i < Others.Count; i++)
            {
                res += Others[i].ToString();
            }

            return res;
        }

        /// <summary>
        /// Information and Parameters are cloned into new objects. The five collections are
        /// assigned by reference, so the copy and the original hold the same collection instances
        /// and the same item objects.
        /// </summary>
        public override object Clone()
        {
            return new DataBaseModel()
            {
                Information = (InfoModel)Information.Clone(),
                Parameters = (ParametersModel)Parameters.Clone(),
                CMP = CMP,
                Work = Work,
                Materials = Materials,
                Mechanization = Mechanization,
                Others = Others
            };
        }

    }
}
