/*
 * Represents a budget row that groups other rows. It stores only its identity, flags and a child
 * collection, and it works out every money and time total by summing the children through
 * CloneCalculator each time a property is read. Per-category profit applies the rates in
 * AdditionalValues.Profit to this row's own summed direct and additional prices, and each category
 * total adds that profit to the sums. Because nothing is cached, setters that change an input
 * (Items, AdditionalValues, NumerationModel) call RaiseResults so bound views read the totals
 * again. Clone builds a deep copy by cloning each child according to its concrete type and
 * recursing into nested groups.
 */
using PECore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using CloneCalculator = PEModel.CloneCalculator;

namespace PEModel5
{
    [Serializable()]
    public class CloneModel : RowBase
    {
        #region Basic

        /// <summary>
        /// Starts as an empty string rather than null, so PathCode and any reader of Path on a new
        /// row get an empty string.
        /// </summary>
        private string _path = "";
        /// <summary>
        /// The new value is stored before UpdatePaths runs, so that call sees it. PathCode is
        /// raised by hand because it is computed from Path and has no setter of its own.
        /// </summary>
        public override string Path { get => _path; set { SetProperty(ref _path, value); UpdatePaths(); OnPropertyChanged("PathCode"); } }
        /// <summary>
        /// Worked out on every read from Path and the current NumerationModel, which stays null
        /// until it is assigned.
        /// </summary>
        public override string PathCode => NumerationHelper.SafeConvertCode(Path, NumerationModel);


        private bool _isExpanded;
        public override bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

        /// <summary>
        /// Created up front so the total properties can enumerate Items on a new row. Items must
        /// never be set to null: every total calls Items.Select and would throw when read.
        /// </summary>
        private ObservableCollection<RowBase> items = new ObservableCollection<RowBase>();
        /// <summary>
        /// XmlSerializer can write and read only children whose runtime type is one of these four.
        /// Each child is written under an element named after its type, and a child of any other
        /// RowBase type cannot be serialized.
        /// </summary>
        [XmlArrayItem(typeof(RowModel)), XmlArrayItem(typeof(CloneModel)), XmlArrayItem(typeof(FlatRowModel)), XmlArrayItem(typeof(EmptyRowModel))]
        public override ObservableCollection<RowBase> Items
        {
            get => items;
            set
            {
                // Every total comes from Items, so replacing the whole collection must be followed
                // by RaiseResults. Adding or removing single children goes through the collection
                // itself and never reaches this setter.
                SetProperty(ref items, value);
                RaiseResults();
            }
        }

        private string code = "";
        public override string Code
        {
            get => code;
            set => SetProperty(ref code, value);
        }

        private string rowName = "";
        public override string RowName
        {
            get => rowName;
            set => SetProperty(ref rowName, value);
        }

        /// <summary>
        /// A grouping row has no dimension, quantity or analysis of its own. The getters return
        /// fixed empty or null values, and the setters discard whatever is assigned.
        /// </summary>
        public override string RowDimension
        {
            get => "";
            set { }
        }

        public override double? Quantity
        {
            get => null; set { }
        }

        public override AnalysisModel RowAnalisys
        {
            get => null;
            set { }
        }

        private RowFlag flag;
        public override RowFlag Flag
        {
            get => flag;
            set => SetProperty(ref flag, value);
        }

        private string flagMessage;
        public override string FlagMessage
        {
            get => flagMessage;
            set => SetProperty(ref flagMessage, value);
        }


        /// <summary>
        /// XmlIgnore here and on NumerationModel means neither the profit rates nor the numeration
        /// are saved with the row. After loading they stay null until assigned, so every category
        /// profit reads 0.
        /// </summary>
        private AdditionalValuesModel _additonalValues = null;
        [XmlIgnore]
        public override AdditionalValuesModel AdditionalValues { get => _additonalValues; set { SetProperty(ref _additonalValues, value); RaiseResults(); } }
        private NumerationModel _numerationModel = null;
        [XmlIgnore]
        public override NumerationModel NumerationModel
        {
            get => _numerationModel;
            set
            {
                // PathCode depends on this model as well as on Path, hence the extra notification
                // before the totals are refreshed.
                SetProperty(ref _numerationModel, value);
                OnPropertyChanged("PathCode");
                RaiseResults();
            }
        }

        #endregion Basic

        #region UnitValues

        /// <summary>
        /// Unit values have no meaning for a group, so every unit direct price is null; only the
        /// summed totals below carry values.
        /// </summary>
        public override double? UnitDirectPrice => null;

        public override double? UnitDirectWorkPrice => null;

        public override double? UnitDirectMaterialPrice => null;

        public override double? UnitDirectMechanizationPrice => null;

        public override double? UnitDirectCustomResource01Price => null;

        public override double? UnitDirectCustomResource02Price => null;

        public override double? UnitDirectCustomResource03Price => null;

        public override double? UnitDirectCustomResource04Price => null;

        public override double? UnitDirectCustomResource05Price => null;

        public override double? UnitDirectOtherPrice => null;

        #endregion UnitValues

        #region Direct

        /// <summary>
        /// Each direct total is worked out on every read by gathering the matching property of
        /// every child into an array and passing it to CloneCalculator.Sum. Nested groups sum their
        /// own children in turn, so reading a top-level group walks its whole subtree.
        /// </summary>
        [XmlIgnore]
        public override double? DirectPrice => CloneCalculator.Sum(Items.Select(r => r.DirectPrice).ToArray());
        [XmlIgnore]
        public override double? DirectWorkPrice => CloneCalculator.Sum(Items.Select(r => r.DirectWorkPrice).ToArray());

        [XmlIgnore]
        public override double? DirectMaterialPrice => CloneCalculator.Sum(Items.Select(r => r.DirectMaterialPrice).ToArray());

        [XmlIgnore]
        public override double? DirectMechanizationPrice => CloneCalculator.Sum(Items.Select(r => r.DirectMechanizationPrice).ToArray());

        [XmlIgnore]
        public override double? DirectCustomResource01Price => CloneCalculator.Sum(Items.Select(r => r.DirectCustomResource01Price).ToArray());

        [XmlIgnore]
        public override double? DirectCustomResource02Price => CloneCalculator.Sum(Items.Select(r => r.DirectCustomResource02Price).ToArray());

        [XmlIgnore]
        public override double? DirectCustomResource03Price => CloneCalculator.Sum(Items.Select(r => r.DirectCustomResource03Price).ToArray());

        [XmlIgnore]
        public override double? DirectCustomResource04Price => CloneCalculator.Sum(Items.Select(r => r.DirectCustomResource04Price).ToArray());

        [XmlIgnore]
        public override double? DirectCustomResource05Price => CloneCalculator.Sum(Items.Select(r => r.DirectCustomResource05Price).ToArray());

        [XmlIgnore]
        public override double? DirectOtherPrice => CloneCalculator.Sum(Items.Select(r => r.DirectOtherPrice).ToArray());

        #endregion Direct

        #region Time and Quantities

        /// <summary>
        /// The setter discards any value, so a group's unit execution time always reads null.
        /// </summary>
        [XmlIgnore]
        public override double? UnitExecutionTime { get => null; set { } }
        [XmlIgnore]
        public override double? UnitsPer8h => null;
        /// <summary>
        /// Time values use CloneCalculator.SumForTime, not Sum, so they follow whatever rules that
        /// method applies to durations.
        /// </summary>
        [XmlIgnore]
        public override double? TotalExecutionTime => CloneCalculator.SumForTime(Items.Select(r => r.TotalExecutionTime).ToArray());
        [XmlIgnore]
        public override double? ExecutionDays => CloneCalculator.SumForTime(Items.Select(r => r.ExecutionDays).ToArray());

        #endregion Time and Quantities

        #region Additionals

        /// <summary>
        /// Unit additional prices are null for the same reason as the unit direct prices.
        /// </summary>
        public override double? UnitAdditionalPrice => null;

        public override double? UnitAdditionalWorkPrice => null;

        public override double? UnitAdditionalMaterialPrice => null;

        public override double? UnitAdditionalMechanizationPrice => null;

        public override double? UnitAdditionalCustomResource01Price => null;

        public override double? UnitAdditionalCustomResource02Price => null;

        public override double? UnitAdditionalCustomResource03Price => null;

        public override double? UnitAdditionalCustomResource04Price => null;

        public override double? UnitAdditionalCustomResource05Price => null;

        public override double? UnitAdditionalOtherPrice => null;

        /// <summary>
        /// Additional totals are child sums built the same way as the direct totals.
        /// </summary>
        [XmlIgnore]
        public override double? AdditionalPrice => CloneCalculator.Sum(Items.Select(r => r.AdditionalPrice).ToArray());

        [XmlIgnore]
        public override double? AdditionalWorkPrice => CloneCalculator.Sum(Items.Select(r => r.AdditionalWorkPrice).ToArray());

        [XmlIgnore]
        public override double? AdditionalMaterialPrice => CloneCalculator.Sum(Items.Select(r => r.AdditionalMaterialPrice).ToArray());

        [XmlIgnore]
        public override double? AdditionalMechanizationPrice => CloneCalculator.Sum(Items.Select(r => r.AdditionalMechanizationPrice).ToArray());

        [XmlIgnore]
        public override double? AdditionalCustomResource01Price => CloneCalculator.Sum(Items.Select(r => r.AdditionalCustomResource01Price).ToArray());

        [XmlIgnore]
        public override double? AdditionalCustomResource02Price => CloneCalculator.Sum(Items.Select(r => r.AdditionalCustomResource02Price).ToArray());

        [XmlIgnore]
        public override double? AdditionalCustomResource03Price => CloneCalculator.Sum(Items.Select(r => r.AdditionalCustomResource03Price).ToArray());

        [XmlIgnore]
        public override double? AdditionalCustomResource04Price => CloneCalculator.Sum(Items.Select(r => r.AdditionalCustomResource04Price).ToArray());

        [XmlIgnore]
        public override double? AdditionalCustomResource05Price => CloneCalculator.Sum(Items.Select(r => r.AdditionalCustomResource05Price).ToArray());

        [XmlIgnore]
        public override double? AdditionalOtherPrice => CloneCalculator.Sum(Items.Select(r => r.AdditionalOtherPrice).ToArray());

        #endregion Additionals

        #region Profit

        /// <summary>
        /// Returns 0 when no rates are attached. Otherwise it applies the direct rate to the summed
        /// direct work price and the additional rate to the summed additional work price. Example:
        /// direct 1000 at 0.1 and additional 200 at 0.05 give 100 + 10 = 110. If either summed
        /// price is null, the lifted nullable arithmetic returns null, not 0.
        /// </summary>
        [XmlIgnore]
        public override double? WorkProfit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectWorkPrice * AdditionalValues.Profit.DirectWorkProfit) + (AdditionalWorkPrice * AdditionalValues.Profit.AdditionalWorkProfit);
            }
        }

        /// <summary>
        /// With the numbers above, this is (1000 + 200) + 110 = 1310. A null in any of the three
        /// terms makes the whole total null.
        /// </summary>
        [XmlIgnore]
        public override double? TotalWorkPrice => (DirectWorkPrice + AdditionalWorkPrice) + WorkProfit;

        /// <summary>
        /// Material, mechanization, the five custom resources and others below repeat the work
        /// pattern with their own pair of rates, including the 0 return when AdditionalValues or
        /// its Profit is missing.
        /// </summary>
        [XmlIgnore]
        public override double? MaterialProfit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectMaterialPrice * AdditionalValues.Profit.DirectMaterialProfit) + (AdditionalMaterialPrice * AdditionalValues.Profit.AdditionalMaterialProfit);
            }
        }

        [XmlIgnore]
        public override double? TotalMaterialPrice => (DirectMaterialPrice + AdditionalMaterialPrice) + MaterialProfit;

        [XmlIgnore]
        public override double? MechanizationProfit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectMechanizationPrice * AdditionalValues.Profit.DirectMechanizationProfit) + (AdditionalMechanizationPrice * AdditionalValues.Profit.AdditionalMechanizationProfit);
            }
        }

        [XmlIgnore]
        public override double? TotalMechanizationPrice => (DirectMechanizationPrice + AdditionalMechanizationPrice) + MechanizationProfit;

        /// <summary>
        /// Same pattern as WorkProfit, using the DirectCustomResource01Profit and
        /// AdditionalCustomResource01Profit rates.
        /// </summary>
        [XmlIgnore]
        public override double? CustomResource01Profit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectCustomResource01Price * AdditionalValues.Profit.DirectCustomResource01Profit) + (AdditionalCustomResource01Price * AdditionalValues.Profit.AdditionalCustomResource01Profit);
            }
        }

        /// <summary>
        /// Named without the Price suffix used by the other totals; as an override, the name must
        /// match the base declaration.
        /// </summary>
        [XmlIgnore]
        public override double? TotalCustomResource01 => (DirectCustomResource01Price + AdditionalCustomResource01Price) + CustomResource01Profit;

        [XmlIgnore]
        public override double? CustomResource02Profit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectCustomResource02Price * AdditionalValues.Profit.DirectCustomResource02Profit) + (AdditionalCustomResource02Price * AdditionalValues.Profit.AdditionalCustomResource02Profit);
            }
        }

        [XmlIgnore]
        public override double? TotalCustomResource02 => (DirectCustomResource02Price + AdditionalCustomResource02Price) + CustomResource02Profit;

        [XmlIgnore]
        public override double? CustomResource03Profit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectCustomResource03Price * AdditionalValues.Profit.DirectCustomResource03Profit) + (AdditionalCustomResource03Price * AdditionalValues.Profit.AdditionalCustomResource03Profit);
            }
        }

        [XmlIgnore]
        public override double? TotalCustomResource03 => (DirectCustomResource03Price + AdditionalCustomResource03Price) + CustomResource03Profit;

        [XmlIgnore]
        public override double? CustomResource04Profit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectCustomResource04Price * AdditionalValues.Profit.DirectCustomResource04Profit) + (AdditionalCustomResource04Price * AdditionalValues.Profit.AdditionalCustomResource04Profit);
            }
        }

        [XmlIgnore]
        public override double? TotalCustomResource04 => (DirectCustomResource04Price + AdditionalCustomResource04Price) + CustomResource04Profit;

        [XmlIgnore]
        public override double? CustomResource05Profit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectCustomResource05Price * AdditionalValues.Profit.DirectCustomResource05Profit) + (AdditionalCustomResource05Price * AdditionalValues.Profit.AdditionalCustomResource05Profit);
            }
        }

        [XmlIgnore]
        public override double? TotalCustomResource05 => (DirectCustomResource05Price + AdditionalCustomResource05Price) + CustomResource05Profit;

        /// <summary>
        /// Same pattern as WorkProfit, applied to the summed direct and additional other prices.
        /// </summary>
        [XmlIgnore]
        public override double? OthersProfit
        {
            get
            {
                if (AdditionalValues == null) return 0;
                if (AdditionalValues.Profit == null) return 0;
                return (DirectOtherPrice * AdditionalValues.Profit.DirectOtherProfit) + (AdditionalOtherPrice * AdditionalValues.Profit.AdditionalOtherProfit);
            }
        }

        [XmlIgnore]
        public override double? TotalOthersPrice => (DirectOtherPrice + AdditionalOtherPrice) + OthersProfit;

        #endregion Profit

        #region Unit Prices

        /// <summary>
        /// Unit price, unit profit and the unit price with profit rate all return null for a group.
        /// The setter of UnitPriceWithProfitRate drops assigned values, so editing it on this row
        /// has no effect.
        /// </summary>
        [XmlIgnore]
        public override double? UnitPrice => null;

        [XmlIgnore]
        public override double? UnitProfit => null;

        [XmlIgnore]
        public override double? UnitPriceWithProfitRate
        {
            get => null;
            set { }
        }

        #endregion Unit Prices

        #region Result over this row 

        /// <summary>
        /// These three are summed from the children's own values, not built from this row's
        /// per-category profits above. This row's AdditionalValues therefore has no effect on them.
        /// </summary>
        [XmlIgnore]
        public override double? TotalPrice => CloneCalculator.Sum(Items.Select(r => r.TotalPrice).ToArray());
        [XmlIgnore]
        public override double? Profit => CloneCalculator.Sum(Items.Select(r => r.Profit).ToArray());
        [XmlIgnore]
        public override double? TotalPriceWithProfit => CloneCalculator.Sum(Items.Select(r => r.TotalPriceWithProfit).ToArray());

        #endregion Result over this row 

        /// <summary>
        /// A public parameterless constructor is what XmlSerializer needs to create instances when
        /// reading.
        /// </summary>
        public CloneModel()
        {

        }



        /// <summary>
        /// Announces the stored properties, including Parent, then passes every computed value on
        /// to RaiseResults, so one call refreshes everything a view can bind to on this row.
        /// </summary>
        public override void RaiseAll()
        {
            OnPropertyChanged("Items");
            OnPropertyChanged("Parent");
            OnPropertyChanged("Path");
            OnPropertyChanged("Code");
            OnPropertyChanged("RowName");
            OnPropertyChanged("Flag");
            OnPropertyChanged("FlagMessage");
            RaiseResults();
        }

        /// <summary>
        /// Sends one batch of change notifications for PathCode and each summed total. Only the
        /// names in this list are refreshed, so a new computed property that views bind to must be
        /// added here.
        /// </summary>
        public override void RaiseResults()
        {
            OnPropertysChanged("PathCode", "TotalExecutionTime", "ExecutionDays", "DirectPrice", "DirectWorkPrice", "DirectMaterialPrice", "DirectMechanizationPrice", "DirectCustomResource01Price", "DirectCustomResource02Price", "DirectCustomResource03Price", "DirectCustomResource04Price", "DirectCustomResource05Price", "DirectOtherPrice", "AdditionalPrice", "AdditionalWorkPrice", "AdditionalMaterialPrice", "AdditionalMechanizationPrice", "AdditionalCustomResource01Price", "AdditionalCustomResource02Price", "AdditionalCustomResource03Price", "AdditionalCustomResource04Price", "AdditionalCustomResource05Price", "AdditionalOtherPrice", "Profit", "TotalPrice", "TotalPriceWithProfit",
                "WorkProfit", "TotalWorkPrice", "MaterialProfit", "TotalMaterialPrice", "MechanizationProfit", "TotalMechanizationPrice", "CustomResource01Profit", "TotalCustomResource01", "CustomResource02Profit", "TotalCustomResource02", "CustomResource03Profit", "TotalCustomResource03", "CustomResource04Profit", "TotalCustomResource04", "CustomResource05Profit", "TotalCustomResource05", "OthersProfit", "TotalOthersPrice");
        }

        /// <summary>
        /// Copies identity, flags, expansion state and notes. Path, AdditionalValues and
        /// NumerationModel are not copied, so the copy starts with an empty path and no rates or
        /// numeration until the caller assigns them.
        /// </summary>
        public override object Clone()
        {
            CloneModel clone = new CloneModel()
            {
                Code = Code,
                RowName = RowName,
                Flag = Flag,
                FlagMessage = FlagMessage,
                IsExpanded = IsExpanded,
                Notes = Notes,
                ExportNotes = ExportNotes
            };
            // Children are cloned one at a time and added to the copy's existing collection, so
            // the Items setter and its RaiseResults call are never invoked.
            for (int i = 0; i < Items.Count; i++)
            {
                // Each child is cloned through the CloneThis of its concrete type. A nested
                // CloneModel recurses, so the whole subtree is copied rather than shared. A child
                // that matches none of the four type checks is not copied.
                if (Items[i] is RowModel) clone.Items.Add(((RowModel)Items[i]).CloneThis());
                if (Items[i] is FlatRowModel) clone.Items.Add(((FlatRowModel)Items[i]).CloneThis());
                if (Items[i] is EmptyRowModel) clone.Items.Add(((EmptyRowModel)Items[i]).CloneThis());
                if (Items[i] is CloneModel) clone.Items.Add(((CloneModel)Items[i]).CloneThis());
            }


            return clone;
        }

        /// <summary>
        /// Typed wrapper over Clone, so callers and the recursion above get a CloneModel without
        /// casting.
        /// </summary>
        public CloneModel CloneThis()
        {
            return (CloneModel)Clone();
        }
    }
}
