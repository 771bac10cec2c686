/*
 * Keeps a whole estimate as one bindable, XML-serializable object and computes its totals on
 * demand from the top-level rows. Setters store values through SetProperty and push shared parts
 * such as AdditionalValues or NumerationModel down to every row. They also set IsModelChanged,
 * which refreshes the FileName shown with a trailing asterisk. Computed totals have no backing
 * fields, so after edits callers must call RaiseResults, or DeepUpdate, which also renumbers and
 * refreshes each row, for bound views to re-read them. Selection state, file status and the
 * command helpers are marked XmlIgnore and live only in memory.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using EstimatingCalculator = PEModel.EstimatingCalculator;

namespace PEModel5
{
    [Serializable]
    public class EstimatingModel : ModelBase
    {
        #region Fields

        /// <summary>
        /// Top-level rows only; rows nested inside a CloneModel are reached through its Items, and
        /// every total below enumerates just this level.
        /// </summary>
        private ObservableCollection<RowBase> _rows;
        /// <summary>
        /// One instance is handed by reference to every row by PopulateAdditionolValues, while
        /// DeepUpdate gives each row its own copy instead.
        /// </summary>
        private AdditionalValuesModel _additionalValues;
        private InfoModel _infoModel;
        private double _recommendedHourPrice;
        private ToDoModel _todoList;
        private NumerationModel _numerationModel;
        private FormulasDefinitionsModel _formulas;
        /// <summary>
        /// Add-on charges, each tagged with a tier, that TotalPriceWithProfit applies after the
        /// per-row sums.
        /// </summary>
        private ObservableCollection<AddonModel> _addOns;

        /// <summary>
        /// Backing fields for the in-memory selection; SelectedRow's setter also fires the two
        /// selection events.
        /// </summary>
        private RowBase selectedRow;
        private ResourceModel selectedResource;

        // свойства за статус
        private bool isResorcesOfSelectedRowAreGrouped;
        /// <summary>
        /// Dirty flag read by FileName; most setters and change handlers set it to true and nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool isModelChanged;
        private string filePath;

        /// <summary>
        /// Модел съдържащ данни за потребителски ресурси.
        /// </summary>
        private CustomResourcesModel customResourceModel;

        /// <summary>
        /// Helper objects built once in the constructor with a reference to this model and exposed
        /// read-only.
        /// </summary>
        private EditCommands _editCommands;
        private ConditionsExtension _conditionsExtension;
        private ResourceFactory _resourceFactory;
        #endregion Fields

        #region Properties

        
        // План.ч директно (количество)
        [XmlIgnore]
        public double DirecetPrice
        {
            get
            {
                // Like every Direct and Additional total below, this is recomputed on each read by
                // summing one per-row value over the top-level Rows, so nothing is cached and
                // reading it enumerates Rows again.
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectPrice).ToArray());
            }
        }

        // Разходи труд
        [XmlIgnore]
        public double DirectWorkPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectWorkPrice).ToArray());
            }
        }

        // Разходи материали
        [XmlIgnore]
        public double DirectMaterialPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectMaterialPrice).ToArray());
            }
        }

        // Разходи механизация
        [XmlIgnore]
        public double DirectMechanizationPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectMechanizationPrice).ToArray());
            }
        }

        // Доп.ресурс.1
        [XmlIgnore]
        public double DirectCustomResource01Price
        {
            get
            {
                return EstimatingCalculator.Sum(this.Rows.Select(r => r.DirectCustomResource01Price).ToArray());
            }
        }

        // Доп.ресурс.2
        [XmlIgnore]
        public double DirectCustomResource02Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource02Price).ToArray());
            }
        }

        // Доп.ресурс.3
        [XmlIgnore]
        public double DirectCustomResource03Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource03Price).ToArray());
            }
        }

        // Доп.ресурс.4
        [XmlIgnore]
        public double DirectCustomResource04Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource04Price).ToArray());
            }
        }

        // Доп.ресурс.5
        [XmlIgnore]
        public double DirectCustomResource05Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectCustomResource05Price).ToArray());
            }
        }

        // Разходи друго/транспорт
        [XmlIgnore]
        public double DirectOtherPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.DirectOtherPrice).ToArray());
            }
        }

        // ВРЕМЕ общо
        [XmlIgnore]
        public double TotalExecutionTime
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.TotalExecutionTime).ToArray());
            }
        }

        // Изп. дни
        [XmlIgnore]
        public double ExecutionDays
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.ExecutionDays).ToArray());
            }
        }

        // Доп.план.ч на проект (ФПЧ+ФМ+ФДоп)
        [XmlIgnore]
        public double AdditionalPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalPrice).ToArray());
            }
        }

        // Доп. Труд
        [XmlIgnore]
        public double AdditionalWorkPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalWorkPrice).ToArray());
            }
        }

        // Доп. Материали
        [XmlIgnore]
        public double AdditionalMaterialPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalMaterialPrice).ToArray());
            }
        }

        // Доп. Механизация
        [XmlIgnore]
        public double AdditionalMechanizationPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalMechanizationPrice).ToArray());
            }
        }

        // Доп.ресурс.1
        [XmlIgnore]
        public double AdditionalCustomResource01Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource01Price).ToArray());
            }
        }

        // Доп.ресурс.2
        [XmlIgnore]
        public double AdditionalCustomResource02Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource02Price).ToArray());
            }
        }

        // Доп.ресурс.3
        [XmlIgnore]
        public double AdditionalCustomResource03Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource03Price).ToArray());
            }
        }

        // Доп.ресурс.4
        [XmlIgnore]
        public double AdditionalCustomResource04Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource04Price).ToArray());
            }
        }

        // Доп.ресурс.5
        [XmlIgnore]
        public double AdditionalCustomResource05Price
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalCustomResource05Price).ToArray());
            }
        }

        // Доп.друго/транспорт
        [XmlIgnore]
        public double AdditionalOtherPrice
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.AdditionalOtherPrice).ToArray());
            }
        }

        // Тотал.план.ч (ФПЧ)
        [XmlIgnore]
        public double TotalPrice
        {
            get
            {
                // Summed from each row's own TotalPrice rather than built from DirecetPrice plus
                // AdditionalPrice, so it follows whatever rule the rows use for their total.
                return EstimatingCalculator.Sum(Rows.Select(r => r.TotalPrice).ToArray());
            }
        }

        // Разходи труд
        [XmlIgnore]
        public double TotalWorkPrice
        {
            get
            {
                // Each Total* resource value is the direct sum plus the additional sum, so one
                // read enumerates Rows twice.
                return this.DirectWorkPrice + this.AdditionalWorkPrice;
            }
        }

        // Материали
        [XmlIgnore]
        public double TotalMaterialPrice
        {
            get
            {
                return DirectMaterialPrice + AdditionalMaterialPrice;
            }
        }

        // Механизация
        [XmlIgnore]
        public double TotalMechanizationPrice
        {
            get
            {
                return DirectMechanizationPrice + AdditionalMechanizationPrice;
            }
        }

        // Доп.ресурс.1
        [XmlIgnore]
        public double TotalCustomResource01Price
        {
            get
            {
                return DirectCustomResource01Price + AdditionalCustomResource01Price;
            }
        }

        // Доп.ресурс.2
        [XmlIgnore]
        public double TotalCustomResource02Price
        {
            get
            {
                return DirectCustomResource02Price + AdditionalCustomResource02Price;
            }
        }

        // Доп.ресурс.3
        [XmlIgnore]
        public double TotalCustomResource03Price
        {
            get
            {
                return DirectCustomResource03Price + AdditionalCustomResource03Price;
            }
        }

        // Доп.ресурс.4
        [XmlIgnore]
        public double TotalCustomResource04Price
        {
            get
            {
                return DirectCustomResource04Price + AdditionalCustomResource04Price;
            }
        }

        // Доп.ресурс.5
        [XmlIgnore]
        public double TotalCustomResource05Price
        {
            get
            {
                return DirectCustomResource05Price + AdditionalCustomResource05Price;
            }
        }

        // Други/трнсопорт
        [XmlIgnore]
        public double TotalOtherPrice
        {
            get
            {
                return DirectOtherPrice + AdditionalOtherPrice;
            }
        }

        // Печалба
        [XmlIgnore]
        public double Profit
        {
            get
            {
                return EstimatingCalculator.Sum(Rows.Select(r => r.Profit).ToArray());
            }
        }

        // Цена с печалба за ред
        [XmlIgnore]
        public double TotalPriceWithProfit
        {
            get
            {
                // Start from the per-row prices with profit, before any add-on charge is applied.
                double sumWitoutTax = EstimatingCalculator.Sum(Rows.Select(r => r.TotalPriceWithProfit).ToArray());

                // Each tier's percentage applies to the running total left by the tiers before it,
                // so tier order matters. Taking Sum as the sum of its arguments: with a base of
                // 1000 and one N1 add-on of flat 50 and percentage 0.1, the tier adds 50 +
                // 100 = 150, giving 1150. An N2 add-on of percentage 0.2 then adds 230 on
                // 1150, not 200 on 1000, giving 1380, and N3 works on 1380.
                double addonsN1 = 0;
                // ниво1 сбор
                foreach (var addonModel in AddOns.Where(a => a.AddonLavel == AddonLavelType.N1).ToArray())
                {
                    // Percentege is multiplied directly by the base, so it is stored as a
                    // fraction, where 0.1 means ten percent.
                    addonsN1 += EstimatingCalculator.Sum(addonModel.FlatAmount, addonModel.Percentege * sumWitoutTax);
                }
                // The tier's charges are added only after the whole tier is summed, so add-ons
                // within one tier all use the same base and do not compound on each other.
                sumWitoutTax = sumWitoutTax + addonsN1;

                //ниво2 сбор
                double addonsN2 = 0;
                foreach (var addonModel in AddOns.Where(a => a.AddonLavel == AddonLavelType.N2).ToArray())
                {
                    addonsN2 += EstimatingCalculator.Sum(addonModel.FlatAmount, addonModel.Percentege * sumWitoutTax);
                }
                sumWitoutTax = sumWitoutTax + addonsN2;

                // ниво3рд сбор
                double addonsN3 = 0;
                foreach (var addonModel in AddOns.Where(a => a.AddonLavel == AddonLavelType.N3).ToArray())
                {
                    addonsN3 += EstimatingCalculator.Sum(addonModel.FlatAmount, addonModel.Percentege * sumWitoutTax);
                }
                sumWitoutTax = sumWitoutTax + addonsN3;

                // Add-ons of any other tier value are never applied, and with no add-ons the
                // result equals TotalPriceWithProfitWithoutAddons.
                return sumWitoutTax;
            }
        }

        /// <summary>
        /// Цена с печалба за ред
        /// </summary>
        [XmlIgnore]
        public double TotalPriceWithProfitWithoutAddons
        {
            get
            {
                // The same base that TotalPriceWithProfit starts from, with no tier of add-on
                // charges applied.
                return EstimatingCalculator.Sum(Rows.Select(r => r.TotalPriceWithProfit).ToArray());
            }
        }

        [XmlIgnore]
        public int CloneCount
        {
            get
            {
                // Walks each top-level row through GetCloneCount, which recurses into CloneModel
                // children.
                var cloneCount = 0;
                foreach (var row in this.Rows)
                {
                    cloneCount += GetCloneCount(row);
                }
                return cloneCount;
            }
        }

        [XmlIgnore]
        public int RowCount
        {
            get
            {
                // Walks each top-level row through GetRowCount, so the count covers RowModel
                // entries at any depth inside CloneModel groups.
                var rowCount = 0;
                foreach (var row in this.Rows)
                {
                    rowCount += GetRowCount(row);
                }
                return rowCount;
            }
        }
        /// <summary>
        /// Computed properties have no change notifications of their own, so this raises all their
        /// names at once for bound views to re-read them. A new computed property is refreshed only
        /// if its name is added to this list.
        /// </summary>
        public void RaiseResults()
        {
            this.OnPropertysChanged(
                "DirecetPrice",
                "DirectWorkPrice",
                "DirectMaterialPrice",
                "DirectMechanizationPrice",
                "DirectCustomResource01Price",
                "DirectCustomResource02Price",
                "DirectCustomResource03Price",
                "DirectCustomResource04Price",
                "DirectCustomResource05Price",
                "DirectOtherPrice",
                "TotalExecutionTime",
                "ExecutionDays",
                "AdditionalPrice",
                "AdditionalWorkPrice",
                "AdditionalMaterialPrice",
                "AdditionalMechanizationPrice",
                "AdditionalCustomResource01Price",
                "AdditionalCustomResource02Price",
                "AdditionalCustomResource03Price",
                "AdditionalCustomResource04Price",
                "AdditionalCustomResource05Price",
                "AdditionalOtherPrice",
                "TotalPrice",
                "TotalWorkPrice",
                "TotalMaterialPrice",
                "TotalMechanizationPrice",
                "TotalCustomResource01Price",
                "TotalCustomResource02Price",
                "TotalCustomResource03Price",
                "TotalCustomResource04Price",
                "TotalCustomResource05Price",
                "TotalOtherPrice",
                "Profit",
                "TotalPriceWithProfit",
                "CloneCount",
                "RowCount");
        }
        #endregion Properties

        #region Model properties

        /// <summary>
        /// A RowModel counts as 0 and every other row counts as 1. Only a CloneModel adds its
        /// children's counts, so a non-RowModel, non-CloneModel row counts as 1 without descending.
        /// Example: a CloneModel holding two RowModels and a nested CloneModel with one RowModel
        /// gives 1 + 0 + 0 + (1 + 0) = 2.
        /// </summary>
        private int GetCloneCount(RowBase rowBaseModel)
        {
            // This test runs first, so any row that passes it counts as 0 even if it would also
            // pass the CloneModel test below.
            if (rowBaseModel is RowModel)
            {
                return 0;
            }

            int res = 1;

            if (rowBaseModel is CloneModel)
            {
                foreach (var rowModel in rowBaseModel.Items)
                {
                    res = res + GetCloneCount(rowModel);
                }
            }

            return res;
        }
        /// <summary>
        /// The mirror of GetCloneCount: a RowModel counts as 1, a CloneModel sums its children, and
        /// any other row counts as 0. For the example group used there, two RowModels plus one
        /// nested RowModel give 3.
        /// </summary>
        private int GetRowCount(RowBase rowBaseModel)
        {
            if (rowBaseModel is RowModel)
            {
                return 1;
            }

            int res = 0;

            if (rowBaseModel is CloneModel)
            {
                foreach (var rowModel in rowBaseModel.Items)
                {
                    res = res + GetRowCount(rowModel);
                }
            }

            return res;
        }

        /// <summary>
        /// XmlSerializer only accepts these listed RowBase types in Rows, each written under its
        /// own element name, so a new row type must be listed here before it can be saved or
        /// loaded.
        /// </summary>
        [XmlArrayItem(typeof(RowModel))]
        [XmlArrayItem(typeof(CloneModel))]
        [XmlArrayItem(typeof(FlatRowModel))]
        [XmlArrayItem(typeof(EmptyRowModel))]
        public ObservableCollection<RowBase> Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                // The new collection is stored before the results are raised, so listeners
                // re-reading the totals see the new rows. IsModelChanged is set whether or not the
                // reference changed, which includes the assignment in the constructor.
                SetProperty(ref _rows, value);
                this.RaiseResults();
                IsModelChanged = true;
            }
        }

        public AdditionalValuesModel AdditionalValues
        {
            get
            {
                return _additionalValues;
            }
            set
            {
                // The new object is stored first so that PopulateAdditionolValues hands this new
                // instance, not the old one, to every row before the totals are raised.
                this.SetProperty(ref this._additionalValues, value);
                this.PopulateAdditionolValues();
                this.RaiseResults();
            }
        }

        public InfoModel InfoModel
        {
            get
            {
                return _infoModel;
            }
            set
            {
                this.SetProperty(ref this._infoModel, value);
            }
        }

        public double RecommendedHourPrice
        {
            get
            {
                return _recommendedHourPrice;
            }
            set
            {
                // SetProperty reports whether the value actually changed, and the model is marked
                // dirty only then.
                if (this.SetProperty(ref this._recommendedHourPrice, value))
                {
                    IsModelChanged = true;
                }
            }
        }

        public ToDoModel ToDoList
        {
            get
            {
                return _todoList;
            }
            set
            {
                this.SetProperty(ref this._todoList, value);
            }
        }

        public NumerationModel NumerationModel
        {
            get
            {
                return _numerationModel;
            }
            set
            {
                this.SetProperty(ref this._numerationModel, value);
                this.PopulateCodeDeifiniton();
                this.UpdatePaths();
            }
        }

        public FormulasDefinitionsModel Formulas
        {
            get
            {
                return _formulas;
            }
            set
            {
                this.SetProperty(ref this._formulas, value);
            }
        }

        /// <summary>
        /// Excluded from XML. The surcharges are saved and loaded through AddOnsXml under the
        /// element name "AddOns".
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<AddonModel> AddOns
        {
            get
            {
                return _addOns;
            }
            set
            {
                this.SetProperty(ref this._addOns, value);
            }
        }

        [XmlArray("AddOns")]
        [XmlArrayItem("AddonModel")]
        public AddonModel[] AddOnsXml
        {
            // XmlSerializer assigns the finished array after reading it, so loaded surcharges
            // replace the defaults from the constructor instead of being added to them.
            get { return _addOns == null ? new AddonModel[0] : _addOns.ToArray(); }
            set { AddOns = new ObservableCollection<AddonModel>(value ?? new AddonModel[0]); }
        }

        #endregion Model properties
        /// <summary>
        /// Both events are raised together from the SelectedRow setter with this model as sender
        /// and null as the event arguments, so handlers must not read the arguments.
        /// </summary>
        public event EventHandler OnSelectedRowChangedEvent;
        public event EventHandler OnSelectedResourceChangedEvent;

        #region Events
        [XmlIgnore]
        public RowBase SelectedRow
        {
            get { return selectedRow; }
            set
            {
                // The callback passed to SetProperty raises both events, so resource listeners are
                // notified whenever the row selection is set as well.
                this.SetProperty(
                    ref this.selectedRow,
                    value,
                    () =>
                    {
                        if (this.OnSelectedRowChangedEvent != null)
                        {
                            this.OnSelectedRowChangedEvent(this, null);
                        }
                        if (this.OnSelectedResourceChangedEvent != null)
                        {
                            this.OnSelectedResourceChangedEvent(this, null);
                        }
                    });
            }
        }

        [XmlIgnore]
        public ResourceModel SelectedResource
        {
            get { return selectedResource; }
            set
            {
                this.SetProperty(ref this.selectedResource, value);
            }
        }

        [XmlIgnore]
        public RowBase ParentRow
        {
            // Finds the CloneModel whose direct Items contain a row with the same Path as
            // SelectedRow. Rows are matched by Path string rather than by reference, and only one
            // level of Items is checked per clone.
            get
            {
                CloneModel returnRow = null;
                // Iterate calls the callback for each row it visits. The first matching clone wins
                // because later calls return early once returnRow is set.
                this.Iterate(
                    row =>
                    {
                        if (!(row is CloneModel))
                        {
                            return;
                        }

                        if (returnRow != null)
                        {
                            return;
                        }

                        var clone = (CloneModel)row;

                        // With no selected row nothing matches, so the result is null; the same
                        // holds when the selected row sits at the top level, outside any clone.
                        if (clone.Items.Where(i => this.SelectedRow != null && i.Path == this.SelectedRow.Path).Count() > 0)
                        {
                            returnRow = clone;
                        }
                    });
                return returnRow;
            }
        }

        /// <summary>
        /// trie ако визулизира разбивката на ресурсите по вид
        /// </summary>
        [XmlIgnore]
        public bool IsResorcesOfSelectedRowAreGrouped
        {
            get { return isResorcesOfSelectedRowAreGrouped; }
            set
            {
                if (this.SetProperty(ref this.isResorcesOfSelectedRowAreGrouped, value))
                {
                    // Reassigns SelectedRow to its current value; whether that raises the
                    // selection events depends on how SetProperty treats an unchanged value.
                    this.SelectedRow = this.SelectedRow;
                }
            }
        }

        #endregion Events

        #region Status properties

        [XmlIgnore]
        public bool IsModelChanged
        {
            get { return isModelChanged; }
            set
            {
                if (this.SetProperty(ref this.isModelChanged, value))
                {
                    // FileName is computed from both the dirty flag and the file path, so both
                    // setters raise it when their own value changes.
                    this.OnPropertyChanged("FileName");
                }
            }
        }

        [XmlIgnore]
        public string FilePath
        {
            get { return filePath; }
            set
            {
                if (this.SetProperty(ref this.filePath, value))
                {
                    this.OnPropertyChanged("FileName");
                }
            }
        }

        [XmlIgnore]
        public string FileName
        {
            get
            {
                // A null or empty path shows the fixed new-file label, and otherwise only the file
                // name part of the path is shown. For example, a changed model saved as
                // estimate.xml in any folder shows as estimate.xml*.
                var file = string.IsNullOrEmpty(filePath) ? "[нов файл]" : System.IO.Path.GetFileName(filePath);
                var isChanged = this.IsModelChanged ? "*" : string.Empty;
                return string.Format("{0}{1}", file, isChanged);
            }
        }
        #endregion Status properties

        #region Custom Pools

        public CustomResourcesModel CustomResourcesModel
        {
            get
            {
                return this.customResourceModel;
            }
            set
            {
                this.SetProperty(ref this.customResourceModel, value);
            }
        }

        #endregion Custom Pools

        #region Command classes

        [XmlIgnore]
        public EditCommands EditCommands
        {
            get
            {
                return this._editCommands;
            }
        }

        [XmlIgnore]
        public ConditionsExtension ConditionsExtension
        {
            get
            {
                return this._conditionsExtension;
            }
        }

        [XmlIgnore]
        public ResourceFactory ResourceFactory
        {
            get
            {
                return this._resourceFactory;
            }
        }
        #endregion Command classes

        #region Ctor
        public EstimatingModel()
        {
            // Rows is assigned first because the AdditionalValues setter below loops over Rows,
            // which is still empty here, so no row receives the values yet.
            Rows = new ObservableCollection<RowBase>();
            // AddOns is set here, before anything can read TotalPriceWithProfit, which enumerates
            // it.
            AddOns = AddonFactory.Create();
            AdditionalValues = AdditionalValuesFactory.CreateAdditionalValuesModel();
            this.InfoModel = InfoFactory.CreateInfoModel();
            ToDoList = ToDoFactory.CreateToDoModel();
            this.NumerationModel = NumerationFactory.CreateNumerationModel();
            this.CustomResourcesModel = CustomResourceFactory.Create();
            this.Formulas = FormulasDefinitionFactory.Create();

            // The helpers are built after every part of the model is set, so anything they read
            // from this model in their constructors is already in place.
            this._editCommands = new EditCommands(this);
            this._conditionsExtension = new ConditionsExtension(this);
            this._resourceFactory = new ResourceFactory(this);
        }

        #endregion Ctor

        #region Raise methods

        public void RaiseStatusProperties()
        {
            this.OnPropertysChanged(
                "SelectedRow",
                "SelectedResource",
                "FilePath",
                "FileName");
        }

        public void RaiseAll()
        {
            this.OnPropertysChanged(
                "Rows",
                "AdditionalValues",
                "RecommendedHourPrice",
                "InfoModel",
                "ToDoList");
        }

        /// <summary>
        /// Renumbers the top-level paths first, then refreshes the custom resources and each row,
        /// and finally raises every result and part for bound views. Each row gets its own
        /// CloneThis copy of AdditionalValues here, unlike the shared instance handed out by
        /// PopulateAdditionolValues.
        /// </summary>
        public void DeepUpdate()
        {
            this.UpdatePaths();
            this.CustomResourcesModel.DeepUpdate();
            
            foreach (var row in this.Rows)
            {
                row.DeepUpdate(this.AdditionalValues.CloneThis(), NumerationModel);
            }

            this.RaiseResults();
            this.RaiseAll();
        }

        public void UpdatePaths()
        {
            // Top-level rows get paths "1", "2" and so on from their position; nested rows are not
            // touched here. The model is marked changed even when there are no rows.
            if (_rows.Count > 0)
            {
                for (int i = 0; i < _rows.Count; i++)
                {
                    _rows[i].Path = (i + 1).ToString();
                }
            }
            IsModelChanged = true;
        }

        #endregion Raise methods

        #region ICloneable

        public override object Clone()
        {
            // A fresh model starts with the defaults its constructor creates; the parts below are
            // then replaced by copies made by their own Clone or CloneThis.
            EstimatingModel cloneModel = new EstimatingModel();

            foreach (RowBase rowBase in Rows)
            {
                // Each row is cloned on its own and added, so the copy has its own row objects in
                // the same order.
                cloneModel.Rows.Add((RowBase)rowBase.Clone());
            }
            cloneModel.AdditionalValues = this.AdditionalValues.CloneThis();
            cloneModel.InfoModel = this.InfoModel.CloneThis();
            cloneModel.ToDoList = this.ToDoList.CloneThis();
            cloneModel.RecommendedHourPrice = this.RecommendedHourPrice;
            cloneModel.NumerationModel = this.NumerationModel.CloneThis();
            cloneModel.AddOns = new ObservableCollection<AddonModel>(this.AddOns.Select(addon => (AddonModel)addon.Clone()));
            cloneModel.Formulas = (FormulasDefinitionsModel)this.Formulas.Clone();
            cloneModel.CustomResourcesModel = (CustomResourcesModel)this.CustomResourcesModel.Clone();
            // The selection is cleared so the copy starts with no selected row or resource.
            cloneModel.SelectedRow = null;
            cloneModel.SelectedResource = null;
            return cloneModel;
        }

        #endregion ICloneable

        #region Modification method
        public override bool Equals(object estimatingModel)
        {
            // Null or any other type compares unequal; otherwise each part is compared with its
            // own Equals and the hour price with ==.
            if (estimatingModel == null)
            {
                return false;
            }

            if (!(estimatingModel is EstimatingModel))
            {
                return false;
            }

            EstimatingModel cloneModel = (EstimatingModel)estimatingModel;
            // All six checks are evaluated before the results are combined, so every part's Equals
            // runs even after an earlier one returns false.
            bool rowsCheck = this.Rows.SequenceEqual(cloneModel.Rows);
            bool additonValuesCheck = this.AdditionalValues.Equals(cloneModel.AdditionalValues);
            bool infoModelCheck = this.InfoModel.Equals(cloneModel.InfoModel);
            bool numerationCheck = this.NumerationModel.Equals(cloneModel.NumerationModel);
            bool todoCheck = this.ToDoList.Equals(cloneModel.ToDoList);
            bool recommendedPriceCheck = this.RecommendedHourPrice == cloneModel.RecommendedHourPrice;
            return rowsCheck && additonValuesCheck && infoModelCheck && numerationCheck && todoCheck && recommendedPriceCheck;
        }

        /// <summary>
        /// Keeps row subscriptions in step with the collection: removed items stop reporting to
        /// RowChanged and added items start. Each item is cast to INotifyPropertyChanged in the
        /// loop, so every row placed in the collection must implement it.
        /// </summary>
        private void RowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= RowChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += RowChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on a row marks the whole model dirty, without checking which
        /// property changed.
        /// </summary>
        private void RowChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        /// <summary>
        /// Hands the current AdditionalValues instance back to every top-level row and marks the
        /// model dirty.
        /// </summary>
        private void AdditionalValuesChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (RowBase row in _rows)
            {
                row.AdditionalValues = AdditionalValues;
            }
            IsModelChanged = true;
        }

        /// <summary>
        /// Pushes the numeration model to the rows before renumbering, then marks the model dirty.
        /// </summary>
        private void NumerationModelChanged(object sender, PropertyChangedEventArgs e)
        {
            this.PopulateCodeDeifiniton();
            this.UpdatePaths();
            IsModelChanged = true;
        }

        private void TodoListChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        private void InfoModelChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModelChanged = true;
        }

        #endregion Modification method

        /// <summary>
        /// Assigns the same AdditionalValues instance by reference to each non-null top-level row,
        /// so all rows share one object. Null entries are skipped.
        /// </summary>
        private void PopulateAdditionolValues()
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i] != null)
                {
                    Rows[i].AdditionalValues = AdditionalValues;
                }
            }
        }

        /// <summary>
        /// Gives each non-null top-level row a reference to this model's NumerationModel; null
        /// entries are skipped.
        /// </summary>
        private void PopulateCodeDeifiniton()
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i] != null)
                {
                    Rows[i].NumerationModel = this.NumerationModel;
                }
            }
        }
    }
}
