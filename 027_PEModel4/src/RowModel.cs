/*
 * Implements a single estimate position with no sub-positions. It stores the code, name, unit,
 * quantity, cost analysis and flag. Every price and time figure is derived on demand from
 * RowAnalisys, AdditionalValues and Quantity through RowCalculator. The results carry XmlIgnore
 * and are recomputed on each read, so a change reaches bound views only when RaiseResults or
 * RaiseAll announces it. Setting Quantity, AdditionalValues or NumerationModel calls RaiseResults
 * itself, a Path change goes through UpdatePaths from RowBase, and DeepUpdate in RowBase pushes
 * the shared settings in and ends with RaiseAll.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using static PECore.MathHelper;

namespace PEModel4
{
    /// <summary>
    /// Базов модел за една позиция в обекта.
    /// </summary>
    [Serializable]
    public class RowModel : RowBase
    {
        /// <summary>
        /// Backing fields for the overridden RowBase members; in this class they are written only
        /// through SetProperty inside the property setters.
        /// </summary>
        private string _path;
        private bool _isExpanded;
        private string code;
        private string rowName;
        private string rowDimension;
        private double? quantity;
        private AnalysisModel rowAnalysis;
        /// <summary>
        /// These two hold the settings handed down by DeepUpdate and are not serialized, because
        /// their properties carry XmlIgnore.
        /// </summary>
        private AdditionalValuesModel _additonalValues;
        private NumerationModel _numerationModel;
        private RowFlag flag;
        private string flagMessage;

        #region Main

        /// <summary>
        /// Път към позицията - пр. 2.3.5.3.2 Означава че това е 2-рата под-под-под-позиция
        /// от трета под-подпозиция, от пета подпозиция от 3-та позиция от 2-ра глава
        /// </summary>
        public override string Path
        {
            get => _path;
            // UpdatePaths is called after the value is stored. Because Items is always null in
            // this class, it only announces PathCode, so the line after it announces PathCode a
            // second time.
            set
            {
                SetProperty(ref _path, value);
                UpdatePaths();
                OnPropertyChanged(nameof(PathCode));
            }
        }

        /// <summary>
        /// The displayed code depends on both Path and the shared NumerationModel, which is why the
        /// setters of both announce PathCode.
        /// </summary>
        public override string PathCode => NumerationHelper.SafeConvertCode(Path, NumerationModel);

        public override bool IsExpanded { get => _isExpanded; set { SetProperty(ref _isExpanded, value); } }

        /// <summary>
        /// Listing of all positions in this position
        /// In case of no subpositions - this value is null
        /// </summary>
        [XmlArrayItem(typeof(RowModel))]
        [XmlArrayItem(typeof(CloneModel))]
        public override ObservableCollection<RowBase> Items { get => null; set { } }



        /// <summary>
        /// Шифър на всекя позиция в обекта
        /// </summary>
        public override string Code { get => code; set => SetProperty(ref code, value); }

        /// <summary>
        /// Име на всекя позиция в обекта
        /// </summary>
        public override string RowName { get => rowName; set => SetProperty(ref rowName, value); }

        /// <summary>
        /// Разменрост на всекя позиция в обекта
        /// </summary>
        public override string RowDimension { get => rowDimension; set => SetProperty(ref rowDimension, value); }

        /// <summary>
        /// Количество за всяка позиция в обекта
        /// </summary>
        public override double? Quantity { get { return quantity == null ? 0.0 : quantity; } set { SetProperty(ref quantity, MathHelper.RoundQuantity(value), RaiseResults); } }

        /// <summary>
        /// Анализ за всеки позиция в обекта
        /// </summary>
        public override AnalysisModel RowAnalisys { get => rowAnalysis; set => SetProperty(ref rowAnalysis, value); }


        public override RowFlag Flag { get => flag; set => SetProperty(ref flag, value); }

        #endregion Main

        #region Tag

        public override string FlagMessage { get => flagMessage; set => SetProperty(ref flagMessage, value); }

        #endregion Tag

        #region Additional

        [XmlIgnore]
        public override AdditionalValuesModel AdditionalValues
        {
            get
            {
                return _additonalValues;
            }
            // Replacing the rate settings changes every additional price and every profit, so all
            // results are announced again once the new value is stored.
            set
            {
                SetProperty(ref _additonalValues, value);
                RaiseResults();
            }
        }


        [XmlIgnore]
        public override NumerationModel NumerationModel
        {
            get
            {
                return _numerationModel;
            }
            // A new numeration scheme changes how PathCode is rendered. RaiseResults also lists
            // PathCode, so that name is announced twice.
            set
            {
                SetProperty(ref _numerationModel, value);
                OnPropertyChanged(nameof(PathCode));
                RaiseResults();
            }
        }

        #endregion Additional

        #region Results

        #region Unit

        /// <summary>
        /// Единична стойност на позицията - изцяло по разходно-сметъчни проценти
        /// </summary>
        [XmlIgnore]
        public override double? UnitDirectPrice =>
            RowAnalisys != null ? RowAnalisys.DirectPrice : 0.00;

        /// <summary>
        /// Every unit figure here falls back to 0.00 when there is no analysis, so the totals below
        /// never read through a null analysis.
        /// </summary>
        [XmlIgnore]
        public override double? UnitDirectWorkPrice =>
            RowAnalisys != null ? RowAnalisys.DirectPriceForWork : 0.00;

        [XmlIgnore]
        public override double? UnitDirectMaterialPrice =>
            RowAnalisys != null ? RowAnalisys.DirectPriceForMaterial : 0.00;

        [XmlIgnore]
        public override double? UnitDirectMechanizationPrice =>
            RowAnalisys != null ? RowAnalisys.DirectPriceForMechanization : 0.00;

        [XmlIgnore]
        public override double? UnitDirectOtherPrice =>
            RowAnalisys != null ? RowAnalisys.DirectPriceForOther : 0.00;


        /// <summary>
        /// The direct total is built from the four category totals, not from UnitDirectPrice and
        /// Quantity.
        /// </summary>
        [XmlIgnore]
        public override double DirectPrice => RowCalculator.CalculateDirectPrice(DirectWorkPrice, DirectMaterialPrice, DirectMechanizationPrice, DirectOtherPrice);

        /// <summary>
        /// Each category total passes its unit price and Quantity to RowCalculator. Quantity reads
        /// as 0.0 when unset and is passed through RoundQuantity when it is assigned.
        /// </summary>
        [XmlIgnore]
        public override double DirectWorkPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectWorkPrice, Quantity);

        [XmlIgnore]
        public override double DirectMaterialPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectMaterialPrice, Quantity);

        [XmlIgnore]
        public override double DirectMechanizationPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectMechanizationPrice, Quantity);

        [XmlIgnore]
        public override double DirectOtherPrice => RowCalculator.CalculateSubDirectPrice(UnitDirectOtherPrice, Quantity);


        /// <summary>
        /// RowCalculator combines the unit time with Quantity into TotalExecutionTime, and
        /// ExecutionDays is derived from that total alone.
        /// </summary>
        [XmlIgnore]
        public override double? UnitExecutionTime => RowAnalisys != null ? RowAnalisys.ExecutionTime : 0.00;

        [XmlIgnore]
        public override double? UnitsPer8h => RowAnalisys != null ? RowAnalisys.UnitsPer8h : 0.00;

        [XmlIgnore]
        public override double TotalExecutionTime => RowCalculator.CalculateTotalExecutionTime(UnitExecutionTime, Quantity);

        [XmlIgnore]
        public override double ExecutionDays => RowCalculator.CalculateTotalExecutionDays(TotalExecutionTime);


        /// <summary>
        /// Additional unit prices require both an AdditionalValues object and an analysis. The
        /// figure itself is read from RowAnalisys, but a row whose AdditionalValues is null reports
        /// 0.00 for all of them.
        /// </summary>
        [XmlIgnore]
        public override double? UnitAdditionalPrice => AdditionalValues != null && RowAnalisys != null ? RowAnalisys.AdditionalPrice : 0.00;


        [XmlIgnore]
        public override double? UnitAdditionalWorkPrice =>
            AdditionalValues != null && RowAnalisys != null ? RowAnalisys.AdditionalPriceForWork : 0.00;

        [XmlIgnore]
        public override double? UnitAdditionalMaterialPrice =>
             AdditionalValues != null && RowAnalisys != null ? RowAnalisys.AdditionalPriceForMaterial : 0.00;

        [XmlIgnore]
        public override double? UnitAdditionalMechanizationPrice =>
            AdditionalValues != null && RowAnalisys != null ? RowAnalisys.AdditionalPriceForMechanization : 0.00;

        [XmlIgnore]
        public override double? UnitAdditionalOtherPrice =>
            AdditionalValues != null && RowAnalisys != null ? RowAnalisys.AdditionalPriceForOther : 0.00;


        /// <summary>
        /// The additional total is built from the four additional category totals, in the same way
        /// as DirectPrice.
        /// </summary>
        [XmlIgnore]
        public override double AdditionalPrice => RowCalculator.CalculateAdditionalPrice(AdditionalWorkPrice, AdditionalMaterialPrice, AdditionalMechanizationPrice, AdditionalOtherPrice);

        [XmlIgnore]
        public override double AdditionalWorkPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalWorkPrice, Quantity);

        [XmlIgnore]
        public override double AdditionalMaterialPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalMaterialPrice, Quantity);

        [XmlIgnore]
        public override double AdditionalMechanizationPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalMechanizationPrice, Quantity);

        [XmlIgnore]
        public override double AdditionalOtherPrice => RowCalculator.CalculateSubAdditionalPrice(UnitAdditionalOtherPrice, Quantity);


        /// <summary>
        /// Each category profit applies ProfitRate to that category's direct plus additional total.
        /// For example, DirectWorkPrice 100 and AdditionalWorkPrice 20 with ProfitRate 0.1 give
        /// WorkProfit 12 and TotalWorkPrice 132. Without AdditionalValues the profit is 0.00 and
        /// the total is just direct plus additional; materials, mechanization and others follow the
        /// same rule.
        /// </summary>
        [XmlIgnore]
        public override double WorkProfit => AdditionalValues == null ? 0.00 : (DirectWorkPrice + AdditionalWorkPrice) * AdditionalValues.ProfitRate;

        [XmlIgnore]
        public override double TotalWorkPrice => DirectWorkPrice + AdditionalWorkPrice + WorkProfit;


        [XmlIgnore]
        public override double MaterialProfit => AdditionalValues == null ? 0.00 : (DirectMaterialPrice + AdditionalMaterialPrice) * AdditionalValues.ProfitRate;

        [XmlIgnore]
        public override double TotalMaterialPrice => DirectMaterialPrice + AdditionalMaterialPrice + MaterialProfit;


        [XmlIgnore]
        public override double MechanizationProfit => AdditionalValues == null ? 0.00 : (DirectMechanizationPrice + AdditionalMechanizationPrice) * AdditionalValues.ProfitRate;

        [XmlIgnore]
        public override double TotalMechanizationPrice => DirectMechanizationPrice + AdditionalMechanizationPrice + MechanizationProfit;


        [XmlIgnore]
        public override double OthersProfit => AdditionalValues == null ? 0.00 : (DirectOtherPrice + AdditionalOtherPrice) * AdditionalValues.ProfitRate;

        [XmlIgnore]
        public override double TotalOthersPrice => DirectOtherPrice + AdditionalOtherPrice + OthersProfit;


        /// <summary>
        /// Unit prices are taken from the analysis as they are. Only UnitProfit also requires
        /// AdditionalValues, like the additional unit prices.
        /// </summary>
        [XmlIgnore]
        public override double? UnitPrice =>
             RowAnalisys != null ? RowAnalisys.UnitPrice : 0.00;

        [XmlIgnore]
        public override double? UnitProfit =>
             AdditionalValues != null && RowAnalisys != null ?
            RowAnalisys.UnitProfit : 0.00;

        [XmlIgnore]
        public override double? UnitPriceWithProfitRate =>
            RowAnalisys != null ? RowAnalisys.UnitPriceWithProfit : 0.00;



        /// <summary>
        /// Обща цена на позицията
        /// </summary>
        [XmlIgnore]
        public override double TotalPrice => RowCalculator.CalculateTotalPrice(UnitPrice, Quantity);

        /// <summary>
        /// Печалба по позицията
        /// </summary>
        [XmlIgnore]
        public override double Profit => AdditionalValues == null ? 0 : RowCalculator.CalculateProfit(UnitProfit, Quantity);

        /// <summary>
        /// Обща цена с включена печалба по позицията
        /// </summary>
        [XmlIgnore]
        public override double TotalPriceWithProfit => RowCalculator.CalculateTotalPriceWothProfit(UnitPriceWithProfitRate, Quantity);

        #endregion Unit

        #endregion Results

        #region Methods

        /// <summary>
        /// The RowBase constructor assigns a new analysis and new rate settings. Its Items
        /// assignment is dropped by the empty setter here, so a RowModel never has children and
        /// Items stays null.
        /// </summary>
        public RowModel() : base() { }

        /// <summary>
        /// This method Raise All paramtrs and all results
        /// if one positions has been changed and ew need to calculate these changes
        /// this methos should be called for this position
        /// So all results can be summed and calculated once more.
        /// </summary>
        public override void RaiseAll()
        {
            // The identity and structure properties are announced first, then all computed results
            // through RaiseResults, so a view bound to this row refreshes fully.
            OnPropertysChanged(nameof(Items),
                "Parent",
                nameof(Path),
                nameof(Code),
                nameof(RowName),
                nameof(Flag),
                nameof(FlagMessage)
                );

            RaiseResults();
        }
        public override void RaiseResults()
        {
            // A computed property refreshes in bound views only when its name appears in this
            // list.
            OnPropertysChanged(nameof(PathCode),
                nameof(UnitDirectPrice),
                nameof(UnitDirectWorkPrice),
                nameof(UnitDirectMaterialPrice),
                nameof(UnitDirectMechanizationPrice),
                nameof(UnitDirectOtherPrice),
                nameof(DirectPrice),
                nameof(DirectWorkPrice),
                nameof(DirectMaterialPrice),
                nameof(DirectMechanizationPrice),
                nameof(DirectOtherPrice),
                nameof(UnitExecutionTime),
                nameof(UnitsPer8h),
                nameof(TotalExecutionTime),
                nameof(ExecutionDays),
                nameof(UnitAdditionalPrice),
                nameof(UnitAdditionalWorkPrice),
                nameof(UnitAdditionalMaterialPrice),
                nameof(UnitAdditionalMechanizationPrice),
                nameof(UnitAdditionalOtherPrice),
                nameof(AdditionalPrice),
                nameof(AdditionalWorkPrice),
                nameof(AdditionalMaterialPrice),
                nameof(AdditionalMechanizationPrice),
                nameof(AdditionalOtherPrice),
                nameof(WorkProfit),
                nameof(TotalWorkPrice),
                nameof(MaterialProfit),
                nameof(TotalMaterialPrice),
                nameof(MechanizationProfit),
                nameof(TotalMechanizationPrice),
                nameof(OthersProfit),
                nameof(TotalOthersPrice),
                nameof(UnitProfit),
                nameof(Profit),
                nameof(UnitPrice),
                nameof(UnitPriceWithProfitRate),
                nameof(TotalPrice),
                nameof(TotalPriceWithProfit)
                );
        }



        /// <summary>
        /// Copies the editable fields and passes RowAnalisys and AdditionalValues through their
        /// CloneThis. Path, IsExpanded and NumerationModel are not set on the copy, and assigning
        /// Quantity rounds it again and raises the copy's results.
        /// </summary>
        public override object Clone()
        {
            return new RowModel
            {
                Code = Code,
                RowName = RowName,
                RowDimension = RowDimension,
                Quantity = Quantity,
                Flag = Flag,
                FlagMessage = FlagMessage,
                RowAnalisys = RowAnalisys.CloneThis(),
                AdditionalValues = AdditionalValues.CloneThis()
            };
        }

        /// <summary>
        /// Typed wrapper over Clone for callers that need a RowModel rather than an object.
        /// </summary>
        public RowModel CloneThis()
        {
            return (RowModel)Clone();
        }

        #endregion Methods
    }
}
