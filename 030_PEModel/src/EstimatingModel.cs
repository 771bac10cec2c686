/*
 * Keeps a cost estimate as a tree of entries and totals it. Top-level entries live in Rows, and
 * CloneModel groups hold children in Items. Most totals are computed on every read from the
 * top-level entries and are never cached. Views learn of new values only when RaiseResults or
 * DeepUpdate is called. Surcharges (AddOns) are applied in three compounding levels on top of the
 * row totals with profit, and VAT is derived by leaving out VAT surcharges. The model is saved
 * with XmlSerializer: computed and UI-only properties carry XmlIgnore, and AddOns goes through the
 * AddOnsXml array proxy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using PECore;

namespace PEModel
{
    /// <summary>
    /// XmlSerializer writes every public read/write property not marked XmlIgnore. Anything added
    /// here is saved unless it is excluded the same way.
    /// </summary>
    [Serializable]
    public class EstimatingModel : ModelBase
    {
        /// <summary>
        /// Holds only the top-level entries. Nested entries are reached through each CloneModel's
        /// Items.
        /// </summary>
        private ObservableCollection<RowBase> _rows;
        private AdditionalValuesModel _additionalValues;
        private InfoModel _infoModel;
        private double _recommendedHourPrice;
        private ToDoModel _todoList;
        private NumerationModel _numerationModel;
        private FormulasDefinitionsModel _formulas;
        private ObservableCollection<AddonModel> _addOns;
        private ActingModel _acting;
        private SchedulingModel _scheduling;
        private RowBase selectedRow;
        private ResourceModel selectedResource;

 
        /// <summary>
        /// Sums only the top-level entries of Rows, so a group contributes whatever its own
        /// DirectPrice reports. The string "DirecetPrice" in RaiseResults must keep matching this
        /// name exactly, or bound views stop refreshing it.
        /// </summary>
        [XmlIgnore]
        public double DirecetPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectPrice).ToArray()); }
        }

        [XmlIgnore]
        public double DirectWorkPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectWorkPrice).ToArray()); }
        }

        [XmlIgnore]
        public double DirectMaterialPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectMaterialPrice).ToArray()); }
        }

        [XmlIgnore]
        public double DirectMechanizationPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectMechanizationPrice).ToArray()); }
        }

        [XmlIgnore]
        public double DirectCustomResource01Price
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource01Price).ToArray()); }
        }

        [XmlIgnore]
        public double DirectCustomResource02Price
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource02Price).ToArray()); }
        }

        [XmlIgnore]
        public double DirectCustomResource03Price
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource03Price).ToArray()); }
        }

        [XmlIgnore]
        public double DirectCustomResource04Price
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource04Price).ToArray()); }
        }

        [XmlIgnore]
        public double DirectCustomResource05Price
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource05Price).ToArray()); }
        }

        [XmlIgnore]
        public double DirectOtherPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.DirectOtherPrice).ToArray()); }
        }

        [XmlIgnore]
        public double TotalExecutionTime
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.TotalExecutionTime).ToArray()); }
        }

        [XmlIgnore]
        public double ExecutionDays
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.ExecutionDays).ToArray()); }
        }

        [XmlIgnore]
        public double AdditionalPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalPrice).ToArray()); }
        }

        [XmlIgnore]
        public double AdditionalWorkPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalWorkPrice).ToArray()); }
        }

        [XmlIgnore]
        public double AdditionalMaterialPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalMaterialPrice).ToArray()); }
        }

        [XmlIgnore]
        public double AdditionalMechanizationPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalMechanizationPrice).ToArray()); }
        }

        [XmlIgnore]
        public double AdditionalCustomResource01Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource01Price).ToArray());
            }
        }

        [XmlIgnore]
        public double AdditionalCustomResource02Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource02Price).ToArray());
            }
        }

        [XmlIgnore]
        public double AdditionalCustomResource03Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource03Price).ToArray());
            }
        }

        [XmlIgnore]
        public double AdditionalCustomResource04Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource04Price).ToArray());
            }
        }

        [XmlIgnore]
        public double AdditionalCustomResource05Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource05Price).ToArray());
            }
        }

        [XmlIgnore]
        public double AdditionalOtherPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalOtherPrice).ToArray()); }
        }

        /// <summary>
        /// Sums each row's own TotalPrice, while the per-resource totals below add this model's
        /// direct and additional sums instead.
        /// </summary>
        [XmlIgnore]
        public double TotalPrice
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.TotalPrice).ToArray()); }
        }

        /// <summary>
        /// Adds the two model-level sums, each already summed over the top-level rows. For example,
        /// a direct work total of 800 and an additional work total of 120 give 920.
        /// </summary>
        [XmlIgnore]
        public double TotalWorkPrice
        {
            get { return EstimatingCalculator.Sum(DirectWorkPrice, AdditionalWorkPrice); }
        }

        [XmlIgnore]
        public double TotalMaterialPrice
        {
            get { return EstimatingCalculator.Sum(DirectMaterialPrice, AdditionalMaterialPrice); }
        }

        [XmlIgnore]
        public double TotalMechanizationPrice
        {
            get { return EstimatingCalculator.Sum(DirectMechanizationPrice, AdditionalMechanizationPrice); }
        }

        [XmlIgnore]
        public double TotalCustomResource01Price
        {
            get
            {
                return EstimatingCalculator.Sum(DirectCustomResource01Price, AdditionalCustomResource01Price);
            }
        }

        [XmlIgnore]
        public double TotalCustomResource02Price
        {
            get
            {
                return EstimatingCalculator.Sum(DirectCustomResource02Price, AdditionalCustomResource02Price);
            }
        }

        [XmlIgnore]
        public double TotalCustomResource03Price
        {
            get
            {
                return EstimatingCalculator.Sum(DirectCustomResource03Price, AdditionalCustomResource03Price);
            }
        }

        [XmlIgnore]
        public double TotalCustomResource04Price
        {
            get
            {
                return EstimatingCalculator.Sum(DirectCustomResource04Price, AdditionalCustomResource04Price);
            }
        }

        [XmlIgnore]
        public double TotalCustomResource05Price
        {
            get
            {
                return EstimatingCalculator.Sum(DirectCustomResource05Price, AdditionalCustomResource05Price);
            }
        }

        [XmlIgnore]
        public double TotalOtherPrice
        {
            get { return EstimatingCalculator.Sum(DirectOtherPrice, AdditionalOtherPrice); }
        }

        [XmlIgnore]
        public double Profit
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.Profit).ToArray()); }
        }

        /// <summary>
        /// Includes every surcharge at all three levels, VAT ones too.
        /// </summary>
        [XmlIgnore]
        public double TotalPriceWithProfit
        {
            get
            {
                return TotalWithAddons(addon => true);
            }
        }

        /// <summary>
        /// Leaves out every surcharge whose IsVat is set, at whatever level it sits, and keeps all
        /// the others.
        /// </summary>
        [XmlIgnore]
        public double TotalPriceWithoutVat
        {
            get
            {
                return TotalWithAddons(addon => !addon.IsVat);
            }
        }

        /// <summary>
        /// Derived as the difference of the two totals and then rounded. Rows at 1000 with a 10%
        /// level-one surcharge and 20% VAT at level three give 1320 against 1100, so Vat is 220. If
        /// a VAT surcharge sat at an earlier level, later percentages applied to it would also end
        /// up in this difference.
        /// </summary>
        [XmlIgnore]
        public double Vat => MathHelper.Round(TotalPriceWithProfit - TotalPriceWithoutVat);

        /// <summary>
        /// Starts from the rows' totals with profit and applies the surcharges level by level.
        /// Within one level every percentage is taken from the sum as it stood when that level
        /// began, so surcharges of the same level do not compound, but each later level builds on
        /// the earlier ones. For example, 1000 with 10% and 5% at level one gives 1150, and then 2%
        /// plus a flat 30 at level two gives 1150 + 23 + 30 = 1203.
        /// </summary>
        private double TotalWithAddons(Func<AddonModel, bool> include)
        {
            var sum = EstimatingCalculator.Sum(Rows.Select(r => r.TotalPriceWithProfit).ToArray());
            
            // A null AddOns collection yields the plain row total with no surcharges.
            if(AddOns == null)
                return sum;

            // The fixed order N1, N2, N3 gives the compounding order. A surcharge whose
            // AddonLavel is none of these three is never applied.
            foreach (AddonLavelType lavel in new[] { AddonLavelType.N1, AddonLavelType.N2, AddonLavelType.N3 })
            {
                double temp = 0;

                foreach(AddonModel addon in AddOns.Where(a => a.AddonLavel == lavel && include(a)))
                {
                    // Percentege is used as a plain multiplier, so 0.1 adds a tenth of the current
                    // sum. The percentage part is rounded before the flat amount is added.
                    temp += EstimatingCalculator.Sum(
                                        addon.FlatAmount,
                                        MathHelper.Round(addon.Percentege * sum));
                }

                // The sum is updated only after the whole level is totalled, which keeps the
                // percentages within one level from compounding.
                sum = EstimatingCalculator.Sum(sum, temp);
            }

            return sum;
        }

        /// <summary>
        /// Matches the starting sum of TotalWithAddons, that is the total before any surcharge
        /// level is applied.
        /// </summary>
        [XmlIgnore]
        public double TotalPriceWithProfitWithoutAddons
        {
            get { return EstimatingCalculator.Sum(Rows.Select(r => r.TotalPriceWithProfit).ToArray()); }
        }


        /// <summary>
        /// Counts every non-RowModel entry in the tree through GetCloneCount.
        /// </summary>
        [XmlIgnore]
        public int CloneCount
        {
            get
            {
                int sum = 0;

                foreach (RowBase row in Rows)
                   sum += GetCloneCount(row);

                return sum;
            }
        }

        /// <summary>
        /// Counts the RowModel leaves anywhere in the tree through GetRowCount.
        /// </summary>
        [XmlIgnore]
        public int RowCount
        {
            get
            {
                int sum = 0;

                foreach (RowBase row in Rows)
                    sum += GetRowCount(row);

                return sum;
            }
        }

        /// <summary>
        /// None of the computed totals notifies on its own, so this call tells views to re-read
        /// them all at once. A new computed total must be added to this list, spelled exactly like
        /// its property.
        /// </summary>
        public void RaiseResults()
        {
            OnPropertysChanged("DirecetPrice", "DirectWorkPrice", "DirectMaterialPrice", "DirectMechanizationPrice",
                               "DirectCustomResource01Price", "DirectCustomResource02Price", "DirectCustomResource03Price", "DirectCustomResource04Price", "DirectCustomResource05Price", "DirectOtherPrice",
                               "TotalExecutionTime", "ExecutionDays",
                               "AdditionalPrice", "AdditionalWorkPrice", "AdditionalMaterialPrice", "AdditionalMechanizationPrice", 
                               "AdditionalCustomResource01Price", "AdditionalCustomResource02Price", "AdditionalCustomResource03Price", "AdditionalCustomResource04Price", "AdditionalCustomResource05Price", "AdditionalOtherPrice", 
                               "TotalPrice", "TotalWorkPrice", "TotalMaterialPrice", "TotalMechanizationPrice",
                               "TotalCustomResource01Price", "TotalCustomResource02Price", "TotalCustomResource03Price", "TotalCustomResource04Price", "TotalCustomResource05Price", "TotalOtherPrice",
                               "Profit", "TotalPriceWithProfit", "TotalPriceWithoutVat", "Vat", "TotalPriceWithProfitWithoutAddons", "CloneCount",
                               "RowCount");
        }

        /// <summary>
        /// A RowModel counts as 0, and any other entry counts as 1. Only CloneModel entries are
        /// descended into. A group holding two RowModels and a nested group with one RowModel gives
        /// 1 + 0 + 0 + (1 + 0) = 2.
        /// </summary>
        private int GetCloneCount(RowBase rowBaseModel)
        {
            if (rowBaseModel is RowModel)
                return 0;

            int sum = 1;
            
            if (rowBaseModel is CloneModel)
            {
                foreach (RowBase childRow in rowBaseModel.Items)
                    sum += GetCloneCount(childRow);
            }

            return sum;
        }

        /// <summary>
        /// The mirror of GetCloneCount: a RowModel counts as 1, a CloneModel sums its children, and
        /// any other entry counts as 0. The same example tree gives 3.
        /// </summary>
        private int GetRowCount(RowBase rowBaseModel)
        {
            if (rowBaseModel is RowModel)
                return 1;

            int sum = 0;

            if (rowBaseModel is CloneModel)
            {
                foreach (RowBase childRow in rowBaseModel.Items)
                    sum += GetRowCount(childRow);
            }

            return sum;
        }

        /// <summary>
        /// XmlSerializer accepts only the RowBase subtypes listed here. A new subtype stored in
        /// Rows must be added, or serialization throws.
        /// </summary>
        [XmlArrayItem(typeof (RowModel))]
        [XmlArrayItem(typeof (CloneModel))]
        [XmlArrayItem(typeof(FlatRowModel))]
        [XmlArrayItem(typeof(EmptyRowModel))]
        public ObservableCollection<RowBase> Rows
        {
            get { return _rows; }
            // Replacing the collection always refreshes every total and marks the model changed,
            // even when the same collection is assigned again. The constructor goes through this
            // setter, so a newly built model starts with IsModelChanged set.
            set
            {
                SetProperty(ref _rows, value, "Rows");
                RaiseResults();
                IsModelChanged = true;
            }
        }

        public AdditionalValuesModel AdditionalValues
        {
            get { return _additionalValues; }
            // Pushes the new instance to every top-level row before the totals are raised, so the
            // rows are recomputed against it. This setter does not mark the model changed.
            set
            {
                SetProperty(ref _additionalValues, value, "AdditionalValues");
                PopulateAdditionolValues();
                RaiseResults();
            }
        }

        public InfoModel InfoModel
        {
            get { return _infoModel; }
            set { SetProperty(ref _infoModel, value, "InfoModel"); }
        }

        public double RecommendedHourPrice
        {
            get { return _recommendedHourPrice; }
            set
            {
                // Marks the model changed only when SetProperty reports that the value really
                // differs.
                if (SetProperty(ref _recommendedHourPrice, value, "RecommendedHourPrice"))
                    IsModelChanged = true;
            }
        }

        /// <summary>
        /// Excluded from XML, so the to-do list is not saved with the estimate.
        /// </summary>
        [XmlIgnore]
        public ToDoModel ToDoList
        {
            get { return _todoList; }
            set { SetProperty(ref _todoList, value, "ToDoList"); }
        }

        public NumerationModel NumerationModel
        {
            get { return _numerationModel; }
            set { SetProperty(ref _numerationModel, value, "NumerationModel"); }
        }
        public FormulasDefinitionsModel Formulas
        {
            get { return _formulas; }
            set { SetProperty(ref _formulas, value, "Formulas"); }
        }

        /// <summary>
        /// Excluded from XML. The surcharges are saved and loaded through AddOnsXml under the
        /// element name "AddOns".
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<AddonModel> AddOns
        {
            get { return _addOns; }
            set { SetProperty(ref _addOns, value, "AddOns"); }
        }

        [XmlArray("AddOns")]
        [XmlArrayItem("AddonModel")]
        public AddonModel[] AddOnsXml
        {
            // Returns a new array copy, so changing the returned array does not change AddOns.
            get { return _addOns == null ? new AddonModel[0] : _addOns.ToArray(); }
            // XmlSerializer assigns the finished array after reading it, so loaded surcharges
            // replace the defaults from the constructor. A null array becomes an empty collection,
            // so this path never leaves AddOns null.
            set { AddOns = new ObservableCollection<AddonModel>(value ?? new AddonModel[0]); }
        }

        public ActingModel Acting
        {
            get { return _acting; }
            set
            {
                // An instance with equal content is ignored: the old instance is kept and nothing
                // is raised. The setter never marks the model changed.
                if (ActingModel.ContentEquals(_acting, value))
                    return;

                SetProperty(ref _acting, value, "Acting");
            }
        }

        public SchedulingModel Scheduling
        {
            get { return _scheduling; }
            set
            {
                if (SchedulingModel.ContentEquals(_scheduling, value))
                    return;

                SetProperty(ref _scheduling, value, "Scheduling");
            }
        }

        [XmlIgnore]
        public RowBase SelectedRow
        {
            get { return selectedRow; }
            set
            {
                // Changing the row also raises OnSelectedResourceChangedEvent, with null event
                // args, although SelectedResource itself is not touched.
                SetProperty(ref selectedRow, value, () =>
                {
                    if (OnSelectedRowChangedEvent != null)
                        OnSelectedRowChangedEvent(this, null);
                    
                    if (OnSelectedResourceChangedEvent != null)
                        OnSelectedResourceChangedEvent(this, null);
                }, "SelectedRow");
            }
        }

        [XmlIgnore]
        public ResourceModel SelectedResource
        {
            get { return selectedResource; }
            set
            {
                // Raises only the property notification and never OnSelectedResourceChangedEvent.
                SetProperty(ref selectedResource, value, "SelectedResource");
            }
        }

        [XmlIgnore]
        public RowBase ParentRow
        {
            // Walks the whole tree on every read, timed under the "ParentRow" label.
            get
            {
                using (PerfTrace.Measure("ParentRow"))
                {
                    return FindParentRow();
                }
            }
        }

        /// <summary>
        /// Finds the CloneModel whose direct Items contain an entry with the same Path as
        /// SelectedRow. Entries are matched by Path string, not by reference. The first match in
        /// the iteration order of EstimatingIteratorHelper wins. Returns null when nothing is
        /// selected or no group holds a match.
        /// </summary>
        private RowBase FindParentRow()
        {
            CloneModel returnRow = null;

            //
            // Iterate the code hierarchy. If a CloneModel with SelectedRow item is found intialize the method return value.
            //
            EstimatingIteratorHelper.Iterate(this, row =>
            {
                if (!(row is CloneModel)) return;

                // The iterator has no early exit, so once a parent is found the remaining
                // callbacks just return.
                if (returnRow != null) return;

                var clone = (CloneModel)row;

                if (clone.Items.Where(i => SelectedRow != null && i.Path == SelectedRow.Path).Count() > 0)
                {
                    returnRow = clone;
                }
            });

            return returnRow;
        }

        private bool isResorcesOfSelectedRowAreGrouped;
        [XmlIgnore]
        public bool IsResorcesOfSelectedRowAreGrouped
        {
            get { return isResorcesOfSelectedRowAreGrouped; }
            // When the flag really changes, SelectedRow is assigned to itself so its setter runs
            // again for the current row.
            set { if (SetProperty(ref isResorcesOfSelectedRowAreGrouped, value, "IsResorcesOfSelectedRowAreGrouped")) { SelectedRow = SelectedRow;} }
        }

        private bool isModelChanged;
        [XmlIgnore]
        public bool IsModelChanged
        {
            get { return isModelChanged; }
            // FileName depends on this flag, so its notification is raised whenever the flag
            // flips.
            set { if (SetProperty(ref isModelChanged, value, "IsModelChanged")) OnPropertyChanged("FileName"); }
        }

        private string filePath;
        [XmlIgnore]
        public string FilePath
        {
            get { return filePath; }
            // FileName is built from this path, so it is raised together with it.
            set { if (SetProperty(ref filePath, value, "FilePath")) OnPropertyChanged("FileName"); }
        }

        [XmlIgnore]
        public string FileName
        {
            get
            {
                // A null or empty path shows the fixed placeholder text, otherwise only the last
                // path segment is shown.
                string fileName = String.IsNullOrEmpty(filePath) ? "[нов файл]" : System.IO.Path.GetFileName(filePath);
                string documentChanged = IsModelChanged ? "*" : String.Empty;

                // The "*" marks unsaved changes, so a path ending in plan.est with pending edits
                // gives "plan.est*".
                return String.Format("{0}{1}", fileName, documentChanged);
            }
        }

        private CustomResourcesModel customResourceModel;
        public CustomResourcesModel CustomResourcesModel
        {
            get { return customResourceModel; }
            set { SetProperty(ref customResourceModel, value, "CustomResourcesModel"); }
        }
       

        private List<VariantModel> variants;
        public List<VariantModel> Variants
        {
            // Created lazily, so the getter never returns null. Assigning null makes the next read
            // start a new empty list. Changes here neither notify nor mark the model changed.
            get
            {
                if(variants == null)
                {
                    variants = new List<VariantModel>();
                }
                return variants;
            }
            set { variants = value; }
        }
       
        /// <summary>
        /// Created once in the constructor with this model as owner. It has no setter and is not
        /// serialized.
        /// </summary>
        private EditCommands _editCommands;
        [XmlIgnore]
        public EditCommands EditCommands
        {
            get { return _editCommands; }
        }

        private ConditionsExtension _conditionsExtension;
        [XmlIgnore]
        public ConditionsExtension ConditionsExtension
        {
            get { return _conditionsExtension; }
        }

        private ResourceFactory _resourceFactory;
        [XmlIgnore]
        public ResourceFactory ResourceFactory
        {
            get { return _resourceFactory; }
        }

        #region Ctors


        /// <summary>
        /// The order matters. Rows must exist first, because the AdditionalValues setter walks Rows
        /// and RaiseResults reads it. RaiseResults, called from the Rows setter, runs while AddOns
        /// is still null, which TotalWithAddons allows. The helpers created last receive a fully
        /// set-up model. XmlSerializer also uses this constructor, then overwrites the saved
        /// properties with the loaded values.
        /// </summary>
        public EstimatingModel()
        {
            Rows = new ObservableCollection<RowBase>();
            AddOns = AddonFactory.Create();
            AdditionalValues = AdditionalValuesFactory.CreateAdditionalValuesModel();
            InfoModel = InfoFactory.CreateInfoModel();
            ToDoList = ToDoFactory.CreateToDoModel();
            NumerationModel = NumerationFactory.CreateNumerationModel();
            CustomResourcesModel = CustomResourceFactory.Create();
            Formulas = FormulasDefinitionFactory.Create();
            Acting = ActingFactory.Create();
            Scheduling = SchedulingFactory.Create();
            _editCommands = new EditCommands(this);
            _conditionsExtension = new ConditionsExtension(this);
            _resourceFactory = new ResourceFactory(this);
        }

        #endregion
      
        private void RowsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Handlers are removed from outgoing items before new items are hooked up, so a
            // removed row no longer marks the model changed. Every item must implement
            // INotifyPropertyChanged, or the cast throws.
            if (e.OldItems != null)
                foreach (INotifyPropertyChanged item in e.OldItems)
                    item.PropertyChanged -= RowChanged;

            if (e.NewItems != null)
                foreach (INotifyPropertyChanged item in e.NewItems)
                    item.PropertyChanged += RowChanged;
        }

        void RowChanged(Object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        /// <summary>
        /// Re-assigns the same AdditionalValues instance to each top-level row, then marks the
        /// model changed.
        /// </summary>
        void AdditionalValuesChanged(Object sender, PropertyChangedEventArgs e)
        {
            foreach (RowBase rowModel in _rows)
                rowModel.AdditionalValues = AdditionalValues;

            IsModelChanged = true;
        }

        void NumerationModelChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Rows receive the current NumerationModel before the paths are renumbered.
            PopulateCodeDeifiniton();

            UpdatePaths();
            IsModelChanged = true;
        }

        void TodoListChanged(Object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        void InfoModelChanged(Object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        public event EventHandler OnSelectedRowChangedEvent;
        public event EventHandler OnSelectedResourceChangedEvent;

        /// <summary>
        /// Raises the listed names only, and no value is recomputed.
        /// </summary>
        public void RaiseStatusProperties()
        {
            OnPropertysChanged("SelectedRow", "SelectedResource", "FilePath", "FileName");
        }

        public void RaiseAll()
        {
            OnPropertysChanged("Rows", "AdditionalValues", "RecommendedHourPrice", "InfoModel", "ToDoList");
        }

        /// <summary>
        /// Rebuilds the derived state of the whole estimate. Notifications stay deferred while
        /// paths are renumbered, custom resources are updated and each row is updated. Acting and
        /// Scheduling run after the rows, outside the deferred block, and receive the whole model.
        /// The totals are raised last. Each row gets its own copy of AdditionalValues from
        /// CloneThis, unlike the setter, which shares one instance.
        /// </summary>
        public void DeepUpdate()
        {
            using (PerfTrace.Measure("DeepUpdate"))
            {
                MarkChanged();

                using (PerfTrace.Measure("Rows.DeepUpdate"))
                {
                    using (DeferNotifications())
                    {
                        UpdatePaths();

                        CustomResourcesModel.DeepUpdate();

                        foreach (RowBase row in Rows)
                        {
                            row.DeepUpdate(AdditionalValues.CloneThis(), NumerationModel);
                        }
                    }
                }

                using (PerfTrace.Measure("Acting.DeepUpdate"))
                {
                    // Acting and Scheduling may be null and are skipped then. CustomResourcesModel
                    // and AdditionalValues are not checked here.
                    if (Acting != null)
                        Acting.DeepUpdate(this);
                }

                using (PerfTrace.Measure("Scheduling.DeepUpdate"))
                {
                    if (Scheduling != null)
                        Scheduling.DeepUpdate(this);
                }

                using (PerfTrace.Measure("RaiseResults"))
                {
                    RaiseResults();
                }

                using (PerfTrace.Measure("RaiseAll"))
                {
                    RaiseAll();
                }
            }
        }

        /// <summary>
        /// Numbers only the top-level entries, starting from 1, so three rows get the paths "1",
        /// "2" and "3". The model is marked changed even when Rows is empty.
        /// </summary>
        public void UpdatePaths()
        {
            if (_rows.Count > 0)
            {
                for (int i = 0; i < _rows.Count; i++)
                {
                    _rows[i].Path = (i + 1).ToString();
                }
            }

            IsModelChanged = true;
        }

        /// <summary>
        /// Rows are copied one by one with Clone, and the other parts with CloneThis. The selection
        /// is cleared in the copy. The copy's setters mark it changed.
        /// </summary>
        public override object Clone()
        {
            EstimatingModel model = new EstimatingModel();

            foreach (RowBase row in Rows)
                model.Rows.Add((RowBase)row.Clone());

            model.AdditionalValues = AdditionalValues.CloneThis();
            model.InfoModel = InfoModel.CloneThis();
            model.ToDoList = ToDoList.CloneThis();
            model.RecommendedHourPrice = RecommendedHourPrice;
            model.NumerationModel = NumerationModel.CloneThis();
            model.Acting = Acting.CloneThis();
            model.Scheduling = Scheduling.CloneThis();
            model.AddOns = new ObservableCollection<AddonModel>(AddOns.Select(addon => addon.CloneThis()));
            model.Formulas = (FormulasDefinitionsModel)Formulas.Clone();
            model.CustomResourcesModel = CustomResourcesModel.CloneThis();
            model.SelectedRow = null;
            model.SelectedResource = null;

            return model;
        }

        /// <summary>
        /// Every part is compared before the results are combined. Acting, Scheduling and AddOns
        /// are compared by content, Rows item by item, and the remaining parts through their own
        /// Equals.
        /// </summary>
        public override bool Equals(object estimatingModel)
        {
            if(estimatingModel == null)
                return false;

            if (!(estimatingModel is EstimatingModel))
                return false;

            EstimatingModel otherModel = (EstimatingModel)estimatingModel;

            bool equalsRows = Rows.SequenceEqual(otherModel.Rows);
            bool equalsAdditionalValue = AdditionalValues.Equals(otherModel.AdditionalValues);
            bool equalsIndo = InfoModel.Equals(otherModel.InfoModel);
            bool equalsNumerationModel = NumerationModel.Equals(otherModel.NumerationModel);
            bool equalsTodoList = ToDoList.Equals((otherModel.ToDoList));
            bool equalsRecommendedHourPrice = RecommendedHourPrice == otherModel.RecommendedHourPrice;
            bool equalsActing = ActingModel.ContentEquals(Acting, otherModel.Acting);
            bool equalsScheduling = SchedulingModel.ContentEquals(Scheduling, otherModel.Scheduling);
            bool equalsAddons = AddonsContentEquals(AddOns, otherModel.AddOns);


            return equalsRows
                   && equalsAdditionalValue
                   && equalsIndo
                   && equalsNumerationModel
                   && equalsTodoList
                   && equalsRecommendedHourPrice
                   && equalsActing
                   && equalsScheduling
                   && equalsAddons;
        }

        /// <summary>
        /// Two null collections are equal, and exactly one null is unequal. The comparison is
        /// order-sensitive, so the same surcharges in a different order give false. Percentege and
        /// FlatAmount are compared as exact doubles.
        /// </summary>
        private static bool AddonsContentEquals(ObservableCollection<AddonModel> first, ObservableCollection<AddonModel> second)
        {
            if (first == null || second == null)
                return first == null && second == null;

            if (first.Count != second.Count)
                return false;

            for (int i = 0; i < first.Count; i++)
                if (first[i].Code != second[i].Code
                    || first[i].Name != second[i].Name
                    || first[i].AddonLavel != second[i].AddonLavel
                    || first[i].Percentege != second[i].Percentege
                    || first[i].FlatAmount != second[i].FlatAmount)
                    return false;

            return true;
        }

        #region Additional values
        /// <summary>
        /// Every non-null top-level row gets the same shared instance rather than a copy.
        /// </summary>
        private void PopulateAdditionolValues()
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i] != null)
                    Rows[i].AdditionalValues = AdditionalValues;
            }
        }
        #endregion

        #region DefineCode
        /// <summary>
        /// Every non-null top-level row gets the same shared NumerationModel instance. Paths are
        /// not renumbered here.
        /// </summary>
        private void PopulateCodeDeifiniton()
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i] != null)
                    Rows[i].NumerationModel = NumerationModel;
            }
        }
#endregion
    }
}
