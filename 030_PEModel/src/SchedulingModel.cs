/*
 * Holds one schedule as data: settings and the activity tree are saved, and the computed totals
 * and view state are XmlIgnore properties that the calculator fills and RaiseResults announces in
 * one batch. Three internal collections are scratch state kept on the instance between syncs; they
 * are not saved, cloned or compared. Traversal is a single preorder walk that FindActivity,
 * GetLeaves and HasUserData build on. Clone and ContentEquals cover only the saved part: Clone
 * also copies IsStandalone, and ContentEquals compares only dates, calendar and activities.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace PEModel
{
    /// <summary>
    /// A graph, a hierarchical construction schedule - a tree of activities (mirrors
    /// of the estimate rows and custom ones), relations, splits and the status date.
    /// All results (dates, totals) are calculated by the SchedulingCalculator
    /// and are not serialized.
    /// </summary>
    [Serializable]
    public class SchedulingModel : ModelBase
    {
        private ObservableCollection<ScheduleActivityModel> activities;
        private DateTime startDate;
        private ScheduleCalendarType calendarType;
        private DateTime? statusDate;
        /// <summary>
        /// Column states and bar styles are created at construction, so their counts are safe to
        /// read unless a setter assigns null.
        /// </summary>
        private ObservableCollection<ScheduleColumnStateModel> columnStates = new ObservableCollection<ScheduleColumnStateModel>();
        private ObservableCollection<ScheduleBarStyleModel> barStyles = new ObservableCollection<ScheduleBarStyleModel>();
        private ScheduleActivityModel selectedActivity;
        private bool isStandalone;

        /// <summary>
        /// Backing fields for the computed results; they stay at their defaults until the
        /// calculator sets them, and a fresh clone starts with them at zero.
        /// </summary>
        private double totalDurationDays;
        private int peakWorkers;
        private double totalLaborHours;
        private double totalValue;
        private double executedValue;
        private double executedPercent;
        private double plannedValue;
        private double plannedPercent;
        private double actedValue;
        private double actedPercent;
        private int statusDayNumber;
        private int actCount;
        private int delayedCount;
        private double maxDelayDays;
        private double statusOffset;

        // Detached mirrors, remembered between syncs.
        internal Dictionary<string, ScheduleActivityModel> DetachedMirrors = new Dictionary<string, ScheduleActivityModel>();

        // Standalone mirrors (no guid), custom branches and milestones that have lost their parent subtree.
        internal Dictionary<string, ScheduleDetachedPlacement> OrphanedCustoms = new Dictionary<string, ScheduleDetachedPlacement>();

        // Relations with a predecessor outside the sub-schedule, kept and written back
        // after the data moves to the source schedule.
        internal List<KeyValuePair<string, ScheduleLinkModel>> DetachedLinks = new List<KeyValuePair<string, ScheduleLinkModel>>();

        public SchedulingModel()
        {
            activities = new ObservableCollection<ScheduleActivityModel>();
            // A new schedule starts today, at midnight.
            startDate = DateTime.Today;
        }

        protected override bool InvalidatesCalculations
        {
            get
            {
                return false;
            }
        }

        public ObservableCollection<ScheduleActivityModel> Activities
        {
            get { return activities; }
            set { SetProperty(ref activities, value, "Activities"); }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set { SetProperty(ref startDate, value, "StartDate"); }
        }

        public ScheduleCalendarType CalendarType
        {
            get { return calendarType; }
            set { SetProperty(ref calendarType, value, "CalendarType"); }
        }

        /// <summary>
        /// The progress mode status date - a manually set one, otherwise today.
        /// </summary>
        public DateTime? StatusDate
        {
            get { return statusDate; }
            set { SetProperty(ref statusDate, value, "StatusDate"); }
        }

        [XmlIgnore()]
        public DateTime EffectiveStatusDate
        {
            // The time part is dropped, so a status date set at 15:30 compares as that day's
            // midnight. No setter raises a change for this property; only RaiseResults does.
            get { return (StatusDate ?? DateTime.Today).Date; }
        }

        public ObservableCollection<ScheduleColumnStateModel> ColumnStates
        {
            get { return columnStates; }
            set { SetProperty(ref columnStates, value, "ColumnStates"); }
        }

        public ObservableCollection<ScheduleBarStyleModel> BarStyles
        {
            get { return barStyles; }
            set { SetProperty(ref barStyles, value, "BarStyles"); }
        }

        /// <summary>
        /// Focused activity; not saved.
        /// </summary>
        [XmlIgnore()]
        public ScheduleActivityModel SelectedActivity
        {
            get { return selectedActivity; }
            set { SetProperty(ref selectedActivity, value, "SelectedActivity"); }
        }

        /// <summary>
        /// The schedule lives independently of the estimate and manages its own
        /// activities. Not serialized.
        /// </summary>
        [XmlIgnore()]
        public bool IsStandalone
        {
            // Because this is XmlIgnore, a schedule loaded from XML always comes back with false
            // here; only Clone and the factory set it.
            get { return isStandalone; }
            set { SetProperty(ref isStandalone, value, "IsStandalone"); }
        }

        [XmlIgnore()]
        public double TotalDurationDays
        {
            get { return totalDurationDays; }
            set { SetProperty(ref totalDurationDays, value, "TotalDurationDays"); }
        }

        [XmlIgnore()]
        public int PeakWorkers
        {
            get { return peakWorkers; }
            set { SetProperty(ref peakWorkers, value, "PeakWorkers"); }
        }

        [XmlIgnore()]
        public double TotalLaborHours
        {
            get { return totalLaborHours; }
            set { SetProperty(ref totalLaborHours, value, "TotalLaborHours"); }
        }

        [XmlIgnore()]
        public double TotalValue
        {
            get { return totalValue; }
            set { SetProperty(ref totalValue, value, "TotalValue"); }
        }

        [XmlIgnore()]
        public double ExecutedValue
        {
            get { return executedValue; }
            set { SetProperty(ref executedValue, value, "ExecutedValue"); }
        }

        [XmlIgnore()]
        public double ExecutedPercent
        {
            get { return executedPercent; }
            set { SetProperty(ref executedPercent, value, "ExecutedPercent"); }
        }

        [XmlIgnore()]
        public double PlannedValue
        {
            get { return plannedValue; }
            set { SetProperty(ref plannedValue, value, "PlannedValue"); }
        }

        [XmlIgnore()]
        public double PlannedPercent
        {
            get { return plannedPercent; }
            set { SetProperty(ref plannedPercent, value, "PlannedPercent"); }
        }

        [XmlIgnore()]
        public double ActedValue
        {
            get { return actedValue; }
            set { SetProperty(ref actedValue, value, "ActedValue"); }
        }

        [XmlIgnore()]
        public double ActedPercent
        {
            get { return actedPercent; }
            set { SetProperty(ref actedPercent, value, "ActedPercent"); }
        }

        [XmlIgnore()]
        public int ActCount
        {
            get { return actCount; }
            set { SetProperty(ref actCount, value, "ActCount"); }
        }

        [XmlIgnore()]
        public int StatusDayNumber
        {
            get { return statusDayNumber; }
            set { SetProperty(ref statusDayNumber, value, "StatusDayNumber"); }
        }

        [XmlIgnore()]
        public int DelayedCount
        {
            get { return delayedCount; }
            set { SetProperty(ref delayedCount, value, "DelayedCount"); }
        }

        [XmlIgnore()]
        public double MaxDelayDays
        {
            get { return maxDelayDays; }
            set { SetProperty(ref maxDelayDays, value, "MaxDelayDays"); }
        }

        [XmlIgnore()]
        public double StatusOffset
        {
            get { return statusOffset; }
            set { SetProperty(ref statusOffset, value, "StatusOffset"); }
        }

        /// <summary>
        /// Iterates all activities of the tree recursively.
        /// </summary>
        public void IterateActivities(Action<ScheduleActivityModel> applyAction)
        {
            // A null action does nothing rather than throwing.
            if (applyAction == null)
                return;

            IterateActivities(Activities, applyAction);
        }

        /// <summary>
        /// Depth-first preorder: each parent is visited before its children, and siblings are
        /// visited in collection order. A null Items collection is treated as empty.
        /// </summary>
        private static void IterateActivities(ObservableCollection<ScheduleActivityModel> items, Action<ScheduleActivityModel> applyAction)
        {
            if (items == null)
                return;

            foreach (ScheduleActivityModel activity in items)
            {
                applyAction(activity);
                IterateActivities(activity.Items, applyAction);
            }
        }

        /// <summary>
        /// The activity in the tree with the given guid, or null.
        /// </summary>
        public ScheduleActivityModel FindActivity(string activityGuid)
        {
            if (activityGuid == null)
                return null;

            // The whole tree is walked even after a match. With duplicate guids, the first
            // activity in preorder is returned.
            ScheduleActivityModel found = null;

            IterateActivities(activity =>
            {
                if (found == null && activity.Guid == activityGuid)
                    found = activity;
            });

            return found;
        }

        /// <summary>
        /// All leaf activities of the tree (branches are containers only).
        /// </summary>
        public List<ScheduleActivityModel> GetLeaves()
        {
            var leaves = new List<ScheduleActivityModel>();

            IterateActivities(activity =>
            {
                // Branches are excluded even when they have no children, so an empty custom branch
                // never appears as a leaf.
                if (!activity.IsBranch)
                    leaves.Add(activity);
            });

            return leaves;
        }

        /// <summary>
        /// True when there is anything to lose if the graph got removed: own
        /// and edited activities, relations, splits or schedule settings.
        /// </summary>
        public bool HasUserData()
        {
            // Schedule-level settings are checked first; any status date, column state or bar
            // style counts as user data.
            if (StatusDate != null || ColumnStates.Count > 0 || BarStyles.Count > 0)
                return true;

            bool found = false;

            IterateActivities(activity =>
            {
                // The walk cannot stop early, so once a match is found later activities return at
                // once.
                if (found)
                    return;

                // Any one of these marks an activity as edited. This includes a duration source
                // other than Proposed, positive progress, or any name or quantity
                // override.
                if (activity.IsCustom
                    || activity.Links.Count > 0
                    || activity.Splits.Count > 0
                    || activity.Workers > 0
                    || activity.DurationSource != DurationSourceType.Proposed
                    || activity.PercentComplete > 0.0
                    || !string.IsNullOrEmpty(activity.NameOverride)
                    || activity.QuantityOverride != null)
                {
                    found = true;
                }

                // A machine allocation with a positive count also counts, even when none of the
                // conditions above matched.
                foreach (MachineAllocationModel allocation in activity.MachineAllocations)
                {
                    if (allocation.Count > 0)
                        found = true;
                }
            });

            return found;
        }

        public void DeepUpdate(EstimatingModel estimatingModel)
        {
            SchedulingCalculator.DeepUpdate(this, estimatingModel);
        }

        public void RaiseResults()
        {
            // Every result property is announced at once, including EffectiveStatusDate, which has
            // no setter of its own; call this after the results are written.
            OnPropertysChanged("TotalDurationDays", "PeakWorkers", "TotalLaborHours",
                "TotalValue", "ExecutedValue", "ExecutedPercent", "PlannedValue", "PlannedPercent",
                "ActedValue", "ActedPercent", "StatusDayNumber", "ActCount", "DelayedCount", "MaxDelayDays", "StatusOffset", "EffectiveStatusDate");
        }

        public override object Clone()
        {
            // Only saved settings, IsStandalone and the three collections are copied. The
            // selection, the computed results and the internal sync state start empty in the
            // clone.
            var clone = new SchedulingModel();

            clone.StartDate = StartDate;
            clone.CalendarType = CalendarType;
            clone.StatusDate = StatusDate;
            clone.IsStandalone = IsStandalone;

            foreach (ScheduleActivityModel activity in Activities)
                clone.Activities.Add(activity.CloneThis());

            foreach (ScheduleColumnStateModel column in ColumnStates)
                clone.ColumnStates.Add(column.CloneThis());

            foreach (ScheduleBarStyleModel style in BarStyles)
                clone.BarStyles.Add(style.CloneThis());

            return clone;
        }

        public SchedulingModel CloneThis()
        {
            return (SchedulingModel)Clone();
        }

        public bool ContentEquals(SchedulingModel model)
        {
            if (model == null) return false;

            if (StartDate != model.StartDate) return false;
            if (CalendarType != model.CalendarType) return false;
            if (StatusDate != model.StatusDate) return false;

            // The comparison is order-sensitive: the same top-level activities in a different
            // order are not equal. Column states, bar styles and IsStandalone are not compared.
            if (Activities.Count != model.Activities.Count) return false;

            for (int i = 0; i < Activities.Count; i++)
            {
                if (!Activities[i].ContentEquals(model.Activities[i]))
                    return false;
            }

            return true;
        }

        public static bool ContentEquals(SchedulingModel first, SchedulingModel second)
        {
            // Two nulls are equal, and one null is never equal to a schedule.
            if (first == null || second == null)
                return first == null && second == null;

            return first.ContentEquals(second);
        }
    }

    /// <summary>
    /// The last parent of an activity and the chain of its estimate rows, used to find a new
    /// place for an orphaned standalone mirror, custom branch or milestone.
    /// </summary>
    internal sealed class ScheduleDetachedPlacement
    {
        /// <summary>
        /// The parent key the activity last had.
        /// </summary>
        public string ParentRowGuid;
        /// <summary>
        /// The estimate row keys tried as placement anchors.
        /// </summary>
        public List<string> Anchors;
    }
}
