/*
 * Holds a database-shaped set of data whose CMP list carries IndexedCMPModel entries. These add a
 * book code, a book description and a similarity score to an ordinary CMPModel. The layout mirrors
 * DataBaseModel: information, parameters, the item list and the four resource catalogues. The
 * constructor creates all of them empty, so none is null on a new instance. UpdateAll announces
 * every member again to bound views.
 */
using System;
using System.Collections.ObjectModel;

namespace PEDataBaseModel
{
    public class IndexDataModel : PECore.ModelBase
    {
        private InfoModel _information;
        public InfoModel Information
        {
            get { return _information; }
            set { SetProperty(ref _information, value); }
        }

        private ParametersModel _parameters;
        public ParametersModel Parameters
        {
            get { return _parameters; }
            set { SetProperty(ref _parameters, value); }
        }

        /// <summary>
        /// Typed as IndexedCMPModel, so only entries of that subclass can be stored. The
        /// CountHelpers extensions still accept this list, because IEnumerable is covariant and the
        /// items derive from CMPModel.
        /// </summary>
        private ObservableCollection<IndexedCMPModel> cmp;
        public ObservableCollection<IndexedCMPModel> CMP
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

        public IndexDataModel()
        {
            _information = new InfoModel();
            _parameters = new ParametersModel();
            cmp = new ObservableCollection<IndexedCMPModel>();
            work = new ObservableCollection<WorkModel>();
            materials = new ObservableCollection<MaterialModel>();
            mechanization = new ObservableCollection<MechanizationModel>();
            others = new ObservableCollection<OthersModel>();
        }

        /// <summary>
        /// Raises a change for each member, in the same order as DataBaseModel.UpdateAll. It also
        /// raises one for "DataModel", which this class does not declare.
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

        public override object Clone()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Extends a CMPModel with book information and the Similarity score. Prices, rows and
    /// notifications all come from the base class unchanged.
    /// </summary>
    public class IndexedCMPModel : CMPModel
    {
        private string _bookCode;

        public string BookCode
        {
            get { return _bookCode; }
            set
            { SetProperty(ref _bookCode, value); }
        }

        private string _bookDescription;
        public string BookDescription
        {
            get { return _bookDescription; }
            set
            { SetProperty(ref _bookDescription, value); }
        }

        private float _similarity;
        /// <summary>
        /// Степен на сходство между кода от индекса и входната извадка.
        /// От 0 до 1, като 1 -- същите данни, 0 -- нищо в общо. 
        /// </summary>
        public float Similarity
        {
            get { return _similarity; }
            set
            { SetProperty(ref _similarity, value); }
        }

        /// <summary>
        /// Runs the base constructor, so Rows, Parameters and Analisys start as fresh empty
        /// instances.
        /// </summary>
        public IndexedCMPModel() : base()
        { }

    }
}
