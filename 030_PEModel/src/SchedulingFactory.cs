/*
 * Builds schedules and activities and prepares copies of them. A standalone schedule from an
 * estimate is made in three steps. First a throwaway estimate-following schedule is filled by the
 * calculator. Each of its top-level activities is then cloned. Each clone is then detached
 * recursively, which turns it and its subtree into custom activities. Parent links are string keys
 * computed by GetParentKey, so code that creates or moves an activity under a branch must call it.
 * Clipboard copies renew every guid first and then remap links and parent keys, so references
 * inside the copied subtree follow the new identities.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PEModel
{
    /// <summary>
    /// Creates and clones graph schedules - new ones, ones initialized from the
    /// estimate's output and the ones detached from it (standalone ones).
    /// </summary>
    public static class SchedulingFactory
    {
        public static SchedulingModel Create()
        {
            return new SchedulingModel();
        }

        /// <summary>
        /// A new schedule that is decoupled from the estimate from the start:
        /// filled additionally only with own activities and milestones.
        /// </summary>
        public static SchedulingModel CreateStandalone()
        {
            return new SchedulingModel() { IsStandalone = true };
        }

        /// <summary>
        /// A standalone schedule initialized from the estimate: a standalone copy of the
        /// whole estimate project tree - the items with all their own data (norms, order,
        /// relations) are own and every usage of the estimate is turned into a custom
        /// activity, the copy keeps nothing from the estimate.
        /// </summary>
        public static SchedulingModel CreateStandaloneFromEstimate(EstimatingModel estimatingModel)
        {
            // With a null estimate the result is an empty standalone schedule.
            SchedulingModel scheduling = CreateStandalone();

            if (estimatingModel == null)
                return scheduling;

            // The temporary schedule is not standalone, so the sync fills it with estimate
            // mirrors; only clones of them reach the result.
            SchedulingModel mirrors = Create();
            SchedulingCalculator.SyncWithEstimating(mirrors, estimatingModel);

            foreach (ScheduleActivityModel mirror in mirrors.Activities)
            {
                ScheduleActivityModel copy = mirror.CloneThis();
                // A null parent gives a null parent key, because these clones become top-level
                // activities.
                DetachFromEstimate(copy, null);

                scheduling.Activities.Add(copy);
            }
            return scheduling;
        }

        /// <summary>
        /// Detaches the whole subtree from the estimate data, turning every
        /// estimate mirror into a custom activity.
        /// </summary>
        public static void DetachFromEstimate(ScheduleActivityModel activity, ScheduleActivityModel parentBranch)
        {
            if (activity == null)
                return;

            // Activities that are already custom keep their data, but their parent key is still
            // recomputed below and their children are still visited.
            if (!activity.IsCustom)
            {
                // The editable values are copied into the own fields before the overrides are
                // cleared, so the visible name and quantity survive the detach; a branch keeps its
                // quantity.
                activity.ActivityName = activity.EditableName;
                if (!activity.IsBranch)
                    activity.Quantity = activity.EditableQuantity;

                activity.NameOverride = null;
                activity.QuantityOverride = null;

                activity.RowGuid = null;
                activity.IsCustom = true;

                // A leaf with no norms has nothing to compute a duration from, so it becomes
                // manual; an existing manual value is kept, otherwise it becomes 1 day.
                if (!activity.IsBranch && !HasNorms(activity))
                {
                    activity.DurationSource = DurationSourceType.Manual;
                    activity.ManualDurationDays = activity.ManualDurationDays ?? 1;
                }
            }

            // This runs after the parent was itself detached and made custom, so GetParentKey
            // returns the parent's Guid rather than its now-null RowGuid; the recursion order is
            // what makes child keys valid.
            activity.ParentRowGuid = GetParentKey(parentBranch);

            foreach (ScheduleActivityModel child in activity.Items)
                DetachFromEstimate(child, activity);
        }

        private static bool HasNorms(ScheduleActivityModel activity)
        {
            // True when any norm is positive: labor, mechanization, or the norm of any machine
            // allocation; zero or negative values count as no norm.
            if (activity.LaborNormHours > 0 || activity.MechanizationNormShifts > 0)
                return true;

            foreach (MachineAllocationModel allocation in activity.MachineAllocations)
            {
                if (allocation.Norm > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A custom activity created in the graph, placed in the given branch.
        /// </summary>
        public static ScheduleActivityModel CreateCustomActivity(ScheduleActivityModel parentBranch)
        {
            // The new activity gets placeholder code and name, quantity 1, no workers and a manual
            // 1-day duration.
            return new ScheduleActivityModel
            {
                IsCustom = true,
                Code = "[код]",
                ActivityName = "[собствена дейност]",
                Quantity = 1,
                Workers = 0,
                DurationSource = DurationSourceType.Manual,
                ManualDurationDays = 1,
                ParentRowGuid = GetParentKey(parentBranch)
            };
        }

        /// <summary>
        /// A milestone, a zero duration activity.
        /// </summary>
        public static ScheduleActivityModel CreateCustomMilestone(ScheduleActivityModel parentBranch)
        {
            ScheduleActivityModel milestone = CreateCustomActivity(parentBranch);
            milestone.ActivityName = "[събитие]";
            // The base activity keeps its Manual source, now with 0 days.
            milestone.DurationSource = DurationSourceType.Manual;
            milestone.ManualDurationDays = 0;

            return milestone;
        }

        /// <summary>
        /// A custom branch with no estimate mirror.
        /// </summary>
        public static ScheduleActivityModel CreateCustomBranch(ScheduleActivityModel parentBranch)
        {
            // A branch gets no quantity or duration settings and starts expanded.
            return new ScheduleActivityModel
            {
                IsCustom = true,
                IsBranch = true,
                IsExpanded = true,
                Code = "[код]",
                ActivityName = "[собствен клон]",
                ParentRowGuid = GetParentKey(parentBranch)
            };
        }

        /// <summary>
        /// Reference key for the children of a branch: the estimate row guid for
        /// the pure mirrors, the own guid for detached and custom branches.
        /// </summary>
        public static string GetParentKey(ScheduleActivityModel parentBranch)
        {
            // A null or leaf parent means top level, with a null key. For example, a custom branch
            // with Guid "g1" yields "g1", and a mirror branch with RowGuid "r7" yields "r7".
            if (parentBranch == null || !parentBranch.IsBranch)
                return null;

            return parentBranch.IsCustom ? parentBranch.Guid : parentBranch.RowGuid;
        }

        /// <summary>
        /// A copy of the activities ready to be pasted into a schedule - fresh guids
        /// for all activities, relations and parent keys remapped to the new ones.
        /// </summary>
        public static ScheduleActivityModel CreateClipboardCopy(ScheduleActivityModel source)
        {
            ScheduleActivityModel copy = source.CloneThis();
            var guidMap = new Dictionary<string, string>();

            // All guids are renewed before any reference is remapped, so a link to a later sibling
            // in the copy can already be resolved. References to activities outside the copy, and
            // mirror parent keys (row guids), are not in the map and stay unchanged.
            RenewGuids(copy, guidMap);
            RemapReferences(copy, guidMap);

            return copy;
        }

        private static void RenewGuids(ScheduleActivityModel item, Dictionary<string, string> guidMap)
        {
            // Preorder walk that records old guid → new guid. If two nodes share an old guid, the
            // later one wins in the map.
            string newGuid = Guid.NewGuid().ToString();
            guidMap[item.Guid] = newGuid;
            item.Guid = newGuid;

            foreach (ScheduleActivityModel child in item.Items)
                RenewGuids(child, guidMap);
        }

        private static void RemapReferences(ScheduleActivityModel item, Dictionary<string, string> guidMap)
        {
            foreach (ScheduleLinkModel link in item.Links)
            {
                // The null check is needed because Dictionary.TryGetValue throws on a null key.
                if (link.PredecessorGuid != null && guidMap.TryGetValue(link.PredecessorGuid, out string newGuid))
                    link.PredecessorGuid = newGuid;
            }

            if (item.ParentRowGuid != null && guidMap.TryGetValue(item.ParentRowGuid, out string newParent))
                item.ParentRowGuid = newParent;

            foreach (ScheduleActivityModel child in item.Items)
                RemapReferences(child, guidMap);
        }
    }
}
