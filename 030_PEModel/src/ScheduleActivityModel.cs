/*
 * Holds one schedule row: either a leaf activity with quantity, labour and machine norms, crew and
 * price, or a branch that groups child rows in Items. Setters store input values, and any change
 * that moves a result calls RaiseResults, so bound views re-read every derived and display
 * property. Duration comes from the input values according to DurationSource; the working span is
 * that duration plus valid split gaps, cut into segments and then into 1-based schedule day
 * ranges. Early and late starts, floats, day numbers and progress values are not computed here; an
 * outside scheduler assigns them, and they are not serialized. Clone makes a deep copy and
 * ContentEquals compares the persisted content, both recursing into child rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using PECore;

namespace PEModel {
    [Serializable]
    public class ScheduleActivityModel : ModelBase {
        /// <summary>
        /// Filled lazily by the Guid getter, so an activity gets an identity the first time
        /// anything reads it.
        /// </summary>
        string guid;
        string rowGuid;
        bool isCustom;
        bool isBranch;
        bool isExpanded = true;
        string parentRowGuid;
        string code;
        string activityName;
        string nameOverride;
        string rowDimension;
        /// <summary>
        /// Quantity is the source value and quantityOverride is a user edit on top of it;
        /// EffectiveQuantity prefers the override.
        /// </summary>
        double? quantity;
        double? quantityOverride;
        double laborNormHours;
        double mechanizationNormShifts;
        double unitPrice;
        double percentComplete;
        int workers;
        DurationSourceType durationSource;
        /// <summary>
        /// Read only when durationSource is Manual; null or negative then falls back to one day.
        /// </summary>
        double? manualDurationDays;
        /// <summary>
        /// Default row height, used until a view assigns another value.
        /// </summary>
        double rowHeightHint = 26;
        ObservableCollection<string> predecessors;
        ObservableCollection<ScheduleActivityModel> items;
        ObservableCollection<ScheduleLinkModel> links;
        ObservableCollection<MachineAllocationModel> machineAllocations;
        ObservableCollection<MaterialAllocationModel> materialAllocations;
        ObservableCollection<ScheduleSplitModel> splits;
        int number;
        /// <summary>
        /// Scheduling results from here down are assigned from outside and are all behind XmlIgnore
        /// properties, so they are never persisted.
        /// </summary>
        double earlyStart;
        double lateStart;
        double totalFloat;
        bool isCritical;
        /// <summary>
        /// Schedule day numbers are 1-based; zero or less means the row has not been scheduled, and
        /// the display properties turn that into null.
        /// </summary>
        int startDayNumber;
        int finishDayNumber;
        double executedPercent;
        double executedValue;
        double plannedPercent;
        double plannedValue;
        double? actedQuantity;
        double actedValue;
        double actedPercent;
        double? delayDays;
        double? progressEndOffset;
        double freeFloat;
        int lateStartDayNumber;
        int lateFinishDayNumber;

        /// <summary>
        /// This model reports that its edits do not invalidate calculations, so it leaves that to
        /// its own RaiseResults notifications.
        /// </summary>
        protected override bool InvalidatesCalculations {
            get { return false; }
        }
        public string Guid {
            // Reading an empty Guid creates and stores one, so even a getter call changes state,
            // and every later read returns the same value.
            get {
                if(string.IsNullOrEmpty(guid))
                    guid = System.Guid.NewGuid().ToString();
                return guid;
            }
            set {
                SetProperty(ref guid, value, "Guid");
            }
        }
        public string RowGuid {
            get {
                return rowGuid;
            }
            set {
                SetProperty(ref rowGuid, value, "RowGuid");
            }
        }
        public bool IsCustom {
            get {
                return isCustom;
            }
            set {
                SetProperty(ref isCustom, value, "IsCustom");
            }
        }
        public bool IsBranch {
            get {
                return isBranch;
            }
            set {
                SetProperty(ref isBranch, value, "IsBranch");
            }
        }
        public bool IsExpanded {
            get {
                return isExpanded;
            }
            set {
                SetProperty(ref isExpanded, value, "IsExpanded");
            }
        }
        public string ParentRowGuid {
            get {
                return parentRowGuid;
            }
            set {
                SetProperty(ref parentRowGuid, value, "ParentRowGuid");
            }
        }
        public ObservableCollection<ScheduleActivityModel> Items {
            get {
                return items;
            }
            set {
                SetProperty(ref items, value, "Items");
            }
        }
        /// <summary>
        /// Not serialized; Clone sets it for copied children, and other code must restore it after
        /// a load.
        /// </summary>
        [XmlIgnore]
        public ScheduleActivityModel Parent { get; set; }
        public string Code {
            get {
                return code;
            }
            set {
                SetProperty(ref code, value, "Code");
            }
        }
        public string ActivityName {
            get {
                return activityName;
            }
            set {
                // EditableName is derived from this value and NameOverride, so its change is
                // raised too.
                SetProperty(ref activityName, value, () => {
                    OnPropertyChanged("EditableName");
                }, "ActivityName");
            }
        }
        public string NameOverride {
            get {
                return nameOverride;
            }
            set {
                SetProperty(ref nameOverride, value, () => {
                    OnPropertyChanged("EditableName");
                }, "NameOverride");
            }
        }
        public string RowDimension {
            get {
                return rowDimension;
            }
            set {
                SetProperty(ref rowDimension, value, "RowDimension");
            }
        }
        public double? Quantity {
            get {
                return quantity;
            }
            set {
                // SetProperty returns true only on a real change, so RaiseResults runs only when
                // the value moves.
                if(SetProperty(ref quantity, value, "Quantity"))
                    RaiseResults();
            }
        }
        public double? QuantityOverride {
            get {
                return quantityOverride;
            }
            set {
                if(SetProperty(ref quantityOverride, value, "QuantityOverride"))
                    RaiseResults();
            }
        }
        public double LaborNormHours {
            get {
                return laborNormHours;
            }
            set {
                // The value >= 0 condition guards this setter against negative norms, and
                // RaiseResults is passed as the change callback.
                SetPropertyIf(value >= 0, ref laborNormHours, value, "LaborNormHours", RaiseResults);
            }
        }
        public double MechanizationNormShifts {
            get {
                return mechanizationNormShifts;
            }
            set {
                SetPropertyIf(value >= 0, ref mechanizationNormShifts, value, "MechanizationNormShifts", RaiseResults);
            }
        }
        public double UnitPrice {
            get {
                return unitPrice;
            }
            set {
                if(SetProperty(ref unitPrice, value, "UnitPrice"))
                    RaiseResults();
            }
        }
        public int Workers {
            get {
                return workers;
            }
            set {
                // The same non-negative condition applies to the crew size, because duration
                // divides labour hours by it.
                SetPropertyIf(value >= 0, ref workers, value, "Workers", RaiseResults);
            }
        }
        public DurationSourceType DurationSource {
            get {
                return durationSource;
            }
            set {
                if(SetProperty(ref durationSource, value, "DurationSource"))
                    RaiseResults();
            }
        }
        public double? ManualDurationDays {
            get {
                return manualDurationDays;
            }
            set {
                if(SetProperty(ref manualDurationDays, value, "ManualDurationDays"))
                    RaiseResults();
            }
        }
        public ObservableCollection<string> Predecessors {
            get {
                return predecessors;
            }
            set {
                SetProperty(ref predecessors, value, "Predecessors");
            }
        }
        public ObservableCollection<ScheduleSplitModel> Splits {
            get { return splits; }
            // A null assignment is replaced by an empty collection, so ValidSplits and Clone can
            // rely on Splits existing after this setter.
            set { SetProperty(ref splits, value ?? new ObservableCollection<ScheduleSplitModel>(), "Splits"); }
        }

        public ObservableCollection<ScheduleLinkModel> Links {
            get {
                return links;
            }
            set {
                SetProperty(ref links, value, "Links");
            }
        }
        public ObservableCollection<MachineAllocationModel> MachineAllocations {
            get {
                return machineAllocations;
            }
            set {
                // Changing the allocation collection changes MechanizationDurationDays, hence the
                // results refresh; edits inside the collection do not pass through here.
                if(SetProperty(ref machineAllocations, value, "MachineAllocations"))
                    RaiseResults();
            }
        }
        public ObservableCollection<MaterialAllocationModel> MaterialAllocations {
            get {
                return materialAllocations;
            }
            set {
                SetProperty(ref materialAllocations, value, "MaterialAllocations");
            }
        }

        [XmlIgnore]
        public string EditableName {
            // An empty override counts as none, so the source name shows through.
            get { return string.IsNullOrEmpty(NameOverride) ? ActivityName : NameOverride; }
            set {
                // Custom and branch rows own their name outright and change it directly; other
                // rows keep the source name and store only a difference.
                if(IsCustom || IsBranch) {
                    ActivityName = value;
                    return;
                }
                // Typing back the source name clears the override to null. For example, with
                // ActivityName "Excavation", entering "Excavation" stores null, while "Excavation
                // A" stores the override.
                NameOverride = value == ActivityName ? null : value;
            }
        }
        [XmlIgnore]
        public double? EditableQuantity {
            get { return QuantityOverride ?? Quantity; }
            set {
                // Custom rows edit Quantity itself; on other rows, entering a value equal to
                // Quantity drops the override instead of storing a duplicate.
                if(IsCustom) {
                    Quantity = value;
                    return;
                }
                QuantityOverride = value == Quantity ? null : value;
            }
        }
        [XmlIgnore]
        public double EffectiveQuantity => QuantityOverride ?? Quantity ?? 0;
        [XmlIgnore]
        public double WorkQuantity {
            // Negative quantities still stand for work, so -12 gives 12 units for the labour and
            // machine totals.
            get { return Math.Abs(EffectiveQuantity); }
        }
        [XmlIgnore]
        public int Number {
            get {
                return number;
            }
            set {
                SetProperty(ref number, value, "Number");
            }
        }
        [XmlIgnore]
        public SchedulingModel Owner { get; set; }
        [XmlIgnore]
        public bool ShowsAsCustom => IsCustom && (Owner == null || !Owner.IsStandalone);
        [XmlIgnore]
        public double TotalLaborHours {
            get { return LaborNormHours * WorkQuantity; }
        }
        [XmlIgnore]
        public double TotalMechanizationHours {
            // Norm shifts are turned into hours at 8 hours per shift: 0.5 shifts per unit over 10
            // units gives 0.5 * 8 * 10 = 40 hours.
            get { return MechanizationNormShifts * SchedulingCalculator.HoursPerDay * WorkQuantity; }
        }

        public double PercentComplete {
            get { return percentComplete; }
            set {
                // Clamped to 0..100 first, so 150 becomes 100 and -5 becomes 0.
                double percent = Math.Max(0, Math.Min(100, value));
                // A milestone is either not started or done: any positive value, such as 30, snaps
                // to 100.
                if(IsMilestone)
                    percent = percent > 0 ? 100 : 0;
                if(SetProperty(ref percentComplete, percent, "PercentComplete"))
                    RaiseResults();
            }
        }
        [XmlIgnore]
        public bool IsEmptyTask {
            get {
                // Branches and milestones never count as empty, whatever their values.
                if(IsBranch || IsMilestone)
                    return false;
                // Any labour, machine hours, crew or value makes the task non-empty; a negative
                // value still counts because it tests TotalValue != 0.
                if(TotalLaborHours > 0 || TotalMechanizationHours > 0 || Workers > 0 || TotalValue != 0)
                    return false;
                // An allocation with a machine count or a norm also marks the task as having
                // content, even when quantity is zero.
                foreach(var item in MachineAllocations) {
                    if(item.Count > 0 || item.Norm > 0)
                        return false;
                }
                return true;
            }
        }
        [XmlIgnore]
        public double TotalValue {
            get {
                // A branch has no price of its own; it sums its children recursively, so a nested
                // branch adds up its whole subtree.
                if(IsBranch) {
                    double value = 0;
                    foreach(var item in Items)
                        value += item.TotalValue;
                    return value;
                }
                // Uses the absolute price times WorkQuantity, so a quantity override counts here as
                // it does in the labour and machine totals, then rounds at the default level. For
                // example, a price of 12.5 and a quantity of -4 give 50.
                return MathHelper.Round(Math.Abs(UnitPrice) * WorkQuantity, CalculationRoundingLavelType.Lavel1);
            }
        }
        [XmlIgnore]
        public double? ValueDisplay => Math.Round(TotalValue, 2);
        [XmlIgnore]
        public double ExecutedPercent {
            get { return executedPercent; }
            set { SetProperty(ref executedPercent, value, "ExecutedPercent"); }
        }
        [XmlIgnore]
        public double ExecutedValue {
            get { return executedValue; }
            set { SetProperty(ref executedValue, value, "ExecutedValue"); }
        }
        [XmlIgnore]
        public double PlannedPercent {
            get { return plannedPercent; }
            set { SetProperty(ref plannedPercent, value, "PlannedPercent"); }
        }
        [XmlIgnore]
        public double PlannedValue {
            get { return plannedValue; }
            set { SetProperty(ref plannedValue, value, "PlannedValue"); }
        }
        [XmlIgnore]
        public double? ActedQuantity {
            get { return actedQuantity; }
            set { SetProperty(ref actedQuantity, value, "ActedQuantity"); }
        }
        [XmlIgnore]
        public double ActedValue {
            get { return actedValue; }
            set { SetProperty(ref actedValue, value, "ActedValue"); }
        }
        [XmlIgnore]
        public double ActedPercent {
            get { return actedPercent; }
            set { SetProperty(ref actedPercent, value, "ActedPercent"); }
        }
        [XmlIgnore]
        public double? DelayDays {
            get { return delayDays; }
            set { SetProperty(ref delayDays, value, "DelayDays"); }
        }
        [XmlIgnore]
        public double? ProgressEndOffset {
            get { return progressEndOffset; }
            set { SetProperty(ref progressEndOffset, value, "ProgressEndOffset"); }
        }
        [XmlIgnore]
        public double ExecutedPercentDisplay {
            get { return Math.Round(ExecutedPercent, 2); }
            // Branches show progress that is set from outside, so edits on them are ignored.
            set {
                if(IsBranch)
                    return;
                // Goes through PercentComplete so the 0..100 clamp and milestone snap apply, then
                // copies that result. Entering 120 leaves 100 in both fields.
                PercentComplete = value;
                ExecutedPercent = PercentComplete;
                OnPropertysChanged(new string[] { "ExecutedPercentDisplay" });
            }
        }
        [XmlIgnore]
        public double RemainingExecutionValue => TotalValue - ExecutedValue;
        [XmlIgnore]
        public double ScheduleVariancePercent => ExecutedPercent - PlannedPercent;
        [XmlIgnore]
        public double RemainingActingValue => TotalValue - ActedValue;
        [XmlIgnore]
        public double ExecutedNotActedValue => ExecutedValue - ActedValue;

        [XmlIgnore]
        public double LaborDurationDays {
            // The crew size is passed as the divisor for total labour hours; how zero workers is
            // handled is decided by SchedulingCalculator.
            get { return SchedulingCalculator.CalculateDurationDays(TotalLaborHours, Workers); }
        }
        [XmlIgnore]
        public double MechanizationDurationDays {
            get {
                // With machine allocations, duration comes from each machine over the work
                // quantity; with none, all mechanization hours are run on a single machine.
                if(MachineAllocations != null && MachineAllocations.Count > 0)
                    return SchedulingCalculator.CalculateMechanizationDays(MachineAllocations, WorkQuantity);
                return SchedulingCalculator.CalculateDurationDays(TotalMechanizationHours, 1);
            }
        }
        [XmlIgnore]
        public double ProposedDurationDays {
            // The longer of the two, since the activity cannot finish before both labour and
            // machines are done.
            get { return Math.Max(LaborDurationDays, MechanizationDurationDays); }
        }
        [XmlIgnore]
        public double DurationDays {
            get {
                // Only the Manual source can yield zero days; every other branch keeps at least
                // one day, so milestones arise only from a manual zero.
                switch(DurationSource) {
                    case DurationSourceType.Labor:
                        return Math.Max(LaborDurationDays, 1);
                    case DurationSourceType.Mechanization:
                        return Math.Max(MechanizationDurationDays, 1);
                    case DurationSourceType.Manual:
                        // Manual values may be fractional, such as 2.5, and 0 is kept; null or
                        // negative fall back to one day.
                        return ManualDurationDays != null && ManualDurationDays.Value >= 0 ? ManualDurationDays.Value : 1;
                    default:
                        // The default case also covers any source value not listed, using the
                        // longer of the labour and machine durations.
                        return Math.Max(ProposedDurationDays, 1);
                }
            }
        }
        [XmlIgnore]
        public double EarlyStart {
            get {
                return earlyStart;
            }
            set {
                if(SetProperty(ref earlyStart, value, "EarlyStart"))
                    RaiseResults();
            }
        }
        [XmlIgnore]
        public double EarlyFinish {
            // Finishes after the span, not the bare duration, so split gaps push the finish later.
            get { return EarlyStart + SpanDays; }
        }
        [XmlIgnore]
        public bool IsMilestone {
            // A branch is never a milestone even when its DurationDays comes out as zero.
            get { return !IsBranch && DurationDays == 0.0; }
        }

        [XmlIgnore]
        public double GapDays {
            get {
                // Gap is summed as an integer, so gaps add whole days to the span.
                int total = 0;
                foreach(var split in ValidSplits()) total += split.Gap;
                return total;
            }
        }

        [XmlIgnore]
        public double SpanDays {
            get { return DurationDays + GapDays; }
        }
        [XmlIgnore]
        public bool HasSplits {
            // A split counts only when at least one split passes ValidSplits with a positive gap.
            get { return !IsBranch && GapDays > 0; }
        }

        public List<ScheduleSplitModel> ValidSplits() {
            var result = new List<ScheduleSplitModel>();
            // Branches never split; their span comes from their children.
            if(IsBranch || Splits == null || Splits.Count == 0)
                return result;
            // A split point must fall strictly inside the duration to cut it into two non-empty
            // parts.
            double start = DurationDays;
            foreach(var split in Splits) {
                // Splits at or before the start, at or past the end, or with no gap are dropped
                // silently.
                if(split.After <= 0 || split.After >= start || split.Gap <= 0)
                    continue;
                // Two splits at the same point become one whose gap is the sum. With a duration of
                // 10, splits (3,2), (3,1), (12,4) and (6,0) leave only (3,3).
                var existing = result.Find(item => item.After == split.After);
                if(existing != null) {
                    existing.Gap += split.Gap;
                    continue;
                }
                // Copies are returned, so merging gaps never changes the stored Splits.
                result.Add(new ScheduleSplitModel { After = split.After, Gap = split.Gap });
            }
            // Sorted by split point because GetSegments walks the splits in order and builds
            // cumulative offsets.
            result.Sort((a, b) => a.After.CompareTo(b.After));
            return result;
        }

        public List<ScheduleSegment> GetSegments() {
            var result = new List<ScheduleSegment>();
            // Segment positions are offsets from the activity start in fractional days, and the
            // last one ends at SpanDays.
            double durationDays = DurationDays;
            double previousEnd = 0;
            double position = 0;
            foreach(var split in ValidSplits()) {
                // Each segment starts where the previous piece of work stopped plus all gaps so
                // far. With a duration of 10 and splits (3,2) and (6,1), the segments are (0,3),
                // (5,3) and (9,4), ending at 13.
                result.Add(new ScheduleSegment {
                    Start = position + previousEnd,
                    Length = split.After - previousEnd
                });
                position += split.Gap;
                previousEnd = split.After;
            }
            // The closing segment always exists: with no valid splits it is the whole duration,
            // and for a milestone its length is zero.
            result.Add(new ScheduleSegment {
                Start = position + previousEnd,
                Length = durationDays - previousEnd
            });
            return result;
        }

        public List<ScheduleDayRange> GetSegmentDayRanges() {
            var result = new List<ScheduleDayRange>();
            // An empty list means no working days: branches, milestones and rows not yet given a
            // start day are skipped.
            if(IsBranch || IsMilestone || StartDayNumber <= 0)
                return result;
            foreach(var segment in GetSegments()) {
                // Zero-length pieces take no calendar day.
                if(segment.Length <= 0)
                    continue;
                // The small epsilon stops a start such as 4.9999999 from flooring down a whole
                // day.
                int offset = (int)Math.Floor(segment.Start + 1e-9);
                int first = StartDayNumber + offset;
                // The last day comes from the ceiling of the segment finish, but it is never
                // before the first day. With StartDayNumber 10 and a segment at 5 with length 3
                // and a ceiling finish of 8, the days are 15 through 17.
                int last = StartDayNumber + Math.Max(SchedulingCalculator.CeilingDays(segment.Finish), offset + 1) - 1;
                result.Add(new ScheduleDayRange {
                    First = first,
                    Last = Math.Max(last, first),
                    Length = segment.Length
                });
            }
            return result;
        }

        /// <summary>
        /// The day argument is 0-based while ranges are 1-based, hence day + 1.
        /// </summary>
        public bool IsWorkingOnDay(int day) {
            foreach(var segment in GetSegmentDayRanges())
                if(day + 1 >= segment.First && day + 1 <= segment.Last)
                    return true;
            return false;
        }
        public List<int> GetWorkingDays(int totalDays) {
            var result = new List<int>();
            foreach(var segment in GetSegmentDayRanges()) {
                // Days are clipped to 1..totalDays and returned as 0-based indexes. With a range
                // of 15..17 and totalDays 16, the result is 14 and 15.
                for(int day = Math.Max(segment.First, 1); day <= Math.Min(segment.Last, totalDays); day++)
                    result.Add(day - 1);
            }
            return result;
        }
        [XmlIgnore]
        public double LateStart {
            get {
                return lateStart;
            }
            set {
                if(SetProperty(ref lateStart, value, "LateStart"))
                    RaiseResults();
            }
        }
        [XmlIgnore]
        public double LateFinish {
            // Uses the same span as EarlyFinish, so total float equals LateStart minus EarlyStart
            // whatever the gaps are.
            get { return LateStart + SpanDays; }
        }
        [XmlIgnore]
        public double TotalFloat {
            get {
                return totalFloat;
            }
            set {
                SetProperty(ref totalFloat, value, "TotalFloat");
            }
        }
        [XmlIgnore]
        public double FreeFloat {
            get { return freeFloat; }
            set { SetProperty(ref freeFloat, value, "FreeFloat"); }
        }
        [XmlIgnore]
        public int LateStartDayNumber {
            get {
                return lateStartDayNumber;
            }
            set {
                SetProperty(ref lateStartDayNumber, value, "LateStartDayNumber");
            }
        }
        [XmlIgnore]
        public int LateFinishDayNumber {
            get {
                return lateFinishDayNumber;
            }
            set {
                SetProperty(ref lateFinishDayNumber, value, "LateFinishDayNumber");
            }
        }
        [XmlIgnore]
        public bool IsCritical {
            get {
                return isCritical;
            }
            set {
                SetProperty(ref isCritical, value, "IsCritical");
            }
        }
        [XmlIgnore]
        public int StartDayNumber {
            get {
                return startDayNumber;
            }
            set {
                SetProperty(ref startDayNumber, value, "StartDayNumber");
            }
        }
        [XmlIgnore]
        public int FinishDayNumber {
            get {
                return finishDayNumber;
            }
            set {
                SetProperty(ref finishDayNumber, value, "FinishDayNumber");
            }
        }
        [XmlIgnore]
        public int? StartDayDisplay => StartDayNumber > 0 ? StartDayNumber : default(int?);
        [XmlIgnore]
        public int? FinishDayDisplay => FinishDayNumber > 0 ? FinishDayNumber : default(int?);
        [XmlIgnore]
        public double RowHeightHint {
            get { return rowHeightHint; }
            set { SetProperty(ref rowHeightHint, value, "RowHeightHint"); }
        }
        [XmlIgnore]
        public double? LaborNormDisplay {
            get { return IsBranch ? null : (double?)LaborNormHours; }
            set {
                // Only custom leaf rows accept norm edits; on other rows the value comes from the
                // source data and the edit is dropped.
                if(IsBranch || !IsCustom)
                    return;
                // Null and negative input both become 0.
                LaborNormHours = Math.Max(0, value ?? 0);
                OnPropertyChanged("LaborNormDisplay");
            }
        }
        [XmlIgnore]
        public double? EditableUnitPrice {
            get { return IsBranch ? null : (double?)UnitPrice; }
            set {
                if(IsBranch || !IsCustom)
                    return;
                // Same rule as LaborNormDisplay: custom leaf rows only, clamped at 0.
                UnitPrice = Math.Max(0, value ?? 0);
                OnPropertyChanged("EditableUnitPrice");
            }
        }
        [XmlIgnore]
        public double? LaborHoursDisplay => IsBranch ? null : (double?)MathHelper.RoundTo4Digits(TotalLaborHours);
        /// <summary>
        /// Man-days assume 8 hours per day, the same factor used for machine shifts.
        /// </summary>
        [XmlIgnore]
        public double? LaborManDaysDisplay => IsBranch ? null : (double?)MathHelper.RoundTo4Digits(TotalLaborHours / SchedulingCalculator.HoursPerDay);
        [XmlIgnore]
        public double? LaborDurationDisplay => IsBranch ? null : (double?)LaborDurationDays;
        [XmlIgnore]
        public double? MechanizationDurationDisplay => IsBranch ? null : (double?)MechanizationDurationDays;
        [XmlIgnore]
        public double? DurationDisplay {
            get {
                // For a branch, the inclusive day count between its scheduled days: start 3 and
                // finish 7 give 5; unscheduled branches show nothing.
                if(IsBranch)
                    return StartDayNumber > 0 ? FinishDayNumber - StartDayNumber + 1 : default(double?);
                return DurationDays;
            }
            set {
                // Null, negative and branch edits are ignored, so clearing the cell never removes
                // a duration.
                if(IsBranch || value == null || value.Value < 0)
                    return;
                // Entering a duration in the grid fixes it: the value is stored and the source
                // switches to Manual, and 0 turns the row into a milestone.
                ManualDurationDays = value.Value;
                DurationSource = DurationSourceType.Manual;
            }
        }
        [XmlIgnore]
        public double? FloatDisplay => IsBranch ? null : (double?)TotalFloat;
        [XmlIgnore]
        public double? FreeFloatDisplay => IsBranch ? null : (double?)FreeFloat;
        /// <summary>
        /// Calendar dates need the owner schedule to map a day number; with no owner or no start
        /// day they show nothing.
        /// </summary>
        [XmlIgnore]
        public DateTime? StartDateDisplay => Owner == null || StartDayNumber <= 0 ? default(DateTime?) : SchedulingCalculator.DateOfScheduleDay(Owner, StartDayNumber);
        [XmlIgnore]
        public DateTime? FinishDateDisplay => Owner == null || FinishDayNumber <= 0 ? default(DateTime?) : SchedulingCalculator.DateOfScheduleDay(Owner, FinishDayNumber);
        [XmlIgnore]
        public int? LateStartDayDisplay => IsBranch || LateStartDayNumber <= 0 ? default(int?) : LateStartDayNumber;
        [XmlIgnore]
        public int? LateFinishDayDisplay => IsBranch || LateFinishDayNumber <= 0 ? default(int?) : LateFinishDayNumber;
        [XmlIgnore]
        public DateTime? LateStartDateDisplay => Owner == null || IsBranch || LateStartDayNumber <= 0 ? default(DateTime?) : SchedulingCalculator.DateOfScheduleDay(Owner, LateStartDayNumber);
        [XmlIgnore]
        public DateTime? LateFinishDateDisplay => Owner == null || IsBranch || LateFinishDayNumber <= 0 ? default(DateTime?) : SchedulingCalculator.DateOfScheduleDay(Owner, LateFinishDayNumber);
        [XmlIgnore]
        public string MachinesText {
            get {
                if(IsBranch || MachineAllocations == null || MachineAllocations.Count == 0)
                    return string.Empty;
                var parts = new List<string>();
                foreach(var item in MachineAllocations)
                    parts.Add(item.Count > 0 ? string.Format("{0}[{1}]", item.Name, item.Count) : item.Name);
                return string.Join("; ", parts);
            }
            set {
                if(IsBranch)
                    return;
                // Parsing and replacing the allocations is done by SchedulingCalculator;
                // afterwards both the text and all results are re-raised because durations depend
                // on the allocations.
                SchedulingCalculator.ParseMachines(this, value);
                OnPropertysChanged(new string[] { "MachinesText" });
                RaiseResults();
            }
        }
        [XmlIgnore]
        public string MachineNormsText {
            get {
                if(IsBranch || MachineAllocations == null || MachineAllocations.Count == 0)
                    return string.Empty;
                var parts = new List<string>();
                foreach(var item in MachineAllocations)
                    parts.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1:0.0000}", item.Name, item.Norm));
                return string.Join(Environment.NewLine, parts);
            }
        }
        [XmlIgnore]
        public int? WorkersDisplay {
            // A crew of 0 shows as a blank cell, and blanking the cell stores 0 again; negative
            // entries are ignored.
            get { return IsBranch || Workers == 0 ? default(int?) : Workers; }
            set {
                if(IsBranch || (value != null && value.Value < 0))
                    return;
                Workers = value ?? 0;
            }
        }
        [XmlIgnore]
        public string PredecessorsText {
            get {
                // Links name predecessors by Guid, so text can be built only when an owner can
                // resolve them; links to activities that are not found are skipped.
                if(Owner == null || Links == null || Links.Count == 0)
                    return string.Empty;
                var parts = new List<string>();
                foreach(var item in Links) {
                    var predecessor = Owner.FindActivity(item.PredecessorGuid);
                    if(predecessor != null)
                        parts.Add(SchedulingCalculator.FormatLink(predecessor.Number, item));
                }
                return string.Join(", ", parts);
            }
            set {
                if(Owner == null || IsBranch)
                    return;
                // Parsing needs the owner to turn typed numbers back into activities.
                var parsed = SchedulingCalculator.ParseLinks(this, Owner, value);
                // The existing collection is cleared and refilled rather than replaced, so
                // anything bound to Links keeps the same instance. The Predecessors string list is
                // not touched here.
                Links.Clear();
                foreach(var item in parsed)
                    Links.Add(item);
                OnPropertyChanged("PredecessorsText");
            }
        }
        public ScheduleActivityModel() {
            // Every collection starts empty, so a new activity can be enumerated, cloned and
            // compared without null checks.
            predecessors = new ObservableCollection<string>();
            links = new ObservableCollection<ScheduleLinkModel>();
            machineAllocations = new ObservableCollection<MachineAllocationModel>();
            materialAllocations = new ObservableCollection<MaterialAllocationModel>();
            splits = new ObservableCollection<ScheduleSplitModel>();
            items = new ObservableCollection<ScheduleActivityModel>();
        }
        public void RaiseResults() {
            // Lists every derived and display property so that a single input change refreshes the
            // whole row; a new computed property has to be added here or bound views will show
            // stale values.
            OnPropertysChanged(new string[] {
                "EditableName",
                "EditableQuantity",
                "TotalLaborHours",
                "TotalMechanizationHours",
                "LaborDurationDays",
                "MechanizationDurationDays",
                "ProposedDurationDays",
                "DurationDays",
                "SpanDays",
                "GapDays",
                "HasSplits",
                "IsMilestone",
                "EarlyStart",
                "EarlyFinish",
                "LateStart",
                "LateFinish",
                "TotalFloat",
                "IsCritical",
                "StartDayNumber",
                "FinishDayNumber",
                "StartDayDisplay",
                "FinishDayDisplay",
                "StartDateDisplay",
                "FinishDateDisplay",
                "LaborNormDisplay",
                "EditableUnitPrice",
                "ShowsAsCustom",
                "IsEmptyTask",
                "LaborHoursDisplay",
                "LaborManDaysDisplay",
                "TotalValue",
                "ValueDisplay",
                "ExecutedPercent",
                "ExecutedPercentDisplay",
                "ExecutedValue",
                "PlannedPercent",
                "PlannedValue",
                "ActedQuantity",
                "ActedValue",
                "ActedPercent",
                "RemainingExecutionValue",
                "ScheduleVariancePercent",
                "RemainingActingValue",
                "ExecutedNotActedValue",
                "DelayDays",
                "ProgressEndOffset",
                "LaborDurationDisplay",
                "MechanizationDurationDisplay",
                "DurationDisplay",
                "FloatDisplay",
                "FreeFloatDisplay",
                "LateStartDayDisplay",
                "LateFinishDayDisplay",
                "LateStartDateDisplay",
                "LateFinishDateDisplay",
                "WorkersDisplay",
                "MachinesText",
                "MachineNormsText",
                "PredecessorsText"
            });
        }
        public override object Clone() {
            // The initializer assigns through the setters in the written order, so the copy raises
            // notifications as it fills, and PercentComplete is clamped against the copy's state
            // at that point. The Guid is copied, so the copy keeps the same identity; scheduling
            // results, Owner, Parent and RowHeightHint are not copied.
            var result = new ScheduleActivityModel {
                Guid = Guid,
                RowGuid = RowGuid,
                IsCustom = IsCustom,
                IsBranch = IsBranch,
                IsExpanded = IsExpanded,
                ParentRowGuid = ParentRowGuid,
                Code = Code,
                ActivityName = ActivityName,
                NameOverride = NameOverride,
                RowDimension = RowDimension,
                Quantity = Quantity,
                QuantityOverride = QuantityOverride,
                LaborNormHours = LaborNormHours,
                MechanizationNormShifts = MechanizationNormShifts,
                UnitPrice = UnitPrice,
                PercentComplete = PercentComplete,
                Workers = Workers,
                DurationSource = DurationSource,
                ManualDurationDays = ManualDurationDays,
                Number = Number
            };
            // Each collection gets new element copies, so editing the copy never changes the
            // original.
            foreach(string item in Predecessors)
                result.Predecessors.Add(item);
            foreach(var item in Links)
                result.Links.Add(item.CloneThis());
            foreach(var item in MachineAllocations)
                result.MachineAllocations.Add(item.CloneThis());
            foreach(var item in MaterialAllocations)
                result.MaterialAllocations.Add(item.CloneThis());
            foreach(var item in Splits)
                result.Splits.Add(item.CloneThis());
            foreach(var item in Items) {
                var child = item.CloneThis();
                // Child copies point back to the new parent, not to the source, which keeps the
                // copied tree self-contained.
                child.Parent = result;
                result.Items.Add(child);
            }
            return result;
        }
        public ScheduleActivityModel CloneThis() {
            return (ScheduleActivityModel)Clone();
        }
        public bool ContentEquals(ScheduleActivityModel model) {
            // Compares only persisted input content; IsExpanded, Number, Predecessors and all
            // scheduling and progress results are ignored.
            if(model == null)
                return false;
            // Reading Guid on either side assigns a fresh value when it was empty, so two models
            // that both lacked one compare unequal.
            if(Guid != model.Guid ||
                RowGuid != model.RowGuid ||
                IsCustom != model.IsCustom ||
                IsBranch != model.IsBranch ||
                ParentRowGuid != model.ParentRowGuid ||
                Code != model.Code ||
                ActivityName != model.ActivityName ||
                NameOverride != model.NameOverride ||
                RowDimension != model.RowDimension ||
                Quantity != model.Quantity ||
                QuantityOverride != model.QuantityOverride ||
                LaborNormHours != model.LaborNormHours ||
                MechanizationNormShifts != model.MechanizationNormShifts ||
                UnitPrice != model.UnitPrice ||
                PercentComplete != model.PercentComplete ||
                Workers != model.Workers ||
                DurationSource != model.DurationSource ||
                ManualDurationDays != model.ManualDurationDays) {
                return false;
            }
            // Collections are compared by position, so the same links in a different order count
            // as a difference.
            if(Links.Count != model.Links.Count)
                return false;
            for(int i = 0; i < Links.Count; i++)
                if(!Links[i].ContentEquals(model.Links[i]))
                    return false;
            if(MachineAllocations.Count != model.MachineAllocations.Count)
                return false;
            for(int i = 0; i < MachineAllocations.Count; i++)
                if(!MachineAllocations[i].ContentEquals(model.MachineAllocations[i]))
                    return false;
            if(MaterialAllocations.Count != model.MaterialAllocations.Count)
                return false;
            for(int i = 0; i < MaterialAllocations.Count; i++)
                if(!MaterialAllocations[i].ContentEquals(model.MaterialAllocations[i]))
                    return false;
            if(Splits.Count != model.Splits.Count)
                return false;
            for(int i = 0; i < Splits.Count; i++)
                if(!Splits[i].ContentEquals(model.Splits[i]))
                    return false;
            if(Items.Count != model.Items.Count)
                return false;
            // Child rows are compared recursively, so any change deep in a branch's subtree makes
            // the branches differ.
            for(int i = 0; i < Items.Count; i++)
                if(!Items[i].ContentEquals(model.Items[i]))
                    return false;
            return true;
        }
    }
}
