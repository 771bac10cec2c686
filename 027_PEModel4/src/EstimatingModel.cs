/*
 * Holds a whole estimate: the top-level rows, shared additional values, numeration, info and to-do
 * data, plus the current selection and file state. Result properties are not stored; they are
 * recomputed on every read by summing the top-level rows through EstimatingCalculator, and
 * RaiseResults tells bindings to read them again. Setters for rows and shared sub-models push the
 * shared instances into the rows and mark the model changed, which also refreshes the displayed
 * file name. UpdatePaths sets the paths of top-level rows, and ParentRow uses paths to find the
 * group that holds the selected row.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PEModel4
{
    /// <summary>
    /// Only public members without XmlIgnore take part in XML serialization: rows, additional
    /// values, info, recommended hour price, to-do list and numeration.
    /// </summary>
    [Serializable]
    public class EstimatingModel : PECore.ModelBase
    {
        #region [ Private Members ]
        private ObservableCollection<RowBase> _rows;
        private AdditionalValuesModel _additionalValues;
        private InfoModel _infoModel;
        private double _recommendedHourPrice;
        private ToDoModel _todoList;
        private NumerationModel _numerationModel;
        /// <summary>
        /// selectedRow and selectedResource are UI state only; Clone resets both, and neither is
        /// serialized.
        /// </summary>
        private RowBase selectedRow;
        private ResourceModel selectedResource;
        private bool isResorcesOfSelectedRowAreGrouped;
        /// <summary>
        /// Dirty flag that FileName shows as a trailing asterisk; the setters and change handlers
        /// in this class only ever set it to true.
        /// </summary>
        private bool isModelChanged;
        private string filePath;
        /// <summary>
        /// Helpers created once in the constructor with a reference back to this model and exposed
        /// read-only.
        /// </summary>
        private EditCommands _editCommands;
        private ConditionsExtension _conditionsExtension;
        private ResourceFactory _resourceFactory;
        #endregion


        #region [ Properties For Results ]

        /// <summary>
        /// Sums only the top-level rows, so nested items count through the figure their top-level
        /// row reports; each read rebuilds the array and rounds at the Estimating level.
        /// </summary>
        [XmlIgnore]
        public double DirecetPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectPrice).ToArray()); } }
        [XmlIgnore]
        public double DirectWorkPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectWorkPrice).ToArray()); } }
        [XmlIgnore]
        public double DirectMaterialPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectMaterialPrice).ToArray()); } }
        [XmlIgnore]
        public double DirectMechanizationPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectMechanizationPrice).ToArray()); } }
        [XmlIgnore]
        public double DirectOtherPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectOtherPrice).ToArray()); } }
        [XmlIgnore]
        public double TotalExecutionTime { get { return EstimatingCalculator.Sum(Rows.Select(r => r.TotalExecutionTime).ToArray()); } }
        [XmlIgnore]
        public double ExecutionDays { get { return EstimatingCalculator.Sum(Rows.Select(r => r.ExecutionDays).ToArray()); } }
        [XmlIgnore]
        public double AdditionalPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalPrice).ToArray()); } }
        [XmlIgnore]
        public double AdditionalWorkPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalWorkPrice).ToArray()); } }
        [XmlIgnore]
        public double AdditionalMaterialPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalMaterialPrice).ToArray()); } }
        [XmlIgnore]
        public double AdditionalMechanizationPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalMechanizationPrice).ToArray()); } }
        [XmlIgnore]
        public double AdditionalOtherPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalOtherPrice).ToArray()); } }
        [XmlIgnore]
        public double TotalPrice { get { return EstimatingCalculator.Sum(Rows.Select(r => r.TotalPrice).ToArray()); } }
        /// <summary>
        /// The four Total*Price properties add the direct and additional figures, each already
        /// rounded, without another EstimatingCalculator pass; for example 100.25 direct work plus
        /// 20.5 additional work gives 120.75.
        /// </summary>
        [XmlIgnore]
        public double TotalWorkPrice { get { return DirectWorkPrice + AdditionalWorkPrice; } }
        [XmlIgnore]
        public double TotalMaterialPrice { get { return DirectMaterialPrice + AdditionalMaterialPrice; } }
        [XmlIgnore]
        public double TotalMechanizationPrice { get { return DirectMechanizationPrice + AdditionalMechanizationPrice; } }
        [XmlIgnore]
        public double TotalOtherPrice { get { return DirectOtherPrice + AdditionalOtherPrice; } }
        [XmlIgnore]
        public double Profit { get { return EstimatingCalculator.Sum(Rows.Select(r => r.Profit).ToArray()); } }
        [XmlIgnore]
        public double TotalPriceWithProfit { get { return EstimatingCalculator.Sum(Rows.Select(r => r.TotalPriceWithProfit).ToArray()); } }
        /// <summary>
        /// Counts every non-RowModel row in the tree, nested groups included, while RowCount counts
        /// RowModel leaves. For a top-level group holding one row and a second group with two rows,
        /// CloneCount is 2 and RowCount is 3.
        /// </summary>
        [XmlIgnore]
        public int CloneCount
        {
            get
            {
                int result = 0;
                foreach (RowBase row in this.Rows)
                    result += GetCloneCount(row);
                return result;
            }
        }
        [XmlIgnore]
        public int RowCount
        {
            get
            {
                int result = 0;
                foreach (RowBase row in this.Rows)
                    result += GetRowCount(row);
                return result;
            }
        }

        /// <summary>
        /// Property names are passed as strings, so renaming a result property without updating
        /// this list leaves bindings showing old values.
        /// </summary>
        public void RaiseResults()
        {
            OnPropertysChanged("DirecetPrice",
                "DirectWorkPrice",
                "DirectMaterialPrice",
                "DirectMechanizationPrice",
                "DirectOtherPrice",
                "TotalExecutionTime",
                "ExecutionDays",
                "AdditionalPrice",
                "AdditionalWorkPrice",
                "AdditionalMaterialPrice",
                "AdditionalMechanizationPrice",
                "AdditionalOtherPrice",
                "TotalPrice",
                "TotalWorkPrice",
                "TotalMaterialPrice",
                "TotalMechanizationPrice",
                "TotalOtherPrice",
                "Profit",
                "TotalPriceWithProfit",
                "CloneCount",
                "RowCount");
        }

        /// <summary>
        /// A row that is neither RowModel nor CloneModel still counts as 1 and is not descended
        /// into.
        /// </summary>
        private int GetCloneCount(RowBase rowBaseModel)
        {
            if (rowBaseModel is RowModel)
                return 0;
            int count = 1;
            if (rowBaseModel is CloneModel)
                foreach (RowBase childRow in rowBaseModel.Items)
                    count += GetCloneCount(childRow);
            return count;
        }

        /// <summary>
        /// Mirror of GetCloneCount: leaves count 1, and groups count 0 plus whatever their items
        /// hold.
        /// </summary>
        private int GetRowCount(RowBase rowBaseModel)
        {
            if (rowBaseModel is RowModel)
                return 1;
            int count = 0;
            if (rowBaseModel is CloneModel)
                foreach (RowBase childRow in rowBaseModel.Items)
                    count += GetRowCount(childRow);
            return count;
        }
        #endregion

        #region [ Public Properties ]
        public ObservableCollection<RowBase> Rows
        {
            get { return _rows; }
            // Assigning rows, even the same collection again, raises every result property and
            // marks the model changed.
            set
            {
                if (_rows != null)
                {
                    _rows.CollectionChanged -= RowsCollectionChanged;
                    foreach (RowBase row in _rows)
                        ((INotifyPropertyChanged)row).PropertyChanged -= RowChanged;
                }
                SetProperty(ref _rows, value, nameof(Rows));
                if (_rows != null)
                {
                    _rows.CollectionChanged += RowsCollectionChanged;
                    foreach (RowBase row in _rows)
                        ((INotifyPropertyChanged)row).PropertyChanged += RowChanged;
                }
                RaiseResults();
                IsModelChanged = true;
            }
        }

        public AdditionalValuesModel AdditionalValues
        {
            get { return _additionalValues; }
            // After storing the new instance, the same object is handed to every top-level row
            // before results are raised, so the rows share one AdditionalValues. In the
            // constructor, Rows must already exist for that loop.
            set
            {
                if (_additionalValues != null)
                    ((INotifyPropertyChanged)_additionalValues).PropertyChanged -= AdditionalValuesChanged;
                SetProperty(ref _additionalValues, value, nameof(AdditionalValues));
                if (_additionalValues != null)
                    ((INotifyPropertyChanged)_additionalValues).PropertyChanged += AdditionalValuesChanged;
                PopulateAdditionolValues();
                RaiseResults();
            }
        }

        public InfoModel InfoModel
        {
            get { return _infoModel; }
            set
            {
                if (_infoModel != null)
                    ((INotifyPropertyChanged)_infoModel).PropertyChanged -= InfoModelChanged;
                SetProperty(ref _infoModel, value, nameof(InfoModel));
                if (_infoModel != null)
                    ((INotifyPropertyChanged)_infoModel).PropertyChanged += InfoModelChanged;
            }
        }

        public double RecommendedHourPrice
        {
            get { return _recommendedHourPrice; }
            // The bool returned by SetProperty gates the dirty flag, so the model is marked
            // changed only when it reports true.
            set
            { if (SetProperty(ref this._recommendedHourPrice, value, nameof(RecommendedHourPrice))) IsModelChanged = true; }
        }

        public ToDoModel ToDoList
        {
            get { return _todoList; }
            set
            {
                if (_todoList != null)
                    ((INotifyPropertyChanged)_todoList).PropertyChanged -= TodoListChanged;
                SetProperty(ref _todoList, value, nameof(ToDoList));
                if (_todoList != null)
                    ((INotifyPropertyChanged)_todoList).PropertyChanged += TodoListChanged;
            }
        }

        public NumerationModel NumerationModel
        {
            get { return _numerationModel; }
            set
            {
                if (_numerationModel != null)
                    ((INotifyPropertyChanged)_numerationModel).PropertyChanged -= NumerationModelChanged;
                SetProperty(ref _numerationModel, value, nameof(NumerationModel));
                if (_numerationModel != null)
                    ((INotifyPropertyChanged)_numerationModel).PropertyChanged += NumerationModelChanged;
            }
        }

        [XmlIgnore]
        public RowBase SelectedRow
        {
            get { return selectedRow; }
            // Besides storing the row, the callback given to SetProperty fires both selection
            // events with null event args, so resource listeners also react to a row change.
            set
            {
                SetProperty(ref selectedRow, value, () =>
                {
                    if (OnSelectedRowChangedEvent != null)
                        OnSelectedRowChangedEvent(this, null);
                    if (OnSelectedResourceChangedEvent != null)
                        OnSelectedResourceChangedEvent(this, null);
                }, nameof(SelectedRow));
            }
        }

        [XmlIgnore]
        public ResourceModel SelectedResource
        {
            get { return selectedResource; }
            set { SetProperty(ref selectedResource, value, nameof(SelectedResource)); }
        }

        /// <summary>
        /// Finds the group whose direct items include one with the same Path as SelectedRow,
        /// scanning parents before children and keeping the first match. It returns null when
        /// nothing is selected or the selected row is top-level. Matching is by Path, not by
        /// reference, so it depends on paths being up to date.
        /// </summary>
        [XmlIgnore]
        public RowBase ParentRow
        {
            get
            {
                CloneModel returnRow = null;
                this.Iterate((RowBase row) =>
                {
                    if (row is RowModel)
                        return;
                    if (returnRow != null)
                        return;
                    // Any row that reaches this cast is treated as a CloneModel, since RowModel
                    // rows returned above.
                    CloneModel clone = (CloneModel)row;
                    if (clone.Items.Where(i => SelectedRow != null && i.Path == SelectedRow.Path).Count() > 0)
                        returnRow = clone;
                });
                return returnRow;
            }
        }

        [XmlIgnore]
        public bool IsResorcesOfSelectedRowAreGrouped
        {
            get { return isResorcesOfSelectedRowAreGrouped; }
            // Reassigning SelectedRow to itself runs its setter again for the current row when the
            // grouping flag changes.
            set
            {
                if (SetProperty(ref isResorcesOfSelectedRowAreGrouped, value, nameof(IsResorcesOfSelectedRowAreGrouped)))
                    SelectedRow = SelectedRow;
            }
        }

        [XmlIgnore]
        public bool IsModelChanged
        {
            get { return isModelChanged; }
            // FileName depends on this flag, so a change raises FileName as well.
            set
            {
                if (SetProperty(ref isModelChanged, value, nameof(IsModelChanged)))
                    OnPropertyChanged("FileName");
            }
        }

        [XmlIgnore]
        public string FilePath
        {
            get { return filePath; }
            set
            {
                if (SetProperty(ref filePath, value, nameof(FilePath)))
                    OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Builds the title text from the file-name part of FilePath, or a fixed placeholder when
        /// there is no path, and appends an asterisk while there are unsaved changes; for example a
        /// path ending in estimate.xml with unsaved edits shows estimate.xml*.
        /// </summary>
        [XmlIgnore]
        public string FileName
        {
            get
            {
                string name = string.IsNullOrEmpty(filePath) ? "[нов файл]" : Path.GetFileName(filePath);
                string changed = IsModelChanged ? "*" : string.Empty;
                return $"{name}{changed}";
            }
        }

        [XmlIgnore]
        public EditCommands EditCommands
        {
            get
            {
                return _editCommands;
            }
        }

        [XmlIgnore]
        public ConditionsExtension ConditionsExtension
        {
            get
            {
                return _conditionsExtension;
            }
        }

        [XmlIgnore]
        public ResourceFactory ResourceFactory
        {
            get
            {
                return _resourceFactory;
            }
        }
        #endregion

        #region [ Constructors ]
        /// <summary>
        /// Rows is assigned first because the AdditionalValues setter loops over Rows. Since the
        /// Rows setter marks the model changed, a new model starts with IsModelChanged true. The
        /// three helpers receive this instance last, after all sub-models exist.
        /// </summary>
        public EstimatingModel()
        {
            Rows = new ObservableCollection<RowBase>();
            AdditionalValues = AdditionalValuesFactory.CreateAdditionalValuesModel();
            InfoModel = InfoFactory.CreateInfoModel();
            ToDoList = ToDoFactory.CreateToDoModel();
            NumerationModel = NumerationFactory.CreateNumerationModel();
            _editCommands = new EditCommands(this);
            _conditionsExtension = new ConditionsExtension(this);
            _resourceFactory = new ResourceFactory(this);
        }

        /// <summary>
        /// Moves RowChanged subscriptions along with collection changes: removed rows are unhooked
        /// and added ones hooked, each item cast to INotifyPropertyChanged.
        /// </summary>
        void RowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (object item in e.OldItems)
                    ((INotifyPropertyChanged)item).PropertyChanged -= RowChanged;
            if (e.NewItems != null)
                foreach (object item in e.NewItems)
                    ((INotifyPropertyChanged)item).PropertyChanged += RowChanged;
        }

        void RowChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        /// <summary>
        /// Shares the current AdditionalValues object again with every top-level row when it
        /// reports a change, then marks the model changed.
        /// </summary>
        void AdditionalValuesChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (RowBase row in _rows)
                row.AdditionalValues = AdditionalValues;
            IsModelChanged = true;
        }

        /// <summary>
        /// A numeration change shares the numeration model with the rows again before renumbering,
        /// then marks the model changed.
        /// </summary>
        void NumerationModelChanged(object sender, PropertyChangedEventArgs e)
        {
            PopulateCodeDeifiniton();
            UpdatePaths();
            IsModelChanged = true;
        }

        void TodoListChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        void InfoModelChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }
        #endregion

        #region [ Events ]
        public event EventHandler OnSelectedRowChangedEvent;
        public event EventHandler OnSelectedResourceChangedEvent;
        #endregion

        /// <summary>
        /// Raises selection and file-name properties for status displays, without touching results.
        /// </summary>
        public void RaiseStatusProperties()
        {
            OnPropertysChanged("SelectedRow", "SelectedResource", "FilePath", "FileName");
        }

        /// <summary>
        /// Raises the stored sub-model properties; results need a separate RaiseResults call.
        /// </summary>
        public void RaiseAll()
        {
            OnPropertysChanged("Rows", "AdditionalValues", "RecommendedHourPrice", "InfoModel", "ToDoList");
        }

        /// <summary>
        /// Order matters: paths are set before each row's DeepUpdate receives the shared values and
        /// numeration, and notifications come last so bindings read the updated state.
        /// </summary>
        public void DeepUpdate()
        {
            UpdatePaths();
            foreach (RowBase row in Rows)
                row.DeepUpdate(AdditionalValues, NumerationModel);
            RaiseResults();
            RaiseAll();
        }

        /// <summary>
        /// Gives top-level rows 1-based paths such as "1", "2", "3" by position and marks the model
        /// changed even when there are no rows; nested rows are not renumbered here.
        /// </summary>
        public void UpdatePaths()
        {
            if (_rows.Count > 0)
                for (int i = 0; i < _rows.Count; i++)
                    _rows[i].Path = (i + 1).ToString();
            IsModelChanged = true;
        }

        /// <summary>
        /// Rows are copied through their own Clone and each sub-model through CloneThis. Selection
        /// is cleared, and the setters used here leave the copy marked changed.
        /// </summary>
        public override object Clone()
        {
            EstimatingModel cloneModel = new EstimatingModel();
            foreach (RowBase row in this.Rows)
            {
                RowBase rowBaseModel = (RowBase)row.Clone();
                cloneModel.Rows.Add(rowBaseModel);
            }
            cloneModel.AdditionalValues = this.AdditionalValues.CloneThis();
            cloneModel.InfoModel = this.InfoModel.CloneThis();
            cloneModel.ToDoList = this.ToDoList.CloneThis();
            cloneModel.RecommendedHourPrice = this.RecommendedHourPrice;
            cloneModel.NumerationModel = this.NumerationModel.CloneThis();
            cloneModel.SelectedRow = null;
            cloneModel.SelectedResource = null;
            return cloneModel;
        }

        /// <summary>
        /// Two models are equal only when rows, additional values, info, numeration, to-do list and
        /// recommended hour price all compare equal through each part's own Equals; selection and
        /// file path are ignored.
        /// </summary>
        public override bool Equals(object estimatingModel)
        {
            if (estimatingModel == null)
                return false;
            if (!(estimatingModel is EstimatingModel))
                return false;
            EstimatingModel model = (EstimatingModel)estimatingModel;
            bool compareRows = this.Rows.SequenceEqual(model.Rows);
            bool compareAdditionalValues = this.AdditionalValues.Equals(model.AdditionalValues);
            bool compareInfo = this.InfoModel.Equals(model.InfoModel);
            bool compareNumeration = this.NumerationModel.Equals(model.NumerationModel);
            bool compareToDoList = this.ToDoList.Equals(model.ToDoList);
            bool compareRecommetdedHourPrice = this.RecommendedHourPrice == model.RecommendedHourPrice;
            return compareRows && compareAdditionalValues && compareInfo && compareNumeration && compareToDoList && compareRecommetdedHourPrice;
        }

        /// <summary>
        /// Hands the one shared AdditionalValues instance to each top-level row.
        /// </summary>
        private void PopulateAdditionolValues()
        {
            for (int i = 0; i < Rows.Count; i++)
                Rows[i].AdditionalValues = this.AdditionalValues;
        }

        /// <summary>
        /// Hands the shared NumerationModel to each top-level row.
        /// </summary>
        private void PopulateCodeDeifiniton()
        {
            for (int i = 0; i < Rows.Count; i++)
                Rows[i].NumerationModel = this.NumerationModel;
        }
    }
}
