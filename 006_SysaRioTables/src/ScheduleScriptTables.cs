/*
 * Publishes a schedule's leaf tasks, their links and their machines as named script tables, along
 * with a selection table and project fields. It also plans requested start days and then applies
 * that plan. Plan works on a recalculated clone. It strips every organizational link, places the
 * requests in order of requested day and adds one organizational finish-start or start-start link
 * per moved task. It records on each change what happened or why it could not. Apply then repeats
 * the strip on the real schedule and copies in the planned links, so a plan should come from the
 * same schedule it is applied to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PECore;
using PEModel;
using SysaRio;

namespace SysaRioTables
{
    public static class ScheduleScriptTables
    {
        public const string TasksTable = "ЗАДАЧИ";
        public const string LinksTable = "ВРЪЗКИ";
        public const string MachinesTable = "МАШИНИ";

        public static readonly string[] TaskFields = new string[]
        {
            "НОМЕР","КОД","ИМЕ","МЯРКА","КОЛИЧЕСТВО","НАЧАЛО","ЗАВЪРШВАНЕ",
            "НАЧАЛО_ДЕН","ЗАВЪРШВАНЕ_ДЕН","ПРОДЪЛЖИТЕЛНОСТ","РАБОТНИЦИ","НВР",
            "КРИТИЧНА","РЕЗЕРВ","ИЗПЪЛНЕНО","СТОЙНОСТ","СЪБИТИЕ","ГРУПА","НИВО"
        };

        public static readonly string[] LinkFields = new string[]
        {"ПРЕДШЕСТВЕНИК","НАСЛЕДНИК","ВИД","ЗАКЪСНЕНИЕ","ОРГАНИЗАЦИОННА"};

        public static readonly string[] MachineFields = new string[]
        {"ЗАДАЧА","ИМЕ","БРОЙ","НОРМА"};

        /// <summary>
        /// The three tables are always created, even when schedule is null, so scripts always find
        /// them, possibly empty. Only leaves become rows, and a link row is written only when its
        /// predecessor is itself a leaf of this schedule. Links from branches or from unknown guids
        /// are dropped.
        /// </summary>
        public static void AddTo(ScriptTableSet tables, SchedulingModel schedule)
        {
            ScriptList tasks = tables.AddTable(TasksTable, TaskFields);
            ScriptList links = tables.AddTable(LinksTable, LinkFields);
            ScriptList machines = tables.AddTable(MachinesTable, MachineFields);
            if (schedule == null)
                return;

            List<ScheduleActivityModel> leaves = schedule.GetLeaves();
            // Guid lookup over leaves only; a repeated guid keeps the last leaf.
            Dictionary<string, ScheduleActivityModel> byGuid =
                new Dictionary<string, ScheduleActivityModel>(StringComparer.Ordinal);
            foreach (ScheduleActivityModel item in leaves)
                if (item != null && item.Guid != null)
                    byGuid[item.Guid] = item;

            foreach (ScheduleActivityModel activity in leaves)
            {
                if (activity == null)
                    continue;
                ScriptTableSet.AddRow(tasks, TasksTable, TaskValues(activity), null, activity);
                foreach (ScheduleLinkModel link in activity.Links)
                {
                    ScheduleActivityModel predecessor;
                    if (link == null || link.PredecessorGuid == null ||
                        !byGuid.TryGetValue(link.PredecessorGuid, out predecessor))
                        continue;
                    ScriptTableSet.AddRow(links, LinksTable,
                        new Dictionary<string, object>(StringComparer.Ordinal)
                        {
                            { "ПРЕДШЕСТВЕНИК", predecessor.Number.ToString(CultureInfo.InvariantCulture) },
                            { "НАСЛЕДНИК", activity.Number.ToString(CultureInfo.InvariantCulture) },
                            { "ВИД", LinkKind(link.LinkType) },
                            { "ЗАКЪСНЕНИЕ", link.Lag },
                            { "ОРГАНИЗАЦИОННА", link.IsOrganizational }
                        }, null, activity);
                }
                foreach (MachineAllocationModel machine in activity.MachineAllocations)
                {
                    // Allocations with a count of zero or less produce no machine row.
                    if (machine == null || machine.Count <= 0)
                        continue;
                    ScriptTableSet.AddRow(machines, MachinesTable,
                        new Dictionary<string, object>(StringComparer.Ordinal)
                        {
                            { "ЗАДАЧА", activity.Number.ToString(CultureInfo.InvariantCulture) },
                            { "ИМЕ", machine.Name ?? string.Empty },
                            { "БРОЙ", (double)machine.Count },
                            { "НОРМА", machine.Norm }
                        }, null, activity);
                }
            }
        }

        /// <summary>
        /// Maps a link type to its two-letter code; FS and any value not listed share the
        /// default code.
        /// </summary>
        public static string LinkKind(ScheduleLinkType type)
        {
            switch (type)
            {
                case ScheduleLinkType.SS: return "НН";
                case ScheduleLinkType.FF: return "КК";
                case ScheduleLinkType.SF: return "НК";
                default: return "КН";
            }
        }

        /// <summary>
        /// Rows follow the schedule's own iteration order, not the order of selected. Duplicates
        /// and nulls in selected collapse through the set, and selected items that the iteration
        /// does not reach produce no row. The table exists even when nothing is added.
        /// </summary>
        public static void AddSelection(ScriptTableSet tables, SchedulingModel schedule,
            IEnumerable<ScheduleActivityModel> selected)
        {
            ScriptList list = tables.AddTable("ИЗБРАНО", TaskFields);
            if (schedule == null || selected == null)
                return;
            HashSet<ScheduleActivityModel> set =
                new HashSet<ScheduleActivityModel>(selected.Where(x => x != null));
            if (set.Count == 0)
                return;
            schedule.IterateActivities(activity =>
            {
                if (set.Contains(activity))
                    ScriptTableSet.AddRow(list, "ИЗБРАНО", TaskValues(activity), null, activity);
            });
        }

        /// <summary>
        /// With an estimate, the name is the estimate's title. Without one, it is the file name
        /// without extension, or empty when filePath is null or empty.
        /// </summary>
        public static void SetProject(ScriptRecord project, EstimatingModel estimate, string filePath)
        {
            project.Set("СЕКЦИЯ", "график");
            if (estimate != null)
            {
                project.Set("ИМЕ", estimate.InfoModel == null ? string.Empty : estimate.InfoModel.Title ?? string.Empty);
                project.Set("ФАЙЛ", ScriptTablesBuilder.FileName(estimate.FilePath));
            }
            else
            {
                project.Set("ИМЕ", string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetFileNameWithoutExtension(filePath));
                project.Set("ФАЙЛ", ScriptTablesBuilder.FileName(filePath));
            }
        }

        /// <summary>
        /// Builds one task row. Numbers are written with the invariant culture so scripts see plain
        /// digits.
        /// </summary>
        private static Dictionary<string, object> TaskValues(ScheduleActivityModel activity)
        {
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "НОМЕР", activity.Number.ToString(CultureInfo.InvariantCulture) },
                { "КОД", activity.Code ?? string.Empty },
                { "ИМЕ", activity.EditableName ?? string.Empty },
                { "МЯРКА", activity.RowDimension ?? string.Empty },
                { "КОЛИЧЕСТВО", activity.EditableQuantity },
                { "НАЧАЛО", activity.StartDateDisplay },
                { "ЗАВЪРШВАНЕ", activity.FinishDateDisplay },
                { "НАЧАЛО_ДЕН", activity.EarlyStart + 1d },
                { "ЗАВЪРШВАНЕ_ДЕН", activity.EarlyFinish },
                { "ПРОДЪЛЖИТЕЛНОСТ", activity.DurationDays },
                { "РАБОТНИЦИ", (double)activity.Workers },
                { "НВР", activity.LaborNormHours },
                { "КРИТИЧНА", activity.IsCritical },
                { "РЕЗЕРВ", activity.TotalFloat },
                { "ИЗПЪЛНЕНО", activity.IsBranch ? activity.ExecutedPercent : activity.PercentComplete },
                { "СТОЙНОСТ", activity.TotalValue },
                { "СЪБИТИЕ", activity.IsMilestone },
                { "ГРУПА", activity.Parent == null ? string.Empty : activity.Parent.EditableName ?? string.Empty },
                { "НИВО", (double)Level(activity) }
            };
        }

        /// <summary>
        /// Counts the activity plus each ancestor: a task with a parent and a grandparent is level
        /// 3. The count stops at 100, which also ends the walk on a parent chain that loops.
        /// </summary>
        private static int Level(ScheduleActivityModel activity)
        {
            int level = 1;
            ScheduleActivityModel item = activity.Parent;
            while (item != null && level < 100)
            {
                level++;
                item = item.Parent;
            }
            return level;
        }
    }

    /// <summary>
    /// One requested start move and its outcome. CurrentDay, RequestedDay and NewDay are one-based
    /// days, and Problem stays null when the move landed as requested.
    /// </summary>
    public sealed class ScheduleStartChange
    {
        public ScheduleActivityModel Activity { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public double CurrentDay { get; set; }
        public double RequestedDay { get; set; }
        public double NewDay { get; set; }
        public ScheduleLinkModel Link { get; set; }
        /// <summary>
        /// Number of the task the added link comes from; it has meaning only when Link is set.
        /// </summary>
        public int LinkFrom { get; set; }
        public string Problem { get; set; }

        /// <summary>
        /// Reads, for example, "от 12 · КН+2" for a finish-start link from task 12 with lag 2. It
        /// is empty when no link was added.
        /// </summary>
        public string LinkText
        {
            get
            {
                if (Link == null)
                    return string.Empty;
                return "от " + LinkFrom.ToString(CultureInfo.InvariantCulture) +
                    " · " + ScheduleScriptTables.LinkKind(Link.LinkType) + Lag(Link.Lag);
            }
        }

        /// <summary>
        /// A lag within 1e-9 of zero is omitted. Otherwise it gets an explicit sign and up to two
        /// decimals: 2.5 gives "+2.5" and -1 gives "-1".
        /// </summary>
        private static string Lag(double lag)
        {
            if (Math.Abs(lag) < 0.000000001d)
                return string.Empty;
            return (lag > 0d ? "+" : "-") + Math.Abs(lag).ToString("0.##", ValueOps.Culture);
        }
    }

    public sealed class ScheduleStartsPlan
    {
        public ScheduleStartsPlan()
        {
            Changes = new List<ScheduleStartChange>();
        }

        public List<ScheduleStartChange> Changes { get; private set; }
        public int RemovedLinks { get; set; }
        /// <summary>
        /// Counts changes that received a link, so failed or unchanged requests do not count.
        /// </summary>
        public int AddedLinks
        {
            get { return Changes.Count(x => x.Link != null); }
        }
        public bool HasChanges
        {
            // True when the plan removes any organizational link or adds any, even if no request
            // moved.
            get { return RemovedLinks > 0 || AddedLinks > 0; }
        }
    }

    public static class ScheduleStartsWriter
    {
        /// <summary>
        /// Absolute slack used when comparing day values and when zeroing rounded lags.
        /// </summary>
        private const double Tolerance = 0.000001d;

        /// <summary>
        /// Resolves requests against scheduling but builds all links on a recalculated clone. Every
        /// existing organizational link is dropped first, so the result reflects technological
        /// links plus only the moves requested now. An earlier move that is not requested again is
        /// lost.
        /// </summary>
        public static ScheduleStartsPlan Plan(SchedulingModel scheduling, EstimatingModel estimate,
            IList<ScheduleStartRequest> requests)
        {
            if (scheduling == null)
                throw new ArgumentNullException("scheduling");
            ScheduleStartsPlan plan = new ScheduleStartsPlan();
            SchedulingModel current = scheduling.CloneThis();
            // A standalone schedule is updated without the estimate.
            SchedulingCalculator.DeepUpdate(current, scheduling.IsStandalone ? null : estimate);
            foreach (ScheduleActivityModel leaf in current.GetLeaves())
            {
                List<ScheduleLinkModel> organizational = leaf.Links.Where(x => x.IsOrganizational).ToList();
                foreach (ScheduleLinkModel link in organizational)
                    leaf.Links.Remove(link);
                // RemovedLinks counts the links stripped from the clone; Apply later strips the
                // live schedule's links the same way.
                plan.RemovedLinks += organizational.Count;
            }

            // Recalculated here so that EarlyStart reflects technological links only before any
            // request is judged.
            SchedulingCalculator.CalculateCriticalPath(current);
            List<ScheduleActivityModel> leaves = current.GetLeaves();
            HashSet<string> directMoved = new HashSet<string>(StringComparer.Ordinal);
            HashSet<string> placed = new HashSet<string>(StringComparer.Ordinal);
            List<KeyValuePair<ScheduleStartChange, ScheduleActivityModel>> resolved =
                new List<KeyValuePair<ScheduleStartChange, ScheduleActivityModel>>();

            foreach (ScheduleStartRequest request in requests)
            {
                // Every request yields a change, including failed ones, so results line up one to
                // one with requests.
                ScheduleActivityModel source = Resolve(scheduling, request);
                ScheduleStartChange change = new ScheduleStartChange
                {
                    Number = request.Number ?? string.Empty,
                    RequestedDay = request.Day
                };
                plan.Changes.Add(change);
                if (source == null || source.IsBranch)
                {
                    // Branches are rejected; only leaf tasks can be moved.
                    change.Problem = source == null ? "няма такава задача в графика" : "е клон - мести се задача";
                    continue;
                }

                ScheduleActivityModel activity = current.FindActivity(source.Guid);
                change.Activity = source;
                change.Number = source.Number.ToString(CultureInfo.InvariantCulture);
                change.Name = source.EditableName ?? string.Empty;
                // CurrentDay comes from the original schedule, before organizational links were
                // stripped.
                change.CurrentDay = source.EarlyStart + 1d;
                if (activity == null)
                {
                    change.Problem = "няма такава задача в графика";
                    continue;
                }

                directMoved.Add(activity.Guid);
                resolved.Add(new KeyValuePair<ScheduleStartChange, ScheduleActivityModel>(change, activity));
            }

            // Directly moved tasks plus all their transitive successors. Their starts may still
            // shift, so they may serve as predecessors only once placed.
            HashSet<string> movable = Successors(leaves, directMoved);
            // Earlier requested days go first, so a task placed earlier can anchor a later one.
            // Ties are broken by current early start.
            foreach (KeyValuePair<ScheduleStartChange, ScheduleActivityModel> item in
                     resolved.OrderBy(x => x.Key.RequestedDay).ThenBy(x => x.Value.EarlyStart))
            {
                ScheduleStartChange change = item.Key;
                ScheduleActivityModel activity = item.Value;
                double earliest = activity.EarlyStart;
                // Converted to zero-based. For example, request day 10 on a task whose EarlyStart
                // is 6 gives requested 9, which is 3 days late, so a link is needed. Request day 5
                // gives 4, which is below 6, so the task cannot start that early and the earliest
                // day, 7, is reported.
                double requested = change.RequestedDay - 1d;
                // Marked as placed before any check, so even a rejected or unmoved task can anchor
                // later requests.
                placed.Add(activity.Guid);
                if (requested < earliest - Tolerance)
                {
                    change.Problem = "по технологичните връзки най-ранното начало е ден " + Day(earliest + 1d);
                    continue;
                }
                // Already starts on the requested day within tolerance; no link needed.
                if (requested - earliest <= Tolerance)
                    continue;

                ScheduleActivityModel from;
                ScheduleLinkModel link = ChooseLink(
                    leaves.Where(x => placed.Contains(x.Guid) || !movable.Contains(x.Guid)).ToList(),
                    activity, requested, directMoved, out from);
                if (link == null)
                {
                    change.Problem = "не може да се отмести - няма задача преди това начало";
                    continue;
                }
                activity.Links.Add(link);
                // Recalculated after every added link, so later requests see the updated early
                // dates.
                SchedulingCalculator.CalculateCriticalPath(current);
                change.Link = link;
                change.LinkFrom = from.Number;
            }

            // Reports where each task actually lands after all links. A mismatch larger than 1e-4
            // becomes a problem unless one is already recorded.
            foreach (KeyValuePair<ScheduleStartChange, ScheduleActivityModel> item in resolved)
            {
                ScheduleStartChange change = item.Key;
                change.NewDay = item.Value.EarlyStart + 1d;
                if (change.Problem == null && Math.Abs(change.NewDay - change.RequestedDay) > 0.0001d)
                    change.Problem = "по връзките започва на ден " + Day(change.NewDay);
            }
            return plan;
        }

        /// <summary>
        /// Builds a predecessor-to-successor map from leaf links and walks it depth first from
        /// start. The result contains the start guids themselves, and the set check stops revisits
        /// on cyclic links.
        /// </summary>
        private static HashSet<string> Successors(IList<ScheduleActivityModel> leaves, IEnumerable<string> start)
        {
            Dictionary<string, List<string>> byPredecessor =
                new Dictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (ScheduleActivityModel activity in leaves)
                foreach (ScheduleLinkModel link in activity.Links)
                {
                    if (link.PredecessorGuid == null)
                        continue;
                    List<string> value;
                    if (!byPredecessor.TryGetValue(link.PredecessorGuid, out value))
                        byPredecessor[link.PredecessorGuid] = value = new List<string>();
                    value.Add(activity.Guid);
                }
            HashSet<string> result = new HashSet<string>(start, StringComparer.Ordinal);
            Stack<string> stack = new Stack<string>(result);
            while (stack.Count > 0)
            {
                List<string> next;
                if (!byPredecessor.TryGetValue(stack.Pop(), out next))
                    continue;
                foreach (string guid in next)
                    if (result.Add(guid))
                        stack.Push(guid);
            }
            return result;
        }

        /// <summary>
        /// A request's Source object is re-looked up by guid in this schedule. Otherwise Number is
        /// trimmed and parsed as an invariant integer, and the first activity with that number is
        /// returned, which may be a branch. Non-numeric text yields null.
        /// </summary>
        private static ScheduleActivityModel Resolve(SchedulingModel scheduling, ScheduleStartRequest request)
        {
            ScheduleActivityModel source = request.Source as ScheduleActivityModel;
            if (source != null)
                return scheduling.FindActivity(source.Guid);
            int number;
            if (!int.TryParse((request.Number ?? string.Empty).Trim(), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out number))
                return null;
            ScheduleActivityModel found = null;
            scheduling.IterateActivities(item =>
            {
                if (found == null && item.Number == number)
                    found = item;
            });
            return found;
        }

        /// <summary>
        /// Candidates exclude branches, the activity itself and tasks already linked to it as
        /// predecessors. The first pass tries a finish-start link from the latest finish at or
        /// before start. Finishes are rounded to six places so near-equal values tie, and ties
        /// prefer directly moved tasks, then later starts, then lower numbers. Candidates that
        /// DependsOn reports as depending on the activity are skipped.
        /// </summary>
        private static ScheduleLinkModel ChooseLink(IList<ScheduleActivityModel> leaves,
            ScheduleActivityModel activity, double start, HashSet<string> moved,
            out ScheduleActivityModel from)
        {
            List<ScheduleActivityModel> candidates = leaves
                .Where(x => x != null && !x.IsBranch && x.Guid != activity.Guid &&
                    !activity.Links.Any(l => l.PredecessorGuid == x.Guid))
                .ToList();
            foreach (ScheduleActivityModel predecessor in candidates
                .Where(x => x.EarlyFinish <= start + Tolerance)
                .OrderByDescending(x => Math.Round(x.EarlyFinish, 6))
                .ThenByDescending(x => moved.Contains(x.Guid))
                .ThenByDescending(x => x.EarlyStart)
                .ThenBy(x => x.Number))
            {
                if (SchedulingCalculator.DependsOn(predecessor, activity))
                    continue;
                from = predecessor;
                return new ScheduleLinkModel
                {
                    PredecessorGuid = predecessor.Guid,
                    LinkType = ScheduleLinkType.FS,
                    Lag = Round(start - predecessor.EarlyFinish),
                    IsOrganizational = true
                };
            }
            // Used only when no finish-start link fits, for example when every candidate finishes
            // after start. Start 3 after a task that started at 1 gives a start-start link with
            // lag 2.
            foreach (ScheduleActivityModel predecessor in candidates
                .Where(x => x.EarlyStart <= start + Tolerance)
                .OrderByDescending(x => Math.Round(x.EarlyStart, 6))
                .ThenByDescending(x => moved.Contains(x.Guid))
                .ThenBy(x => x.Number))
            {
                if (SchedulingCalculator.DependsOn(predecessor, activity))
                    continue;
                from = predecessor;
                return new ScheduleLinkModel
                {
                    PredecessorGuid = predecessor.Guid,
                    LinkType = ScheduleLinkType.SS,
                    Lag = Round(start - predecessor.EarlyStart),
                    IsOrganizational = true
                };
            }
            // No candidate starts at or before the target, so the caller reports a problem.
            from = null;
            return null;
        }

        /// <summary>
        /// Rounds to four decimals and turns tiny residues to exactly zero, so LinkText shows no
        /// lag for them.
        /// </summary>
        private static double Round(double value)
        {
            double result = Math.Round(value, 4);
            return Math.Abs(result) < Tolerance ? 0d : result;
        }

        /// <summary>
        /// Formats a day with up to two decimals in ValueOps.Culture; for example, 7 gives "7".
        /// </summary>
        public static string Day(double day)
        {
            return day.ToString("0.##", ValueOps.Culture);
        }

        /// <summary>
        /// Strips all organizational links from the live leaves, then adds each planned link's
        /// CloneThis result to the activity found by guid. Changes without a link, and activities
        /// no longer present, are skipped. No recalculation is run here.
        /// </summary>
        public static void Apply(SchedulingModel scheduling, ScheduleStartsPlan plan)
        {
            if (scheduling == null || plan == null)
                return;
            foreach (ScheduleActivityModel leaf in scheduling.GetLeaves())
                foreach (ScheduleLinkModel link in leaf.Links.Where(x => x.IsOrganizational).ToList())
                    leaf.Links.Remove(link);
            foreach (ScheduleStartChange change in plan.Changes)
            {
                if (change.Link == null || change.Activity == null)
                    continue;
                ScheduleActivityModel activity = scheduling.FindActivity(change.Activity.Guid);
                if (activity != null)
                    activity.Links.Add(change.Link.CloneThis());
            }
        }
    }
}
