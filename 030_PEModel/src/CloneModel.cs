/*
 * A grouping row in a cost estimate whose summed values are computed from its child rows, never
 * stored. Every summed property goes through CachedSum. CachedSum keeps one dictionary of results,
 * valid only for the global PECore.ModelBase.ChangeVersion it was built under. WatchItems hooks
 * the current Items collection so that adding or removing children calls MarkChanged, and
 * RaiseResults tells bindings to read the sums again. Clone copies the identity fields and
 * rebuilds the child list by cloning each child by its concrete type.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System;

namespace PEModel
{
    /// <summary>
    /// Per-unit values, quantity, dimension and analysis do not apply to a group, so those members
    /// are fixed at null or empty.
    /// </summary>
    [Serializable]
    public class CloneModel : RowBase
    {
        private string _path;
        private bool _isExpanded;
        private ObservableCollection<RowBase> items;
        private string code;
        private string rowName;
        private AdditionalValuesModel _additonalValues;
        private NumerationModel _numerationModel;
        private PECore.RowFlag flag;
        private string flagMessage;
        /// <summary>
        /// The cache fields are rebuilt at runtime, so they are kept out of binary serialization.
        /// Being private, XmlSerializer does not write them either.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, double?> _sums;
        /// <summary>
        /// -1 means no version has been captured yet. A null _sums already forces a rebuild on
        /// first use.
        /// </summary>
        [NonSerialized]
        private int _sumsVersion = -1;
        /// <summary>
        /// The collection whose CollectionChanged event currently carries this row's handler.
        /// WatchItems compares it by reference with items to tell when the list has been replaced.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<RowBase> _watchedItems;

        /// <summary>
        /// PathCode is derived from Path, so its change is raised here by hand. UpdatePaths runs
        /// after the new value is stored.
        /// </summary>
        public override string Path { get => _path; set { SetProperty(ref _path, value); UpdatePaths(); OnPropertyChanged(nameof(PathCode)); } }
        public override string PathCode => NumerationHelper.SafeConvertCode(Path, NumerationModel);
        public override bool IsExpanded { get => _isExpanded; set { SetProperty(ref _isExpanded, value); } }
        /// <summary>
        /// These attributes let XmlSerializer write and read the four concrete row types inside one
        /// Items array, including nested groups.
        /// </summary>
        [XmlArrayItem(typeof(RowModel))]
        [XmlArrayItem(typeof(CloneModel))]
        [XmlArrayItem(typeof(FlatRowModel))]
        [XmlArrayItem(typeof(EmptyRowModel))]
        public override ObservableCollection<RowBase> Items { get => items; set { SetProperty(ref items, value); RaiseResults(); } }
        public override string Code { get => code; set { SetProperty(ref code, value); } }
        public override string RowName { get => rowName; set { SetProperty(ref rowName, value); } }
        /// <summary>
        /// The setters discard any assigned value, so assignments from deserialization or bindings
        /// have no effect.
        /// </summary>
        public override string RowDimension { get => ""; set { } }
        public override double? Quantity { get => null; set { } }
        public override AnalysisModel RowAnalisys { get => null; set { } }
        public override PECore.RowFlag Flag { get => flag; set { SetProperty(ref flag, value); } }
        public override string FlagMessage { get => flagMessage; set { SetProperty(ref flagMessage, value); } }
        /// <summary>
        /// Neither this property nor NumerationModel is written by XmlSerializer. After loading
        /// they stay at whatever the code that builds the tree assigns.
        /// </summary>
        [XmlIgnore]
        public override AdditionalValuesModel AdditionalValues { get => _additonalValues; set { SetProperty(ref _additonalValues, value); RaiseResults(); } }
        [XmlIgnore]
        public override NumerationModel NumerationModel { get => _numerationModel; set { SetProperty(ref _numerationModel, value); OnPropertyChanged(nameof(PathCode)); RaiseResults(); } }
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
        /// <summary>
        /// Each summed property passes its own name as the cache key, plus a selector that reads
        /// the same property from each child. A child that is itself a CloneModel therefore sums
        /// its own children recursively.
        /// </summary>
        [XmlIgnore]
        public override double? DirectPrice => CachedSum(nameof(DirectPrice), r => r.DirectPrice);
        [XmlIgnore]
        public override double? DirectWorkPrice => CachedSum(nameof(DirectWorkPrice), r => r.DirectWorkPrice);
        [XmlIgnore]
        public override double? DirectMaterialPrice => CachedSum(nameof(DirectMaterialPrice), r => r.DirectMaterialPrice);
        [XmlIgnore]
        public override double? DirectMechanizationPrice => CachedSum(nameof(DirectMechanizationPrice), r => r.DirectMechanizationPrice);
        [XmlIgnore]
        public override double? DirectCustomResource01Price => CachedSum(nameof(DirectCustomResource01Price), r => r.DirectCustomResource01Price);
        [XmlIgnore]
        public override double? DirectCustomResource02Price => CachedSum(nameof(DirectCustomResource02Price), r => r.DirectCustomResource02Price);
        [XmlIgnore]
        public override double? DirectCustomResource03Price => CachedSum(nameof(DirectCustomResource03Price), r => r.DirectCustomResource03Price);
        [XmlIgnore]
        public override double? DirectCustomResource04Price => CachedSum(nameof(DirectCustomResource04Price), r => r.DirectCustomResource04Price);
        [XmlIgnore]
        public override double? DirectCustomResource05Price => CachedSum(nameof(DirectCustomResource05Price), r => r.DirectCustomResource05Price);
        [XmlIgnore]
        public override double? DirectOtherPrice => CachedSum(nameof(DirectOtherPrice), r => r.DirectOtherPrice);
        [XmlIgnore]
        public override double? UnitExecutionTime { get => null; set { } }
        [XmlIgnore]
        public override double? UnitsPer8h => null;
        /// <summary>
        /// Both time sums pass forTime true, so CloneCalculator.SumForTime is used instead of Sum.
        /// </summary>
        [XmlIgnore]
        public override double? TotalExecutionTime => CachedSum(nameof(TotalExecutionTime), r => r.TotalExecutionTime, true);
        [XmlIgnore]
        public override double? ExecutionDays => CachedSum(nameof(ExecutionDays), r => r.ExecutionDays, true);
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
        [XmlIgnore]
        public override double? AdditionalPrice => CachedSum(nameof(AdditionalPrice), r => r.AdditionalPrice);
        [XmlIgnore]
        public override double? AdditionalWorkPrice => CachedSum(nameof(AdditionalWorkPrice), r => r.AdditionalWorkPrice);
        [XmlIgnore]
        public override double? AdditionalMaterialPrice => CachedSum(nameof(AdditionalMaterialPrice), r => r.AdditionalMaterialPrice);
        [XmlIgnore]
        public override double? AdditionalMechanizationPrice => CachedSum(nameof(AdditionalMechanizationPrice), r => r.AdditionalMechanizationPrice);
        [XmlIgnore]
        public override double? AdditionalCustomResource01Price => CachedSum(nameof(AdditionalCustomResource01Price), r => r.AdditionalCustomResource01Price);
        [XmlIgnore]
        public override double? AdditionalCustomResource02Price => CachedSum(nameof(AdditionalCustomResource02Price), r => r.AdditionalCustomResource02Price);
        [XmlIgnore]
        public override double? AdditionalCustomResource03Price => CachedSum(nameof(AdditionalCustomResource03Price), r => r.AdditionalCustomResource03Price);
        [XmlIgnore]
        public override double? AdditionalCustomResource04Price => CachedSum(nameof(AdditionalCustomResource04Price), r => r.AdditionalCustomResource04Price);
        [XmlIgnore]
        public override double? AdditionalCustomResource05Price => CachedSum(nameof(AdditionalCustomResource05Price), r => r.AdditionalCustomResource05Price);
        [XmlIgnore]
        public override double? AdditionalOtherPrice => CachedSum(nameof(AdditionalOtherPrice), r => r.AdditionalOtherPrice);
        [XmlIgnore]
        public override double? WorkProfit => CachedSum(nameof(WorkProfit), r => r.WorkProfit);
        [XmlIgnore]
        public override double? TotalWorkPrice => CachedSum(nameof(TotalWorkPrice), r => r.TotalWorkPrice);
        [XmlIgnore]
        public override double? MaterialProfit => CachedSum(nameof(MaterialProfit), r => r.MaterialProfit);
        [XmlIgnore]
        public override double? TotalMaterialPrice => CachedSum(nameof(TotalMaterialPrice), r => r.TotalMaterialPrice);
        [XmlIgnore]
        public override double? MechanizationProfit => CachedSum(nameof(MechanizationProfit), r => r.MechanizationProfit);
        [XmlIgnore]
        public override double? TotalMechanizationPrice => CachedSum(nameof(TotalMechanizationPrice), r => r.TotalMechanizationPrice);
        [XmlIgnore]
        public override double? CustomResource01Profit => CachedSum(nameof(CustomResource01Profit), r => r.CustomResource01Profit);
        [XmlIgnore]
        public override double? TotalCustomResource01 => CachedSum(nameof(TotalCustomResource01), r => r.TotalCustomResource01);
        [XmlIgnore]
        public override double? CustomResource02Profit => CachedSum(nameof(CustomResource02Profit), r => r.CustomResource02Profit);
        [XmlIgnore]
        public override double? TotalCustomResource02 => CachedSum(nameof(TotalCustomResource02), r => r.TotalCustomResource02);
        [XmlIgnore]
        public override double? CustomResource03Profit => CachedSum(nameof(CustomResource03Profit), r => r.CustomResource03Profit);
        [XmlIgnore]
        public override double? TotalCustomResource03 => CachedSum(nameof(TotalCustomResource03), r => r.TotalCustomResource03);
        [XmlIgnore]
        public override double? CustomResource04Profit => CachedSum(nameof(CustomResource04Profit), r => r.CustomResource04Profit);
        [XmlIgnore]
        public override double? TotalCustomResource04 => CachedSum(nameof(TotalCustomResource04), r => r.TotalCustomResource04);
        [XmlIgnore]
        public override double? CustomResource05Profit => CachedSum(nameof(CustomResource05Profit), r => r.CustomResource05Profit);
        [XmlIgnore]
        public override double? TotalCustomResource05 => CachedSum(nameof(TotalCustomResource05), r => r.TotalCustomResource05);
        [XmlIgnore]
        public override double? OthersProfit => CachedSum(nameof(OthersProfit), r => r.OthersProfit);
        [XmlIgnore]
        public override double? TotalOthersPrice => CachedSum(nameof(TotalOthersPrice), r => r.TotalOthersPrice);

        [XmlIgnore]
        public override double? UnitPrice => null;
        [XmlIgnore]
        public override double? UnitProfit => null;
        [XmlIgnore]
        public override double? UnitPriceWithProfitRate { get => null; set { } }
        [XmlIgnore]
        public override double? TotalPrice => CachedSum(nameof(TotalPrice), r => r.TotalPrice);
        [XmlIgnore]
        public override double? Profit => CachedSum(nameof(Profit), r => r.Profit);
        [XmlIgnore]
        public override double? TotalPriceWithProfit => CachedSum(nameof(TotalPriceWithProfit), r => r.TotalPriceWithProfit);

        /// <summary>
        /// Returns the cached value for name if it was computed under the current ChangeVersion.
        /// Otherwise it collects the selected value from every child, nulls included, and sums
        /// them. The lock on this keeps two readers from rebuilding or writing _sums at the same
        /// time.
        /// </summary>
        private double? CachedSum(string name, Func<RowBase, double?> select, bool forTime = false)
        {
            lock (this)
            {
                // Hooks the list lazily. A newly assigned Items collection is only watched once
                // some sum is read.
                WatchItems();
                int version = PECore.ModelBase.ChangeVersion;
                // Any version change drops every cached name at once, not only the one requested.
                if (_sums == null || _sumsVersion != version)
                {
                    _sums = new Dictionary<string, double?>();
                    _sumsVersion = version;
                }
                if (_sums.TryGetValue(name, out double? sum)) return sum;
                // Materialising the values before summing means the children are each read once,
                // in list order.
                var plain = Items.Select(select).ToArray();
                sum = forTime ? CloneCalculator.SumForTime(plain) : CloneCalculator.Sum(plain);
                // Stores the result only if nothing changed while it was computed. Example:
                // version is 7 at the start and a child edit moves it to 8 during the Select. The
                // sum is returned but not cached. The next call sees 8 differ from 7 and rebuilds
                // the dictionary.
                if (PECore.ModelBase.ChangeVersion == version) _sums[name] = sum;
                return sum;
            }
        }
        /// <summary>
        /// The reference check makes the common case a single comparison. Unsubscribing from the
        /// previous list stops a replaced collection from still marking changes.
        /// </summary>
        private void WatchItems()
        {
            if (ReferenceEquals(_watchedItems, items)) return;
            if (_watchedItems != null) _watchedItems.CollectionChanged -= Items_CollectionChanged;
            _watchedItems = items;
            if (_watchedItems != null) _watchedItems.CollectionChanged += Items_CollectionChanged;
        }
        /// <summary>
        /// Static because it uses no instance state, so the same delegate is added and removed on
        /// every list. Any add, remove, move, replace or reset of the watched list calls
        /// MarkChanged. CachedSum then sees ChangeVersion differ from _sumsVersion and discards its
        /// cached sums.
        /// </summary>
        private static void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PECore.ModelBase.MarkChanged();
        }

        /// <summary>
        /// Raises the identity and structure properties, then delegates to RaiseResults for the
        /// derived values.
        /// </summary>
        public override void RaiseAll()
        {
            OnPropertyChanged(nameof(Items));
            OnPropertyChanged(nameof(Path));
            OnPropertyChanged(nameof(Code));
            OnPropertyChanged(nameof(RowName));
            OnPropertyChanged(nameof(Flag));
            OnPropertyChanged(nameof(FlagMessage));
            RaiseResults();
        }

        /// <summary>
        /// Raising these names makes bound views read the getters again. Each getter goes back
        /// through CachedSum and returns cached values unless ChangeVersion has moved.
        /// </summary>
        public override void RaiseResults()
        {
            OnPropertysChanged(nameof(PathCode),
                nameof(TotalExecutionTime), nameof(ExecutionDays),
                nameof(DirectPrice), nameof(DirectWorkPrice), nameof(DirectMaterialPrice), nameof(DirectMechanizationPrice), nameof(DirectCustomResource01Price),
                nameof(DirectCustomResource02Price), nameof(DirectCustomResource03Price), nameof(DirectCustomResource04Price), nameof(DirectCustomResource05Price),
                nameof(DirectOtherPrice),
                nameof(AdditionalPrice), nameof(AdditionalWorkPrice), nameof(AdditionalMaterialPrice), nameof(AdditionalMechanizationPrice), nameof(AdditionalCustomResource01Price),
                nameof(AdditionalCustomResource02Price), nameof(AdditionalCustomResource03Price), nameof(AdditionalCustomResource04Price), nameof(AdditionalCustomResource05Price),
                nameof(AdditionalOtherPrice),
                nameof(Profit),
                nameof(WorkProfit), nameof(TotalWorkPrice), nameof(MaterialProfit), nameof(TotalMaterialPrice), nameof(MechanizationProfit), nameof(TotalMechanizationPrice),
                nameof(CustomResource01Profit), nameof(TotalCustomResource01), nameof(CustomResource02Profit), nameof(TotalCustomResource02),
                nameof(CustomResource03Profit), nameof(TotalCustomResource03), nameof(CustomResource04Profit), nameof(TotalCustomResource04),
                nameof(CustomResource05Profit), nameof(TotalCustomResource05), nameof(OthersProfit), nameof(TotalOthersPrice),
                nameof(TotalPrice), nameof(TotalPriceWithProfit));
        }
        /// <summary>
        /// The clone keeps the same Guid as the source. It does not copy Path, NumerationModel or
        /// AdditionalValues. Items are added to the clone's own Items, so that list must already
        /// exist once the constructor has run.
        /// </summary>
        public override object Clone()
        {
            CloneModel clone = new CloneModel();
            clone.Guid = Guid;
            clone.Code = Code;
            clone.RowName = RowName;
            clone.Flag = Flag;
            clone.FlagMessage = FlagMessage;
            clone.IsExpanded = IsExpanded;
            clone.Notes = Notes;
            clone.ExportNotes = ExportNotes;
            // Children are cloned in order, so the copy has the same row sequence. A nested
            // CloneModel recurses through CloneThis and copies the whole subtree.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i] is RowModel)
                    clone.Items.Add(((RowModel)Items[i]).CloneThis());
                if (Items[i] is FlatRowModel)
                    clone.Items.Add(((FlatRowModel)Items[i]).CloneThis());
                if (Items[i] is EmptyRowModel)
                    clone.Items.Add(((EmptyRowModel)Items[i]).CloneThis());
                if (Items[i] is CloneModel)
                    clone.Items.Add(((CloneModel)Items[i]).CloneThis());
            }
            return clone;
        }
        /// <summary>
        /// Typed wrapper over Clone so callers, including the loop above for nested groups, get a
        /// CloneModel without casting.
        /// </summary>
        public CloneModel CloneThis()
        {
            return (CloneModel)Clone();
        }
    }
}
