/*
 * Recalculates a work schedule: a tree of activities in a SchedulingModel that can mirror the
 * sections and rows of an EstimatingModel. DeepUpdate is the entry point, and the order of its
 * steps matters. First the tree is synced and wired and the links are cleaned. Then the critical
 * path fixes each leaf's timing and day numbers, and branch spans are rolled up from those.
 * Progress and delays come last, because they read that day layout. The resource, financing and
 * event-network builders are separate entry points that read the layout DeepUpdate leaves, and the
 * split and text-parsing helpers edit single activities between recalculations.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PEModel
{
    /// <summary>
    /// Методы пересчета модели "График выполнения работ".
    /// </summary>
    public static class SchedulingCalculator
    {
        /// <summary>
        /// Продолжительность рабочей смены, ч.
        /// </summary>
        public const double HoursPerDay = 8;

        /// <summary>
        /// Признак организационных взаимосвязей в тексте предшественников.
        /// </summary>
        public const string OrganizationalMark = "орг";

        /// <summary>
        /// Runs the whole recalculation in a fixed order, and each step reads what the earlier ones
        /// wrote. A null scheduling model is ignored. The estimating model may be null, in which
        /// case no sync happens and progress gets no act rows.
        /// </summary>
        public static void DeepUpdate(SchedulingModel schedulingModel, EstimatingModel estimatingModel)
        {
            if (schedulingModel == null) return;

            // A standalone schedule is computed as if no estimate were given, so neither the tree
            // sync nor the act-based progress below reads estimate data.
            if (schedulingModel.IsStandalone) estimatingModel = null;

            // Sync runs before wiring because ApplyStructure may move activities into different
            // Items collections, which would leave Parent and Owner pointing at the old places.
            if (estimatingModel != null) SyncWithEstimating(schedulingModel, estimatingModel);

            // Parent and Owner are reassigned on every pass for the whole tree; DependsOn later
            // resolves predecessor Guids through Owner.
            WireParents(schedulingModel.Activities, null, schedulingModel);
            // Plain predecessor Guids are turned into finish-to-start links with zero lag, and the
            // list is emptied so they are converted only once. Their targets are not checked here;
            // the filtering loop below drops links that point to non-leaves or to the activity
            // itself.
            schedulingModel.IterateActivities(activity =>
            {
                if (activity.Predecessors.Count == 0) return;
                foreach (var guid in activity.Predecessors)
                {
                    activity.Links.Add(new ScheduleLinkModel
                    {
                        PredecessorGuid = guid, LinkType = ScheduleLinkType.FS, Lag = 0
                    });
                }
                activity.Predecessors.Clear();
            });

            // Нумерация задач в порядке обхода дерева.
            int number = 1;
            // Numbers follow IterateActivities order, starting at 1. ParseLinks looks predecessors
            // up by these numbers, so typed link text refers to the numbering produced by the last
            // recalculation.
            schedulingModel.IterateActivities(activity => activity.Number = number++);

            // Расчетные задачи и множество их идентификаторов.
            var leaves = schedulingModel.GetLeaves();
            // Set of leaf Guids used both by the link filter and by RestoreDetachedLinks to decide
            // whether a predecessor is currently a schedulable leaf.
            var leafGuids = new HashSet<string>(leaves.Select(leaf => leaf.Guid));
            // Идентификаторы задач, отвязанных от строк сметы.
            var detachedGuids = new HashSet<string>(schedulingModel.DetachedMirrors.Values.Select(activity => activity.Guid));

            // Связи с нерасчетными задачами и с самой задачей удаляются; связи с отвязанными
            // задачами откладываются до их возврата.
            foreach (var leaf in leaves)
            {
                // Walks backwards so RemoveAt does not shift a link that is still to be checked. A
                // link survives only when it points at a different leaf. Everything else is
                // removed from the leaf; a link whose predecessor is a detached mirror is copied
                // into DetachedLinks first.
                for (int i = leaf.Links.Count - 1; i >= 0; i--)
                {
                    var guid = leaf.Links[i].PredecessorGuid;
                    if (leafGuids.Contains(guid) && guid != leaf.Guid) continue;
                    if (guid != leaf.Guid && detachedGuids.Contains(guid))
                    {
                        // The key is the Guid of the leaf that owned the link;
                        // RestoreDetachedLinks uses it to find where to put the link back.
                        schedulingModel.DetachedLinks.Add(new KeyValuePair<string, ScheduleLinkModel>(leaf.Guid, leaf.Links[i]));
                    }
                    leaf.Links.RemoveAt(i);
                }
            }
            // Restoration runs after filtering and uses the same leaf and detached sets, so a
            // parked link returns in the same pass in which its predecessor reappears as a leaf.
            RestoreDetachedLinks(schedulingModel, leaves, leafGuids, detachedGuids);

            // Each leaf's split list is replaced by its valid splits before any duration, day
            // layout or progress is computed below.
            foreach (var leaf in leaves) NormalizeSplits(leaf);

            // CalculateBranchSpans reads the leaf StartDayNumber and FinishDayNumber written by
            // CalculateCriticalPath, so it has to follow it.
            CalculateCriticalPath(schedulingModel);
            CalculateBranchSpans(schedulingModel.Activities);

            // Both the profile and the total duration depend on the EarlyFinish values just
            // computed. PeakWorkers falls back to 0 on an empty profile because Max on an empty
            // sequence throws.
            var profile = BuildWorkforceProfile(schedulingModel);
            schedulingModel.TotalDurationDays = CalculateTotalDuration(schedulingModel);
            schedulingModel.PeakWorkers = profile.Count > 0 ? profile.Max() : 0;
            // Sum of the leaves' TotalLaborHours, rounded with MathHelper.RoundTo4Digits; branches
            // are not added, so nothing is counted twice.
            schedulingModel.TotalLaborHours = MathHelper.RoundTo4Digits(leaves.Sum(leaf => leaf.TotalLaborHours));

            // Progress comes after the layout because planned percent and delays use each leaf's
            // working days and day numbers. Here estimatingModel is already null for a standalone
            // schedule.
            UpdateProgress(schedulingModel, estimatingModel);

            // Result notifications are raised once at the very end, first for the model and then
            // for every activity in tree order.
            schedulingModel.RaiseResults();
            schedulingModel.IterateActivities(activity => activity.RaiseResults());
        }

        /// <summary>
        /// Восстановление отложенных связей: связь возвращается задаче, в которой она была задана,
        /// как только ее предшественник снова становится расчетной задачей. Связи с задачами,
        /// которых больше нет ни среди расчетных, ни среди отвязанных, удаляются.
        /// </summary>
        private static void RestoreDetachedLinks(SchedulingModel schedulingModel, List<ScheduleActivityModel> leaves,
            HashSet<string> leafGuids, HashSet<string> detachedGuids)
        {
            // Nothing to do when no links are parked.
            var detachedLinks = schedulingModel.DetachedLinks;
            if (detachedLinks.Count == 0) return;

            // Lookup of leaves by Guid; when Guids repeat, the first leaf in tree order wins.
            var leavesByGuid = new Dictionary<string, ScheduleActivityModel>();
            foreach (var leaf in leaves)
            {
                if (!leavesByGuid.ContainsKey(leaf.Guid)) leavesByGuid[leaf.Guid] = leaf;
            }

            // Walks backwards so RemoveAt keeps the indexes still to be visited valid.
            for (int i = detachedLinks.Count - 1; i >= 0; i--)
            {
                var entry = detachedLinks[i];
                var link = entry.Value;
                ScheduleActivityModel activity;
                // The predecessor is a leaf again. If the owner is no longer a leaf, the link has
                // nowhere to go and is discarded.
                if (leafGuids.Contains(link.PredecessorGuid))
                {
                    if (!leavesByGuid.TryGetValue(entry.Key, out activity))
                    {
                        detachedLinks.RemoveAt(i);
                        continue;
                    }
                    // If the owner already has its own link to this predecessor, the parked copy
                    // is discarded so that no duplicate link appears.
                    if (activity.Guid != link.PredecessorGuid && activity.Links.Any(existing => existing.PredecessorGuid == link.PredecessorGuid))
                    {
                        detachedLinks.RemoveAt(i);
                        continue;
                    }
                    // A parked link whose owner is its own predecessor is discarded rather than
                    // restored as a self-link. In every case the entry leaves the parked list.
                    if (activity.Guid != link.PredecessorGuid) activity.Links.Add(link);
                    detachedLinks.RemoveAt(i);
                }
                else if (!detachedGuids.Contains(link.PredecessorGuid))
                {
                    // The predecessor is neither a leaf nor a detached mirror any more, so the
                    // link can never return and is dropped. Entries whose predecessor is still
                    // detached stay parked for a later pass.
                    detachedLinks.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Recursively sets Parent, null for top-level items, and the same Owner for every activity
        /// in the subtree.
        /// </summary>
        private static void WireParents(ObservableCollection<ScheduleActivityModel> items, ScheduleActivityModel parent, SchedulingModel owner)
        {
            foreach (var activity in items)
            {
                activity.Parent = parent;
                activity.Owner = owner;
                WireParents(activity.Items, activity, owner);
            }
        }

        // ============================================================
        //  Синхронизация видов работ с модулем сметных расчетов
        // ============================================================

        /// <summary>
        /// Дерево задач графика отображает разделы и строки сметы: разделы становятся
        /// вышестоящими задачами, строки — видами работ. Задачи, оставшиеся без строк сметы,
        /// сохраняются отдельно и возвращаются при появлении строк. Пользовательские задачи
        /// сохраняют свое место в структуре.
        /// </summary>
        public static void SyncWithEstimating(SchedulingModel schedulingModel, EstimatingModel estimatingModel)
        {
            // Ранее созданные задачи, привязанные к сметным строкам.
            var existingByRowGuid = new Dictionary<string, ScheduleActivityModel>();
            // Пользовательские задачи.
            var customActivities = new List<ScheduleActivityModel>();
            // Места пользовательских задач: перед какими сметными задачами своего раздела
            // располагалась задача.
            var anchorsByCustom = new Dictionary<ScheduleActivityModel, List<string>>();
            // A single pre-order walk, so a custom branch is listed before any custom activity
            // nested in it. The placement loop below relies on that order to find a custom parent
            // already indexed.
            CollectExisting(schedulingModel.Activities, existingByRowGuid, customActivities, anchorsByCustom);
            // Activities detached on earlier passes are also offered for reuse. An activity still
            // in the tree takes precedence for the same row Guid.
            foreach (var mirror in schedulingModel.DetachedMirrors)
            {
                if (!existingByRowGuid.ContainsKey(mirror.Key)) existingByRowGuid[mirror.Key] = mirror.Value;
            }

            // Желаемая структура по дереву сметы.
            var desired = new List<ScheduleTreeNode>();
            // Every row reached by the walk is recorded, so anything left over in
            // existingByRowGuid has lost its estimate row.
            var usedRowGuids = new HashSet<string>();
            // Top-level estimate rows in their own order; AppendFromEstimating recurses into
            // sections.
            foreach (var row in estimatingModel.Rows)
            {
                AppendFromEstimating(desired, row, existingByRowGuid, usedRowGuids);
            }

            // Задачи, оставшиеся без строк сметы, не удаляются.
            var keep = new Dictionary<string, ScheduleActivityModel>();
            foreach (var pair in existingByRowGuid)
            {
                if (!usedRowGuids.Contains(pair.Key)) keep[pair.Key] = pair.Value;
            }
            // The dictionary is replaced, not merged. Mirrors reused in this pass leave it, and
            // unused ones, including those just cut off from their rows, are kept together with
            // their own links; DeepUpdate then parks links that point to them.
            schedulingModel.DetachedMirrors = keep;

            // Вышестоящие задачи нового состава по идентификаторам строк и размещение
            // пользовательских задач.
            var branchNodesByRowGuid = new Dictionary<string, ScheduleTreeNode>();
            // Index of estimate-driven branch nodes by row Guid, used to find the section each
            // custom activity belongs to.
            CollectBranchNodes(desired, branchNodesByRowGuid);

            foreach (var custom in customActivities)
            {
                var node = new ScheduleTreeNode { Activity = custom };
                // A custom branch is indexed by its own Guid, so custom activities whose
                // ParentRowGuid holds that Guid are nested under it.
                if (custom.IsBranch) branchNodesByRowGuid[custom.Guid] = node;
                // Задача, ранее вынесенная из исчезнувшего раздела, возвращается в него,
                // когда раздел появляется снова.
                if (custom.ParentRowGuid == null
                    && schedulingModel.OrphanedCustoms.TryGetValue(custom.Guid, out var detached)
                    && detached.ParentRowGuid != null
                    && branchNodesByRowGuid.ContainsKey(detached.ParentRowGuid))
                {
                    // The section the custom activity was taken out of is back. Its remembered
                    // parent and anchors are restored, and the orphan record is removed.
                    custom.ParentRowGuid = detached.ParentRowGuid;
                    anchorsByCustom[custom] = detached.Anchors ?? new List<string>();
                    schedulingModel.OrphanedCustoms.Remove(custom.Guid);
                }
                else if (custom.ParentRowGuid != null && branchNodesByRowGuid.ContainsKey(custom.ParentRowGuid))
                {
                    // The parent section still exists, so any stale orphan record for this
                    // activity is dropped.
                    schedulingModel.OrphanedCustoms.Remove(custom.Guid);
                }
                ScheduleTreeNode? parentNode = null;
                // The parent may be an estimate section or a custom branch placed earlier in this
                // loop.
                if (custom.ParentRowGuid != null) branchNodesByRowGuid.TryGetValue(custom.ParentRowGuid, out parentNode);
                List<ScheduleTreeNode> target;
                if (parentNode != null)
                {
                    target = parentNode.Children;
                }
                else
                {
                    // The parent section is gone. Its Guid and the activity's anchors are
                    // remembered in OrphanedCustoms before the parent is cleared, so the activity
                    // can go back when the section reappears.
                    if (custom.ParentRowGuid != null)
                    {
                        anchorsByCustom.TryGetValue(custom, out var detachedAnchors);
                        schedulingModel.OrphanedCustoms[custom.Guid] = new ScheduleDetachedPlacement
                        {
                            ParentRowGuid = custom.ParentRowGuid, Anchors = detachedAnchors
                        };
                    }
                    // Without a parent the activity is placed among the top-level nodes.
                    custom.ParentRowGuid = null;
                    target = desired;
                }
                // The insertion point comes from the remembered anchors. It is computed against
                // the target list as built so far, including customs inserted earlier in this
                // loop.
                target.Insert(AnchoredInsertIndex(custom, target, anchorsByCustom), node);
            }

            // Структура не затрагивается, если в смете изменились только показанные в графике данные.
            if (!SameStructure(schedulingModel.Activities, desired))
            {
                // Rebuilding happens only when the layout really differs. When only names or
                // quantities changed, the observable collections stay untouched and raise no
                // change events.
                ApplyStructure(schedulingModel.Activities, desired);
            }
        }

        /// <summary>
        /// A custom activity's anchors are the RowGuids of the non-custom siblings after it,
        /// nearest first; for siblings [A, c, B, C] with c custom, c gets [B, C]. Non-custom items
        /// without a RowGuid are skipped, and for a repeated RowGuid the first one met wins.
        /// Children are walked under every item, custom ones included.
        /// </summary>
        private static void CollectExisting(ObservableCollection<ScheduleActivityModel> items, Dictionary<string, ScheduleActivityModel> existingByRowGuid,
            List<ScheduleActivityModel> customActivities, Dictionary<ScheduleActivityModel, List<string>> anchorsByCustom)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var activity = items[i];
                if (activity.IsCustom)
                {
                    customActivities.Add(activity);
                    // Ссылки на сметные задачи, расположенные за задачей.
                    var anchors = new List<string>();
                    for (int j = i + 1; j < items.Count; j++)
                    {
                        if (!items[j].IsCustom && items[j].RowGuid != null) anchors.Add(items[j].RowGuid!);
                    }
                    anchorsByCustom[activity] = anchors;
                }
                else if (activity.RowGuid != null && !existingByRowGuid.ContainsKey(activity.RowGuid))
                {
                    existingByRowGuid[activity.RowGuid] = activity;
                }
                CollectExisting(activity.Items, existingByRowGuid, customActivities, anchorsByCustom);
            }
        }

        /// <summary>
        /// Позиция вставки пользовательской задачи: перед первой найденной сметной задачей,
        /// располагавшейся за ней. Если таких задач нет, задача размещается в конце раздела.
        /// </summary>
        private static int AnchoredInsertIndex(ScheduleActivityModel custom, List<ScheduleTreeNode> targetChildren, Dictionary<ScheduleActivityModel, List<string>> anchorsByCustom)
        {
            // Anchors are tried nearest first, so if the row right after the activity was removed
            // from the estimate, the next one decides. Example: anchors [B, C] and target [A, C];
            // B is absent and C is at index 1, so the activity goes between A and C. Only
            // non-custom children can be anchors.
            if (!anchorsByCustom.TryGetValue(custom, out var anchors)) return targetChildren.Count;
            foreach (var anchorGuid in anchors)
            {
                for (int i = 0; i < targetChildren.Count; i++)
                {
                    var child = targetChildren[i].Activity;
                    if (!child.IsCustom && child.RowGuid == anchorGuid) return i;
                }
            }
            return targetChildren.Count;
        }

        /// <summary>
        /// CloneModel rows become branch nodes, and RowModel or FlatRowModel rows become leaves.
        /// Any other row type is skipped together with its children, and its Guid is not marked
        /// used. An existing activity is reused only when its kind matches. When the kind does not
        /// match, the row Guid is still marked used, so the old activity is neither reused nor kept
        /// as a detached mirror.
        /// </summary>
        private static void AppendFromEstimating(List<ScheduleTreeNode> target, RowBase row, Dictionary<string, ScheduleActivityModel> existingByRowGuid, HashSet<string> usedRowGuids)
        {
            if (row is CloneModel)
            {
                usedRowGuids.Add(row.Guid);
                if (!existingByRowGuid.TryGetValue(row.Guid, out var activity) || !activity.IsBranch)
                {
                    // A new section activity starts expanded.
                    activity = new ScheduleActivityModel { RowGuid = row.Guid, IsBranch = true, IsExpanded = true };
                }
                activity.Code = row.Code;
                activity.ActivityName = row.RowName;
                var node = new ScheduleTreeNode { Activity = activity };
                // Children are appended under this node recursively, keeping estimate order.
                if (row.Items != null)
                {
                    foreach (var child in row.Items)
                    {
                        AppendFromEstimating(node.Children, child, existingByRowGuid, usedRowGuids);
                    }
                }
                target.Add(node);
            }
            else if (row is RowModel || row is FlatRowModel)
            {
                usedRowGuids.Add(row.Guid);
                if (!existingByRowGuid.TryGetValue(row.Guid, out var activity) || activity.IsBranch)
                {
                    // A fresh leaf is created only for a new row or one that changed kind; the
                    // assignments below refresh reused and new leaves alike.
                    activity = new ScheduleActivityModel { RowGuid = row.Guid };
                }
                activity.Code = row.Code;
                activity.ActivityName = row.RowName;
                activity.RowDimension = row.RowDimension;
                activity.Quantity = row.Quantity;
                // Нормы чел.-ч. и маш.-см. берутся из анализа расценки.
                activity.LaborNormHours = CalculateLaborNorm(row.RowAnalisys);
                activity.MechanizationNormShifts = CalculateMaxMechanizationNorm(row.RowAnalisys);
                // A missing unit price counts as 0.
                activity.UnitPrice = row.UnitPriceWithProfitRate ?? 0;
                // Machines and materials are rebuilt from the same analysis; a null analysis
                // yields empty desired lists, which clear the current ones.
                SyncMachineAllocations(activity, row.RowAnalisys);
                SyncMaterialAllocations(activity, row.RowAnalisys);
                target.Add(new ScheduleTreeNode { Activity = activity });
            }
        }

        /// <summary>
        /// Обновляет состав машин вида работ по машинам анализа расценки. Одноименные машины
        /// объединяются с наибольшей нормой; заданное ранее количество машин сохраняется.
        /// </summary>
        private static void SyncMachineAllocations(ScheduleActivityModel activity, AnalysisModel? analysis)
        {
            // Desired machine list in analysis order, one entry per distinct name.
            var desired = new List<MachineAllocationModel>();
            if (analysis != null)
            {
                foreach (var resource in analysis.Resources)
                {
                    if (resource.ResourceType != ResourceType.Mechanization) continue;
                    // Names are trimmed and blank names skipped; negative quantities are taken by
                    // absolute value before rounding.
                    var machineName = (resource.ResourceName ?? string.Empty).Trim();
                    if (machineName.Length == 0) continue;
                    var machineNorm = MathHelper.RoundTo4Digits(Math.Abs(resource.Quantity));
                    // Names match case-insensitively in the current culture, so two entries whose
                    // names differ only in letter case merge into one that keeps the first
                    // spelling and the larger norm.
                    var existing = desired.FirstOrDefault(machine => string.Equals(machine.Name, machineName, StringComparison.CurrentCultureIgnoreCase));
                    if (existing != null)
                    {
                        if (machineNorm > existing.Norm) existing.Norm = machineNorm;
                        continue;
                    }
                    desired.Add(new MachineAllocationModel { Name = machineName, Norm = machineNorm });
                }
            }

            // Counts entered earlier are carried over by name; only machines found in the current
            // list get an old Count.
            foreach (var machine in desired)
            {
                var kept = activity.MachineAllocations.FirstOrDefault(item => string.Equals(item.Name, machine.Name, StringComparison.CurrentCultureIgnoreCase));
                if (kept != null) machine.Count = kept.Count;
            }

            // The list is replaced only when the count differs or some item at the same position
            // differs by ContentEquals. A mere change of order therefore also counts as a change,
            // and an unchanged list keeps its objects.
            bool isChanged = activity.MachineAllocations.Count != desired.Count;
            if (!isChanged)
            {
                for (int i = 0; i < desired.Count; i++)
                {
                    if (!activity.MachineAllocations[i].ContentEquals(desired[i])) { isChanged = true; break; }
                }
            }
            if (!isChanged) return;

            activity.MachineAllocations.Clear();
            foreach (var machine in desired) activity.MachineAllocations.Add(machine);
        }

        /// <summary>
        /// Обновляет список расходуемых материалов вида работ по материалам анализа расценки.
        /// Материалы с одинаковыми именем и единицей измерения объединяются, нормы суммируются.
        /// Имя материала и ед. измерения сравниваются без учета регистра и краевых пробелов.
        /// </summary>
        private static void SyncMaterialAllocations(ScheduleActivityModel activity, AnalysisModel? analysis)
        {
            // Desired material list in analysis order, one entry per name and unit pair.
            var desired = new List<MaterialAllocationModel>();
            if (analysis != null)
            {
                foreach (var resource in analysis.Resources)
                {
                    if (resource.ResourceType != ResourceType.Material) continue;
                    var materialName = (resource.ResourceName ?? string.Empty).Trim();
                    if (materialName.Length == 0) continue;
                    // Negative quantities are taken by absolute value; the unit is trimmed, and a
                    // missing unit becomes an empty string, which is a valid key.
                    var norm = MathHelper.RoundTo4Digits(Math.Abs(resource.Quantity));
                    var materialDimension = (resource.ResourceDimension ?? string.Empty).Trim();
                    var existing = desired.FirstOrDefault(material =>
                        string.Equals(material.Name, materialName, StringComparison.CurrentCultureIgnoreCase)
                        && string.Equals(material.Dimension, materialDimension, StringComparison.CurrentCultureIgnoreCase));
                    if (existing != null)
                    {
                        // Matching norms add up. Example: two entries for the same material with
                        // norms 1.2 and 0.3 and units that differ only in case merge into one
                        // entry with norm 1.5, keeping the first spelling.
                        existing.Norm = MathHelper.RoundTo4Digits(existing.Norm + norm);
                    }
                    else
                    {
                        desired.Add(new MaterialAllocationModel { Name = materialName, Dimension = materialDimension, Norm = norm });
                    }
                }
            }

            // Same replacement rule as for machines: any difference in count or in any position
            // rebuilds the list; otherwise it is left as is.
            bool isChanged = activity.MaterialAllocations.Count != desired.Count;
            if (!isChanged)
            {
                for (int i = 0; i < desired.Count; i++)
                {
                    if (!activity.MaterialAllocations[i].ContentEquals(desired[i])) { isChanged = true; break; }
                }
            }
            if (!isChanged) return;

            activity.MaterialAllocations.Clear();
            foreach (var material in desired) activity.MaterialAllocations.Add(material);
        }

        /// <summary>
        /// Only estimate sections with a RowGuid are indexed; a later node with the same RowGuid
        /// overwrites an earlier one.
        /// </summary>
        private static void CollectBranchNodes(List<ScheduleTreeNode> nodes, Dictionary<string, ScheduleTreeNode> branchNodesByRowGuid)
        {
            foreach (var node in nodes)
            {
                if (node.Activity.IsBranch && node.Activity.RowGuid != null)
                {
                    branchNodesByRowGuid[node.Activity.RowGuid] = node;
                }
                CollectBranchNodes(node.Children, branchNodesByRowGuid);
            }
        }

        /// <summary>
        /// Compares level by level by reference. The tree counts as the same only when every
        /// position holds the very same activity object, so a reused activity with new text still
        /// matches.
        /// </summary>
        private static bool SameStructure(ObservableCollection<ScheduleActivityModel> current, List<ScheduleTreeNode> desired)
        {
            if (current.Count != desired.Count) return false;
            for (int i = 0; i < current.Count; i++)
            {
                if (!ReferenceEquals(current[i], desired[i].Activity)) return false;
                if (!SameStructure(current[i].Items, desired[i].Children)) return false;
            }
            return true;
        }

        /// <summary>
        /// Each level is cleared and refilled, and an activity's children are filled before the
        /// activity is added to its parent collection. The same activity objects are moved, so
        /// their links, splits and progress go with them.
        /// </summary>
        private static void ApplyStructure(ObservableCollection<ScheduleActivityModel> target, List<ScheduleTreeNode> desired)
        {
            target.Clear();
            foreach (var node in desired)
            {
                ApplyStructure(node.Activity.Items, node.Children);
                target.Add(node.Activity);
            }
        }

        // ============================================================
        //  Нормы трудозатрат и продолжительности
        // ============================================================

        /// <summary>
        /// Норма трудозатрат вида работ, чел.-ч./ед. изм.: время выполнения из анализа расценки.
        /// </summary>
        public static double CalculateLaborNorm(AnalysisModel? analysis)
        {
            // Null analysis gives 0; otherwise ExecutionTime is taken unchanged as the norm.
            return analysis == null ? 0 : analysis.ExecutionTime;
        }

        /// <summary>
        /// Наибольшая норма расхода машин в анализе расценки, маш.-см./ед. изм.
        /// </summary>
        public static double CalculateMaxMechanizationNorm(AnalysisModel? analysis)
        {
            // Only transport-equipment resources count, by absolute quantity; for quantities 0.2
            // and -0.5 the result is 0.5. Null analysis or no machines give 0.
            if (analysis == null) return 0;
            double max = 0;
            foreach (var resource in analysis.Resources)
            {
                if (resource.ResourceType != ResourceType.Mechanization) continue;
                if (Math.Abs(resource.Quantity) > max) max = Math.Abs(resource.Quantity);
            }
            return MathHelper.RoundTo4Digits(max);
        }

        /// <summary>
        /// Rounds to 9 decimals before taking the ceiling, so floating error cannot add a day:
        /// 2.0000000000004 gives 2, while 2.1 gives 3.
        /// </summary>
        public static int CeilingDays(double days)
        {
            return (int)Math.Ceiling(Math.Round(days, 9));
        }

        /// <summary>
        /// Продолжительность в рабочих днях по трудозатратам и числу исполнителей
        /// (смена — <see cref="HoursPerDay"/> ч), с округлением вверх до целого дня.
        /// </summary>
        /// <param name="totalHours">Трудозатраты, чел.-ч. (маш.-ч.).</param>
        /// <param name="workers">Количество исполнителей, чел. (маш.).</param>
        public static double CalculateDurationDays(double totalHours, int workers)
        {
            // Fewer than one worker is treated as one, and zero or negative hours give 0 days.
            // Example: 100 hours with 2 workers is 100 / 16 = 6.25, which becomes 7 days.
            if (workers < 1) workers = 1;
            if (totalHours <= 0) return 0;
            return CeilingDays(totalHours / (HoursPerDay * workers));
        }

        /// <summary>
        /// Продолжительность по работе машин: наибольшая из продолжительностей работы машин
        /// вида работ с учетом их количества.
        /// </summary>
        /// <param name="machines">Машины вида работ.</param>
        /// <param name="effectiveQuantity">Объем работ.</param>
        public static double CalculateMechanizationDays(System.Collections.Generic.IEnumerable<MachineAllocationModel> machines, double effectiveQuantity)
        {
            // Each machine's hours are its norm in shifts per unit times 8 hours times the
            // quantity, shared among its Count machines, with at least 1 machine; the slowest
            // machine decides. Example: norm 0.5, quantity 10 and 2 machines give 0.5 × 8 × 10 / 2
            // = 20 hours, which becomes 3 days. A null or empty list gives 0.
            if (machines == null) return 0;
            double maxMachineHours = 0;
            bool isFound = false;
            foreach (var machine in machines)
            {
                isFound = true;
                double machineHours = machine.Norm * HoursPerDay * effectiveQuantity / Math.Max(machine.Count, 1);
                if (machineHours > maxMachineHours) maxMachineHours = machineHours;
            }
            if (!isFound) return 0;

            return CalculateDurationDays(maxMachineHours, 1);
        }

        /// <summary>
        /// Продолжительность графика: наибольшее раннее окончание задач, не являющихся вышестоящими.
        /// </summary>
        public static double CalculateTotalDuration(SchedulingModel schedulingModel)
        {
            // Branches are skipped; an empty or branch-only tree gives 0.
            double totalDuration = 0;
            schedulingModel.IterateActivities(activity =>
            {
                if (!activity.IsBranch && activity.EarlyFinish > totalDuration) totalDuration = activity.EarlyFinish;
            });
            return totalDuration;
        }

        // ============================================================
        //  Деление задачи: перерывы
        // ============================================================

        /// <summary>
        /// Заменяет перечень перерывов задачи списком допустимых перерывов, если они различаются.
        /// </summary>
        public static void NormalizeSplits(ScheduleActivityModel activity)
        {
            // A null activity or a missing or empty split list is left alone.
            if (activity == null || activity.Splits == null || activity.Splits.Count == 0) return;
            var valid = activity.ValidSplits();
            // The list is rewritten only when ValidSplits differs in count or in any position, so
            // an already valid list keeps its own objects.
            bool isChanged = valid.Count != activity.Splits.Count;
            if (!isChanged)
            {
                for (int i = 0; i < valid.Count; i++)
                {
                    if (!valid[i].ContentEquals(activity.Splits[i])) { isChanged = true; break; }
                }
            }
            if (!isChanged) return;
            activity.Splits.Clear();
            foreach (var split in valid) activity.Splits.Add(split);
        }

        /// <summary>
        /// Вставляет в задачу перерыв, начинающийся с заданного дня графика. Если день приходится
        /// на существующий перерыв, этот перерыв продлевается.
        /// </summary>
        /// <param name="activity">Вид работ, который делится.</param>
        /// <param name="dayNumber">День графика, в который вставляется перерыв.</param>
        /// <param name="gapDays">Длительность перерыва.</param>
        public static bool SplitActivity(ScheduleActivityModel activity, int dayNumber, int gapDays)
        {
            // Null, branch and milestone activities and gaps shorter than a day are refused. after
            // is how far the chosen day lies from the activity's first day, so a day on or before
            // the first day cannot split anything.
            if (activity == null || activity.IsBranch || activity.IsMilestone || gapDays < 1) return false;
            int after = dayNumber - activity.StartDayNumber;      // смещение дня от начала задачи
            if (after <= 0) return false;

            // leading is the number of working days already passed, and ownTime is the number of
            // schedule days taken by work and gaps so far. Example: start day 5 with one split
            // After 3, Gap 2. Day 9 gives after 4, which is past the 3-day chunk but inside the
            // gap (4 < 5), so that gap grows. Day 11 gives after 6, which is beyond the gap, so
            // local = 3 + (6 − 5) = 4.
            int leading = 0;
            int ownTime = 0;
            foreach (var split in activity.ValidSplits())
            {
                int chunk = split.After - leading;
                // The day falls inside a chunk of work, so the new gap will cut that chunk.
                if (after <= ownTime + chunk) break;     // день приходится на отрезок работ
                ownTime += chunk;
                leading = split.After;
                if (after < ownTime + split.Gap)
                {
                    // День приходится на существующий перерыв: перерыв продлевается.
                    foreach (var existing in activity.Splits)
                    {
                        // The entry is looked up in Splits itself by its After value, and that
                        // entry's Gap grows; when no entry has that After, nothing changes and
                        // false is returned.
                        if (existing.After == split.After) { existing.Gap += gapDays; return true; }
                    }
                    return false;
                }
                ownTime += split.Gap;
            }
            // local counts the working days before the new gap. It must leave work on both sides,
            // so 0 or any value of DurationDays or more is refused.
            int local = leading + (after - ownTime);      // позиция перерыва в днях работы задачи
            if (local <= 0 || local >= activity.DurationDays) return false;

            // The new split is appended and the whole list normalized.
            activity.Splits.Add(new ScheduleSplitModel { After = local, Gap = gapDays });
            NormalizeSplits(activity);
            return true;
        }

        /// <summary>
        /// Удаляет все перерывы задачи.
        /// </summary>
        public static bool JoinActivity(ScheduleActivityModel activity)
        {
            // Returns false when there was nothing to remove.
            if (activity == null || activity.Splits == null || activity.Splits.Count == 0) return false;
            activity.Splits.Clear();
            return true;
        }

        /// <summary>
        /// Устанавливает перерыв перед отрезком задачи с заданным номером (1-й отрезок не имеет
        /// предыдущего перерыва; перерыв меньше одного дня удаляет перерыв).
        /// </summary>
        public static bool SetGapBeforeSegment(ScheduleActivityModel activity, int segmentIndex, int gapDays)
        {
            // segmentIndex k uses the k-th valid split (valid[k − 1]), the gap before the segment
            // that follows it. Example with splits at After 3 and After 7: index 2 targets
            // position 7. Indexes below 1 or above the number of splits return false.
            if (activity == null || segmentIndex < 1) return false;
            var valid = activity.ValidSplits();
            if (segmentIndex > valid.Count) return false;
            // Every raw split at that position is removed, and then one is added when gapDays is
            // at least 1, so duplicates at one position collapse into one.
            int dayPosition = valid[segmentIndex - 1].After;
            // Удаляются все перерывы в той же позиции.
            for (int i = activity.Splits.Count - 1; i >= 0; i--)
            {
                if (activity.Splits[i].After == dayPosition) activity.Splits.RemoveAt(i);
            }
            if (gapDays >= 1) activity.Splits.Add(new ScheduleSplitModel { After = dayPosition, Gap = gapDays });
            NormalizeSplits(activity);
            return true;
        }

        /// <summary>
        /// Дата, отстоящая от начальной на заданное число рабочих дней (суббота и воскресенье — выходные).
        /// </summary>
        public static DateTime AddWorkingDays(DateTime startDate, int workingDays)
        {
            // A start on a weekend first moves to the next Monday, then each counted day steps
            // forward over Saturdays and Sundays. Example: Friday + 1 gives Monday, and Saturday +
            // 0 gives Monday. Zero or negative counts only do the weekend move.
            var date = startDate;
            while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) date = date.AddDays(1);
            for (int i = 0; i < workingDays; i++)
            {
                date = date.AddDays(1);
                while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) date = date.AddDays(1);
            }
            return date;
        }

        /// <summary>
        /// Дата дня графика с заданным номером.
        /// </summary>
        public static DateTime DateOfScheduleDay(SchedulingModel scheduling, int dayNumber)
        {
            // On a plain calendar day 1 is StartDate itself. Any other calendar type counts
            // weekdays, where day 1 is the first weekday on or after StartDate; starting on a
            // Friday, day 2 is the next Monday.
            if (scheduling.CalendarType == ScheduleCalendarType.CalendarDays)
            {
                return scheduling.StartDate.AddDays(dayNumber - 1);
            }
            return AddWorkingDays(scheduling.StartDate, dayNumber - 1);
        }

        // ============================================================
        //  Сетевой график: расчет критического пути (CPM)
        // ============================================================

        /// <summary>
        /// Расчет ранних и поздних начал и окончаний работ (в днях), общего и свободного
        /// резервов времени и признака критичности с учетом видов связей и задержек.
        /// </summary>
        public static void CalculateCriticalPath(SchedulingModel schedulingModel)
        {
            // An empty schedule leaves all values as they were.
            var leaves = schedulingModel.GetLeaves();
            if (leaves.Count == 0) return;

            // Leaves are processed in topological order, so each predecessor's early dates are set
            // before a successor reads them. In a cycle the rest follow tree order and read
            // whatever their predecessors hold at that point.
            var ordered = GetTopologicalOrder(schedulingModel);
            var leavesByGuid = new Dictionary<string, ScheduleActivityModel>();
            // Only leaves are in this map, so links to anything else are ignored in every pass.
            foreach (var leaf in ordered) leavesByGuid[leaf.Guid] = leaf;

            // Прямой проход: ранние начала.
            foreach (var activity in ordered)
            {
                // Each link gives a lower bound for the start, and finish constraints are turned
                // into start bounds by subtracting the activity's own span. Example: FF with
                // predecessor EarlyFinish 10, lag 2 and span 3 needs a start of at least 9; SS
                // with predecessor start 4 and lag 1 needs a start of at least 5. The largest
                // bound wins, and a start is never below 0.
                double earlyStart = 0;
                double ownSpan = activity.SpanDays;
                foreach (var link in activity.Links)
                {
                    if (!leavesByGuid.TryGetValue(link.PredecessorGuid, out var predecessor)) continue;
                    double value;
                    switch (link.LinkType)
                    {
                        case ScheduleLinkType.SS:
                            value = predecessor.EarlyStart + link.Lag;
                            break;
                        case ScheduleLinkType.FF:
                            value = predecessor.EarlyFinish + link.Lag - ownSpan;
                            break;
                        case ScheduleLinkType.SF:
                            value = predecessor.EarlyStart + link.Lag - ownSpan;
                            break;
                        default:
                            value = predecessor.EarlyFinish + link.Lag;
                            break;
                    }
                    if (value > earlyStart) earlyStart = value;
                }
                activity.EarlyStart = Math.Max(earlyStart, 0);
            }

            // Total duration is taken after the forward pass and serves as the latest finish for
            // activities without successors.
            double totalDuration = CalculateTotalDuration(schedulingModel);
            // Successor lists keyed by predecessor Guid, holding only links between leaves.
            var successorLinks = BuildSuccessorLinks(schedulingModel, leavesByGuid);

            // Обратный проход: поздние начала и общий резерв.
            for (int i = ordered.Count - 1; i >= 0; i--)
            {
                var activity = ordered[i];
                double ownSpan = activity.SpanDays;
                double lateStart = totalDuration;
                if (successorLinks.TryGetValue(activity.Guid, out var links))
                {
                    foreach (var successorLink in links)
                    {
                        var successor = successorLink.Successor;
                        double lag = successorLink.Link.Lag;
                        double value;
                        switch (successorLink.Link.LinkType)
                        {
                            case ScheduleLinkType.SS:
                                value = successor.LateStart - lag + ownSpan;
                                break;
                            case ScheduleLinkType.FF:
                                value = successor.LateFinish - lag;
                                break;
                            case ScheduleLinkType.SF:
                                value = successor.LateFinish - lag + ownSpan;
                                break;
                            default:
                                value = successor.LateStart - lag;
                                break;
                        }
                        if (value < lateStart) lateStart = value;
                    }
                }
                activity.LateStart = lateStart - ownSpan;
                activity.TotalFloat = MathHelper.RoundTo4Digits(activity.LateStart - activity.EarlyStart);
                // An activity is critical when its rounded total float is within 1e-4 of zero.
                activity.IsCritical = Math.Abs(activity.TotalFloat) < 1e-4;
            }

            // Свободный резерв и номера дней начала и окончания.
            foreach (var activity in ordered)
            {
                // Free float starts as the gap to the end of the schedule and shrinks to the slack
                // of each link. Example: FS with successor EarlyStart 12, own EarlyFinish 9 and
                // lag 1 leaves 2 days. Negative results are clamped to 0.
                double freeFloat = totalDuration - activity.EarlyFinish;
                if (successorLinks.TryGetValue(activity.Guid, out var links))
                {
                    foreach (var successorLink in links)
                    {
                        var successor = successorLink.Successor;
                        double lag = successorLink.Link.Lag;
                        double value;
                        switch (successorLink.Link.LinkType)
                        {
                            case ScheduleLinkType.SS:
                                value = successor.EarlyStart - activity.EarlyStart - lag;
                                break;
                            case ScheduleLinkType.FF:
                                value = successor.EarlyFinish - activity.EarlyFinish - lag;
                                break;
                            case ScheduleLinkType.SF:
                                value = successor.EarlyFinish - activity.EarlyStart - lag;
                                break;
                            default:
                                value = successor.EarlyStart - activity.EarlyFinish - lag;
                                break;
                        }
                        if (value < freeFloat) freeFloat = value;
                    }
                }
                activity.FreeFloat = MathHelper.RoundTo4Digits(Math.Max(freeFloat, 0));

                // День окончания — округленное вверх окончание; день начала отсчитывается от него
                // назад на округленную длительность.
                int span = Math.Max(CeilingDays(activity.SpanDays), 1);
                // Example: EarlyFinish 4.5 with span 2.5 rounds to a 3-day span, so
                // FinishDayNumber is 5 and StartDayNumber is 3. Every day number is at least 1, so
                // a zero-length activity at time 0 lands on day 1.
                activity.FinishDayNumber = Math.Max(CeilingDays(activity.EarlyFinish), 1);
                activity.StartDayNumber = Math.Max(activity.FinishDayNumber - span + 1, 1);
                // Late day numbers are derived the same way from LateFinish and the same rounded
                // span.
                activity.LateFinishDayNumber = Math.Max(CeilingDays(activity.LateFinish), 1);
                activity.LateStartDayNumber = Math.Max(activity.LateFinishDayNumber - span + 1, 1);
            }
        }

        // ============================================================
        //  Сводка вышестоящих задач и порядок задач
        // ============================================================

        private static void CalculateBranchSpans(System.Collections.Generic.IList<ScheduleActivityModel> items)
        {
            // Post-order, so nested branches are summarized before their parent reads them. A
            // branch spans from its earliest child start to its latest child finish and is
            // critical when any child is. Children with StartDayNumber 0 or less are ignored, and
            // a branch with none left gets 0 for both days. Leaves keep what the critical path
            // set.
            foreach (var activity in items)
            {
                if (!activity.IsBranch) continue;
                CalculateBranchSpans(activity.Items);
                int start = int.MaxValue;
                int finish = 0;
                bool isCritical = false;
                foreach (var child in activity.Items)
                {
                    if (child.StartDayNumber <= 0) continue;
                    if (child.StartDayNumber < start) start = child.StartDayNumber;
                    if (child.FinishDayNumber > finish) finish = child.FinishDayNumber;
                    isCritical = isCritical || child.IsCritical;
                }
                activity.StartDayNumber = finish > 0 ? start : 0;
                activity.FinishDayNumber = finish;
                activity.IsCritical = isCritical;
            }
        }

        /// <summary>
        /// Топологическая упорядоченность: предшественник всегда раньше своих последующих задач.
        /// Связи с нерасчетными задачами не учитываются; при циклических связях оставшиеся
        /// задачи добавляются в исходном порядке.
        /// </summary>
        public static List<ScheduleActivityModel> GetTopologicalOrder(SchedulingModel schedulingModel)
        {
            // Repeated passes over the leaves in tree order. Each pass takes every leaf whose leaf
            // predecessors are all done, and a leaf taken early in a pass can unblock a later one
            // in the same pass. Links to non-leaves never block anything.
            var leaves = schedulingModel.GetLeaves();
            var ordered = new List<ScheduleActivityModel>();
            var done = new HashSet<string>();
            var leafGuids = new HashSet<string>(leaves.Select(leaf => leaf.Guid));
            while (ordered.Count < leaves.Count)
            {
                bool isProgress = false;
                foreach (var leaf in leaves)
                {
                    if (done.Contains(leaf.Guid)) continue;
                    bool isReady = true;
                    foreach (var link in leaf.Links)
                    {
                        if (!done.Contains(link.PredecessorGuid) && leafGuids.Contains(link.PredecessorGuid)) { isReady = false; break; }
                    }
                    if (!isReady) continue;
                    ordered.Add(leaf);
                    done.Add(leaf.Guid);
                    isProgress = true;
                }
                // Without this the while loop would never end once a cycle leaves no leaf ready.
                if (!isProgress)
                {
                    // Циклическая ссылка — остаток графика добавляется в исходном порядке.
                    foreach (var leaf in leaves)
                    {
                        if (!done.Contains(leaf.Guid)) { ordered.Add(leaf); done.Add(leaf.Guid); }
                    }
                    break;
                }
            }
            return ordered;
        }

        /// <summary>
        /// A node of the desired tree built during sync: the activity to place and the nodes that
        /// become its Items.
        /// </summary>
        private class ScheduleTreeNode
        {
            public ScheduleActivityModel Activity = null!;
            public List<ScheduleTreeNode> Children = new List<ScheduleTreeNode>();
        }

        /// <summary>
        /// One link seen from its predecessor: the successor that declared the link, and the link
        /// itself.
        /// </summary>
        private class SuccessorLink
        {
            public ScheduleActivityModel Successor = null!;
            public ScheduleLinkModel Link = null!;
        }

        /// <summary>
        /// Turns each leaf's own Links into lists keyed by predecessor Guid, so the backward and
        /// free-float passes see the same graph as the forward pass. Links whose predecessor is not
        /// in the leaf map are skipped, and each list follows tree order.
        /// </summary>
        private static Dictionary<string, List<SuccessorLink>> BuildSuccessorLinks(SchedulingModel schedulingModel, Dictionary<string, ScheduleActivityModel> leavesByGuid)
        {
            var result = new Dictionary<string, List<SuccessorLink>>();
            foreach (var activity in schedulingModel.GetLeaves())
            {
                foreach (var link in activity.Links)
                {
                    if (!leavesByGuid.ContainsKey(link.PredecessorGuid)) continue;
                    if (!result.TryGetValue(link.PredecessorGuid, out var list))
                    {
                        list = new List<SuccessorLink>();
                        result[link.PredecessorGuid] = list;
                    }
                    list.Add(new SuccessorLink { Successor = activity, Link = link });
                }
            }
            return result;
        }

        /// <summary>
        /// Проверка, зависит ли вид работ от искомой задачи в графе связей (исключает циклы).
        /// </summary>
        public static bool DependsOn(ScheduleActivityModel activity, ScheduleActivityModel possibleAncestor)
        {
            // Depth-first search backward along predecessor links, resolving each Guid through
            // activity.Owner; unknown Guids are skipped, and a visited Guid is not expanded twice.
            // It returns true when possibleAncestor is reached, including when it is the activity
            // itself. A null argument or a missing Owner gives false.
            if (activity == null || possibleAncestor == null || activity.Owner == null) return false;
            var visited = new HashSet<string>();
            var stack = new Stack<ScheduleActivityModel>();
            stack.Push(activity);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current.Guid == possibleAncestor.Guid) return true;
                if (!visited.Add(current.Guid)) continue;
                foreach (var link in current.Links)
                {
                    var predecessor = activity.Owner.FindActivity(link.PredecessorGuid);
                    if (predecessor != null) stack.Push(predecessor);
                }
            }
            return false;
        }

        // ============================================================
        //  Разбор текста связей предшественников
        // ============================================================

        // Например, 2, 2ss, 2ff+3, 2fs-1,5д, 2орг (после приведения к нижнему регистру).
        // Вид связи ss, ff, sf (без указания — fs), задержка и организационный признак.
        private static readonly Regex LinkPattern = new Regex(@"(\d+)(fs|ss|ff|sf)?([+-]\d+(?:[.,]\d+)?)?(?:дни|дн|д|days|d)?(орг)?");

        // Разделитель машин: ";" или "," вне десятичных чисел.
        private static readonly Regex MachineSeparator = new Regex(@";|,(?!\d)|(?<!\d),");

        /// <summary>
        /// Writes a link in the form LinkPattern reads. A finish-to-start link with zero lag is
        /// just the number, plus OrganizationalMark when set. Any other link gets its type code and
        /// a signed lag: number 3, SS, lag 1.5 gives "3ss+1.5", and FS with lag −2
        /// gives "3fs-2". The lag uses invariant culture and at most two decimals, so 0.333 is
        /// written as 0.33.
        /// </summary>
        public static string FormatLink(int predecessorNumber, ScheduleLinkModel link)
        {
            var org = link.IsOrganizational ? OrganizationalMark : string.Empty;
            if (link.LinkType == ScheduleLinkType.FS && link.Lag == 0) return predecessorNumber + org;
            var code = link.LinkType switch
            {
                ScheduleLinkType.SS => "ss",
                ScheduleLinkType.FF => "ff",
                ScheduleLinkType.SF => "sf",
                _ => "fs",
            };
            string lag = string.Empty;
            if (link.Lag > 0) lag = "+" + link.Lag.ToString("0.##", CultureInfo.InvariantCulture);
            else if (link.Lag < 0) lag = "-" + Math.Abs(link.Lag).ToString("0.##", CultureInfo.InvariantCulture);
            return $"{predecessorNumber}{code}{lag}{org}";
        }

        /// <summary>
        /// Разбирает текст предшественников: номера задач с необязательными видом связи, задержкой
        /// и организационным признаком. Вышестоящие задачи, сама задача, повторы и связи,
        /// создающие цикл, пропускаются.
        /// </summary>
        public static List<ScheduleLinkModel> ParseLinks(ScheduleActivityModel activity, SchedulingModel schedulingModel, string? text)
        {
            // An empty or null text gives an empty list.
            var result = new List<ScheduleLinkModel>();
            var done = new HashSet<string>();
            if (string.IsNullOrEmpty(text)) return result;
            // Spaces and tabs are removed and the text is lower-cased, so "2 SS + 3" is read as
            // "2ss+3". Every LinkPattern match is taken in order; text between matches is ignored,
            // and a unit word after the lag is matched and dropped.
            var normalized = text!.Replace(" ", string.Empty).Replace("\t", string.Empty).ToLowerInvariant();
            var matches = LinkPattern.Matches(normalized);
            foreach (Match match in matches)
            {
                if (!int.TryParse(match.Groups[1].Value, out var predecessorNumber)) continue;
                var linkType = ScheduleLinkType.FS;
                switch (match.Groups[2].Value)
                {
                    case "ss": linkType = ScheduleLinkType.SS; break;
                    case "ff": linkType = ScheduleLinkType.FF; break;
                    case "sf": linkType = ScheduleLinkType.SF; break;
                }
                double lag = 0;
                // Comma decimals are accepted: "-1,5" is read as −1.5. Without a lag group the lag
                // stays 0.
                if (match.Groups[3].Success && double.TryParse(match.Groups[3].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var lagValue))
                {
                    lag = lagValue;
                }

                ScheduleActivityModel? predecessor = null;
                // Numbers are those set by DeepUpdate; the first activity in tree order with that
                // number is used.
                schedulingModel.IterateActivities(item => { if (predecessor == null && item.Number == predecessorNumber) predecessor = item; });
                if (predecessor == null || predecessor.IsBranch) continue;
                if (predecessor.Guid == activity.Guid) continue;
                if (done.Contains(predecessor.Guid)) continue;
                // A link is refused when the predecessor already depends on this activity, because
                // it would close a cycle.
                if (DependsOn(predecessor, activity)) continue;

                // Only the first link to each predecessor is kept, so "2ss, 2ff" yields only the
                // SS link.
                done.Add(predecessor.Guid);
                result.Add(new ScheduleLinkModel
                {
                    PredecessorGuid = predecessor.Guid,
                    LinkType = linkType,
                    Lag = lag,
                    IsOrganizational = match.Groups[4].Success,
                });
            }
            return result;
        }

        /// <summary>
        /// Разбирает текст распределения машин: имена через ";" или "," с необязательным
        /// количеством в квадратных скобках. Количество машин, не указанных в тексте, обнуляется.
        /// Для пользовательских задач неизвестные машины добавляются, а не указанные — удаляются.
        /// </summary>
        public static void ParseMachines(ScheduleActivityModel activity, string? text)
        {
            // All counts are reset first, so machines that the text no longer mentions end with
            // Count 0.
            foreach (var allocation in activity.MachineAllocations) allocation.Count = 0;
            var found = new List<MachineAllocationModel>();
            // Example: "Crane [2]; Truck, Loader [1]" gives three parts. A comma between two
            // digits does not split, so "Pump 1,5 [1]" stays one part.
            foreach (var part in MachineSeparator.Split(text ?? string.Empty))
            {
                var normalized = part.Trim();
                if (normalized.Length == 0) continue;
                int count = 0;
                string machineName = normalized;
                int suffix = normalized.LastIndexOf('[');
                // A trailing bracket gives the count: "Crane [2]" becomes name "Crane" and count
                // 2. A non-number or negative value leaves the count at 0, but the bracket is
                // still cut from the name.
                if (suffix >= 0 && normalized.EndsWith("]"))
                {
                    if (int.TryParse(normalized.Substring(suffix + 1, normalized.Length - suffix - 2).Trim(), out var parsed) && parsed >= 0) count = parsed;
                    machineName = normalized.Substring(0, suffix).Trim();
                }
                if (machineName.Length == 0) continue;
                // Names match the existing allocations case-insensitively in the current culture.
                var existing = activity.MachineAllocations.FirstOrDefault(machine => string.Equals(machine.Name, machineName, StringComparison.CurrentCultureIgnoreCase));
                if (existing != null)
                {
                    existing.Count = count;
                    found.Add(existing);
                }
                else if (activity.IsCustom)
                {
                    // Для пользовательских задач машина из текста создается с нулевой нормой.
                    var added = new MachineAllocationModel { Name = machineName, Norm = 0, Count = count };
                    activity.MachineAllocations.Add(added);
                    found.Add(added);
                }
            }
            // Only custom activities lose the allocations the text no longer mentions;
            // estimate-driven activities keep their list as SyncMachineAllocations built it.
            if (activity.IsCustom)
            {
                for (int i = activity.MachineAllocations.Count - 1; i >= 0; i--)
                {
                    if (!found.Contains(activity.MachineAllocations[i])) activity.MachineAllocations.RemoveAt(i);
                }
            }
        }

        // ============================================================
        //  Статистика трудовых ресурсов
        // ============================================================

        public class WorkforceStatistics
        {
            /// <summary>
            /// Average workers per schedule day, counting every day of the profile.
            /// </summary>
            public double Average;
            public int Peak;
            public int TotalDays;
            /// <summary>
            /// Days whose worker count is at least the average.
            /// </summary>
            public int DaysAboveAverage;
            /// <summary>
            /// Average divided by peak; 0 when the peak is 0.
            /// </summary>
            public double K1;
            /// <summary>
            /// Share of days at or above the average; 0 for an empty profile.
            /// </summary>
            public double K2;
        }

        /// <summary>
        /// A null or empty profile returns all zeros. Example: [2, 4, 6] gives sum 12, average 4
        /// and peak 6, so K1 is 4 / 6 = 0.6667; two days reach the average, so K2 is 2 / 3 =
        /// 0.6667.
        /// </summary>
        public static WorkforceStatistics CalculateWorkforceStatistics(IList<int> profile)
        {
            var result = new WorkforceStatistics();
            if (profile == null || profile.Count == 0) return result;
            int sum = 0;
            foreach (var value in profile)
            {
                sum += value;
                if (value > result.Peak) result.Peak = value;
            }
            result.TotalDays = profile.Count;
            result.Average = (double)sum / profile.Count;
            foreach (var value in profile)
            {
                if (value >= result.Average) result.DaysAboveAverage++;
            }
            result.K1 = result.Peak > 0 ? MathHelper.RoundTo4Digits(result.Average / result.Peak) : 0;
            result.K2 = result.TotalDays > 0 ? MathHelper.RoundTo4Digits((double)result.DaysAboveAverage / result.TotalDays) : 0;
            return result;
        }

        /// <summary>
        /// Численность рабочих по дням графика: рабочие вида работ учитываются в каждый его рабочий день.
        /// </summary>
        public static List<int> BuildWorkforceProfile(SchedulingModel schedulingModel)
        {
            // One entry per schedule day, and the working-day indexes that GetWorkingDays returns
            // are used directly as list positions. Leaves with no workers add nothing. Example: 3
            // workers on days 0–4 and 2 workers on days 3–6 give 5 on days 3 and 4, which is the
            // peak.
            var leaves = schedulingModel.GetLeaves();
            int totalDays = CeilingDays(CalculateTotalDuration(schedulingModel));
            var profile = new List<int>(new int[Math.Max(totalDays, 0)]);
            foreach (var leaf in leaves)
            {
                if (leaf.Workers <= 0) continue;
                foreach (var day in leaf.GetWorkingDays(totalDays)) profile[day] += leaf.Workers;
            }
            return profile;
        }

        // ============================================================
        //  Потребность в ресурсах по дням
        // ============================================================

        public class MachineUsage
        {
            /// <summary>
            /// Name is the trimmed name as first met. FirstDay and LastDay count from 1 and stay 0
            /// when the machine is never used. Profile holds the machines working on each schedule
            /// day.
            /// </summary>
            public string Name;
            public int Peak;
            public int MachineDays;
            public double NormShifts;
            /// <summary>
            /// Sum over activities of the norm shifts their allocated machines cannot deliver in
            /// their working days.
            /// </summary>
            public double ShortageShifts;
            public int FirstDay;
            public int LastDay;
            public int SpanDays;
            public List<int> Profile = new List<int>();
        }

        public class MaterialUsage
        {
            /// <summary>
            /// Materials are identified by name and unit together. FirstDay and LastDay count from
            /// 1, and Profile holds the quantity for each schedule day.
            /// </summary>
            public string Name;
            public string Dimension;
            public double Peak;
            public double Total;
            /// <summary>
            /// Total divided by SpanDays, so idle days between the first and last use lower the
            /// average.
            /// </summary>
            public double Average;
            public int FirstDay;
            public int LastDay;
            public int SpanDays;
            public List<double> Profile = new List<double>();
        }

        /// <summary>
        /// Потребность в машинах по дням графика и нехватка машиносмен относительно норм:
        /// машины вида работ учитываются в каждый его рабочий день.
        /// </summary>
        public static List<MachineUsage> BuildMachineUsage(SchedulingModel schedulingModel)
        {
            var result = new List<MachineUsage>();
            // Case-insensitive by name, so allocations that differ only in letter case share one
            // entry.
            var byName = new Dictionary<string, MachineUsage>(StringComparer.CurrentCultureIgnoreCase);
            var leaves = schedulingModel.GetLeaves();
            int totalDays = CeilingDays(CalculateTotalDuration(schedulingModel));
            foreach (var leaf in leaves)
            {
                var workingDays = leaf.GetWorkingDays(totalDays);
                foreach (var allocation in leaf.MachineAllocations)
                {
                    var machineName = (allocation.Name ?? string.Empty).Trim();
                    if (machineName.Length == 0) continue;
                    // An entry is created even for allocations with no machines; it is removed
                    // below if nothing is ever placed in it.
                    if (!byName.TryGetValue(machineName, out var usage))
                    {
                        usage = new MachineUsage { Name = machineName };
                        for (int i = 0; i < totalDays; i++) usage.Profile.Add(0);
                        byName[machineName] = usage;
                        result.Add(usage);
                    }
                    if (allocation.Count <= 0) continue;
                    foreach (var day in workingDays) usage.Profile[day] += allocation.Count;
                    // Shortage compares the needed shifts with what the machines can give.
                    // Example: norm 0.5 and quantity 40 need 20 shifts; 2 machines over 8 working
                    // days give 16, so 4 shifts are short. A 1e-6 margin ignores float residue.
                    double normShifts = allocation.Norm * leaf.WorkQuantity;
                    double capacity = allocation.Count * workingDays.Count;
                    usage.NormShifts += normShifts;
                    if (normShifts > capacity + 0.000001) usage.ShortageShifts += normShifts - capacity;
                }
            }
            // Walks backwards so RemoveAt does not shift entries still to be checked.
            for (int i = result.Count - 1; i >= 0; i--)
            {
                var usage = result[i];
                usage.NormShifts = MathHelper.RoundTo4Digits(usage.NormShifts);
                usage.ShortageShifts = MathHelper.RoundTo4Digits(usage.ShortageShifts);
                for (int day = 0; day < usage.Profile.Count; day++)
                {
                    int value = usage.Profile[day];
                    if (value <= 0) continue;
                    usage.MachineDays += value;
                    if (value > usage.Peak) usage.Peak = value;
                    // The first and last used days are stored counting from 1.
                    if (usage.FirstDay == 0) usage.FirstDay = day + 1;
                    usage.LastDay = day + 1;
                }
                if (usage.Peak == 0) { result.RemoveAt(i); continue; }
                usage.SpanDays = usage.LastDay - usage.FirstDay + 1;
            }
            return result;
        }

        /// <summary>
        /// The control character separates the two parts, so name "ab" with unit "c" cannot collide
        /// with name "a" with unit "bc".
        /// </summary>
        private static string MaterialKey(string name, string dimension)
        {
            return name + "\u0001" + dimension;
        }

        /// <summary>
        /// Потребность в материалах по дням графика: расход материала вида работ распределяется
        /// равномерно по его рабочим дням.
        /// </summary>
        public static List<MaterialUsage> BuildMaterialUsage(SchedulingModel schedulingModel)
        {
            var result = new List<MaterialUsage>();
            // The key comparer is case-insensitive, so name and unit both match regardless of
            // case.
            var byName = new Dictionary<string, MaterialUsage>(StringComparer.CurrentCultureIgnoreCase);
            var leaves = schedulingModel.GetLeaves();
            int totalDays = CeilingDays(CalculateTotalDuration(schedulingModel));
            foreach (var leaf in leaves)
            {
                if (leaf.MaterialAllocations.Count == 0) continue;
                var workingDays = leaf.GetWorkingDays(totalDays);
                if (workingDays.Count == 0) continue;
                foreach (var material in leaf.MaterialAllocations)
                {
                    var materialName = (material.Name ?? string.Empty).Trim();
                    if (materialName.Length == 0) continue;
                    // A material's need is spread evenly over the activity's working days.
                    // Example: norm 2 per unit, quantity 30 and 5 working days give 12 per day.
                    // Zero or negative amounts are skipped.
                    double dailyAmount = material.Norm * leaf.WorkQuantity / workingDays.Count;
                    if (dailyAmount <= 0) continue;
                    var materialDimension = (material.Dimension ?? string.Empty).Trim();
                    var key = MaterialKey(materialName, materialDimension);
                    if (!byName.TryGetValue(key, out var usage))
                    {
                        usage = new MaterialUsage { Name = materialName, Dimension = materialDimension };
                        for (int i = 0; i < totalDays; i++) usage.Profile.Add(0);
                        byName[key] = usage;
                        result.Add(usage);
                    }
                    foreach (var day in workingDays) usage.Profile[day] += dailyAmount;
                }
            }
            for (int i = result.Count - 1; i >= 0; i--)
            {
                var usage = result[i];
                for (int day = 0; day < usage.Profile.Count; day++)
                {
                    double value = usage.Profile[day];
                    // Values up to 1e-9 count as no use, so float residue does not stretch the
                    // first or last day.
                    if (value <= 0.000000001) continue;
                    usage.Total += value;
                    if (value > usage.Peak) usage.Peak = value;
                    if (usage.FirstDay == 0) usage.FirstDay = day + 1;
                    usage.LastDay = day + 1;
                }
                if (usage.Peak <= 0.000000001) { result.RemoveAt(i); continue; }
                usage.SpanDays = usage.LastDay - usage.FirstDay + 1;
                // SpanDays is at least 1 here, because an entry without any used day was removed
                // above.
                usage.Average = usage.Total / usage.SpanDays;
            }
            return result;
        }

        // ============================================================
        //  График финансирования
        // ============================================================

        /// <summary>
        /// Стоимость работ по дням графика: стоимость вида работ распределяется равномерно по
        /// его рабочим дням; задача без рабочих дней относится на день своего окончания.
        /// </summary>
        public static List<double> BuildFinancialProfile(SchedulingModel schedulingModel, out int valuedActivities)
        {
            // valuedActivities counts the leaves whose TotalValue is not 0, negative ones
            // included.
            valuedActivities = 0;
            int totalDays = CeilingDays(CalculateTotalDuration(schedulingModel));
            var daily = new List<double>();
            for (int i = 0; i < totalDays; i++) daily.Add(0);
            foreach (var activity in schedulingModel.GetLeaves())
            {
                double value = activity.TotalValue;
                if (value == 0) continue;
                valuedActivities++;
                var workingDays = activity.GetWorkingDays(totalDays);
                if (workingDays.Count == 0)
                {
                    // Стоимость задачи без рабочих дней относится на день окончания.
                    if (daily.Count == 0) daily.Add(0);
                    // When the schedule has no days, one entry is created to hold the value. The
                    // finish day is clamped into range, so a FinishDayNumber of 0 lands on the
                    // first entry.
                    int last = activity.FinishDayNumber - 1;
                    last = Math.Max(0, Math.Min(last, daily.Count - 1));
                    daily[last] += value;
                }
                else
                {
                    // Example: a value of 1000 over 4 working days adds 250 to each of those days.
                    double part = value / workingDays.Count;
                    foreach (var day in workingDays) daily[day] += part;
                }
            }
            return daily;
        }

        /// <summary>
        /// Начало периода, содержащего дату. При календарном выравнивании периоды следуют
        /// календарю; иначе они отсчитываются от начала графика.
        /// </summary>
        private static DateTime FinancialPeriodStart(DateTime date, DateTime origin, FinancialPeriodType type, bool calendarAligned, out int ordinal)
        {
            // Time of day is dropped from both dates, so only whole days count.
            date = date.Date;
            origin = origin.Date;
            if (!calendarAligned)
            {
                if (type == FinancialPeriodType.Week || type == FinancialPeriodType.TenDay)
                {
                    // Example: a date 16 days after the origin with weekly periods gives ordinal 2
                    // and a start 14 days after the origin. Dates before the origin get negative
                    // ordinals through Floor.
                    int length = type == FinancialPeriodType.Week ? 7 : 10;
                    var delta = date - origin;
                    ordinal = (int)Math.Floor(delta.TotalDays / length);
                    return origin.AddDays(ordinal * length);
                }
                // The ordinal is first estimated from the whole-month difference and then moved
                // until origin + ordinal·step ≤ date < origin + (ordinal+1)·step. Example: origin
                // on the 20th and a date on the 5th two months later, monthly; the estimate 2
                // lands after the date, so the ordinal becomes 1.
                int monthStep = type == FinancialPeriodType.Quarter ? 3 : (type == FinancialPeriodType.Month ? 1 : 12);
                ordinal = ((date.Year - origin.Year) * 12 + (date.Month - origin.Month)) / monthStep;
                while (ordinal > 0 && origin.AddMonths(ordinal * monthStep) > date) ordinal--;
                while (origin.AddMonths((ordinal + 1) * monthStep) <= date) ordinal++;
                return origin.AddMonths(ordinal * monthStep);
            }
            // Calendar-aligned periods ignore the origin, and the ordinal is returned as 0.
            ordinal = 0;
            switch (type)
            {
                case FinancialPeriodType.Week:
                    // Weeks start on Monday: Sunday steps back 6 days and Monday 0.
                    return date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
                case FinancialPeriodType.TenDay:
                    // Thirds of a month: days 1–10, 11–20 and 21 to the end of the month.
                    return new DateTime(date.Year, date.Month, date.Day < 11 ? 1 : (date.Day < 21 ? 11 : 21));
                case FinancialPeriodType.Month:
                    return new DateTime(date.Year, date.Month, 1);
                case FinancialPeriodType.Quarter:
                    // Quarters start in months 1, 4, 7 and 10; month 5 gives (4 / 3) · 3 + 1 = 4.
                    return new DateTime(date.Year, ((date.Month - 1) / 3) * 3 + 1, 1);
                default:
                    return new DateTime(date.Year, 1, 1);
            }
        }

        /// <summary>
        /// Порядковый номер (с нуля) периода, отсчитанного от начала графика; -1 для дат до начала.
        /// </summary>
        public static int TheoreticalPeriodIndex(DateTime date, DateTime origin, FinancialPeriodType type)
        {
            // Dates before the origin give −1; otherwise the ordinal of the unaligned period is
            // returned.
            if (date.Date < origin.Date) return -1;
            FinancialPeriodStart(date, origin, type, false, out var ordinal);
            return ordinal;
        }

        private static DateTime FinancialPeriodEnd(DateTime start, DateTime origin, FinancialPeriodType type, bool calendarAligned, int ordinal)
        {
            // The end returned is exclusive. Unaligned months, quarters and years are counted from
            // the origin and the ordinal, not from the start, so the day clamping in AddMonths (an
            // origin on the 31st) cannot pile up from one period to the next.
            if (!calendarAligned)
            {
                switch (type)
                {
                    case FinancialPeriodType.Week:
                        return start.AddDays(7);
                    case FinancialPeriodType.TenDay:
                        return start.AddDays(10);
                    case FinancialPeriodType.Month:
                        return origin.Date.AddMonths(ordinal + 1);
                    case FinancialPeriodType.Quarter:
                        return origin.Date.AddMonths((ordinal + 1) * 3);
                    default:
                        return origin.Date.AddMonths((ordinal + 1) * 12);
                }
            }
            switch (type)
            {
                case FinancialPeriodType.Week:
                    return start.AddDays(7);
                case FinancialPeriodType.TenDay:
                    // The third part of a month ends at the first day of the next month, whatever
                    // the month's length.
                    return start.Day == 21 ? new DateTime(start.Year, start.Month, 1).AddMonths(1) : start.AddDays(10);
                case FinancialPeriodType.Month:
                    return start.AddMonths(1);
                case FinancialPeriodType.Quarter:
                    return start.AddMonths(3);
                default:
                    return start.AddYears(1);
            }
        }

        public class FinancialPeriod
        {
            /// <summary>
            /// Numbered from 1 among the periods created, not the theoretical index from the
            /// origin.
            /// </summary>
            public int Ordinal;
            public DateTime Start;
            /// <summary>
            /// Exclusive: the first date that no longer belongs to the period.
            /// </summary>
            public DateTime End;
            /// <summary>
            /// Schedule day numbers, counting from 1, of the first and last days falling in the
            /// period.
            /// </summary>
            public int FirstDay;
            public int LastDay;
            public double Value;
            public double Cumulative;
            /// <summary>
            /// Share of the total in percent; 0 when the total is 0.
            /// </summary>
            public double Percent;
            public double CumulativePercent;
        }

        public class FinancialSchedule
        {
            public double Total;
            public int ValuedActivities;
            /// <summary>
            /// Value of each schedule day, the first day at index 0.
            /// </summary>
            public List<double> Daily = new List<double>();
            public List<FinancialPeriod> Periods = new List<FinancialPeriod>();
        }

        /// <summary>
        /// Стоимость работ, агрегированная по периодам заданного типа, с нарастающим итогом и долями.
        /// </summary>
        public static FinancialSchedule BuildFinancialSchedule(SchedulingModel schedulingModel, FinancialPeriodType type, bool calendarAligned)
        {
            // Schedule days are walked in order, and a new period starts when a day's date reaches
            // the current period's end. Only periods holding at least one schedule day are
            // created. origin is the date of day 1, so unaligned periods count from there.
            var result = new FinancialSchedule();
            result.Daily = BuildFinancialProfile(schedulingModel, out var valuedActivities);
            result.ValuedActivities = valuedActivities;
            DateTime origin = DateOfScheduleDay(schedulingModel, 1);
            FinancialPeriod? current = null;
            for (int day = 1; day <= result.Daily.Count; day++)
            {
                var date = DateOfScheduleDay(schedulingModel, day);
                // The period start is found from the date itself, so a date that skips past
                // several period ends starts the right period and creates no empty ones.
                if (current == null || date >= current.End)
                {
                    var start = FinancialPeriodStart(date, origin, type, calendarAligned, out var ordinal);
                    current = new FinancialPeriod
                    {
                        Ordinal = result.Periods.Count + 1,
                        Start = start,
                        End = FinancialPeriodEnd(start, origin, type, calendarAligned, ordinal),
                        FirstDay = day,
                    };
                    result.Periods.Add(current);
                }
                current.LastDay = day;
                current.Value += result.Daily[day - 1];
                result.Total += result.Daily[day - 1];
            }
            // Running totals and shares follow the period order; with a zero total all shares are
            // 0.
            double cumulative = 0;
            foreach (var period in result.Periods)
            {
                cumulative += period.Value;
                period.Cumulative = cumulative;
                period.Percent = result.Total != 0 ? period.Value / result.Total * 100 : 0;
                period.CumulativePercent = result.Total != 0 ? cumulative / result.Total * 100 : 0;
            }
            return result;
        }

        // ============================================================
        //  Текущее состояние графика и выполнение работ
        // ============================================================

        /// <summary>
        /// Номер последнего дня графика, приходящегося не позже даты состояния.
        /// </summary>
        public static int CalculateStatusDayNumber(SchedulingModel schedulingModel, int totalDays)
        {
            // Walks schedule days from day 1, stepping over weekends on a working calendar, and
            // stops at the first date after the status date. Example: day 1 falling on the status
            // date gives 1, a status date before day 1 gives 0, and a date past the schedule gives
            // totalDays.
            var statusDate = schedulingModel.EffectiveStatusDate;
            var date = DateOfScheduleDay(schedulingModel, 1).Date;
            int statusDay = 0;
            for (int day = 1; day <= totalDays; day++)
            {
                if (date > statusDate) break;
                statusDay = day;
                date = date.AddDays(1);
                if (schedulingModel.CalendarType == ScheduleCalendarType.WorkingDays)
                {
                    while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) date = date.AddDays(1);
                }
            }
            return statusDay;
        }

        /// <summary>
        /// Сопоставление плана и выполнения работ на дату состояния: фактическое, плановое и
        /// актированное выполнение видов работ и графика в целом, задержки задач.
        /// </summary>
        public static void UpdateProgress(SchedulingModel schedulingModel, EstimatingModel? estimatingModel)
        {
            // Both values come from the current EarlyFinish layout, so this must run after the
            // critical path.
            int totalDays = CeilingDays(CalculateTotalDuration(schedulingModel));
            int statusDay = CalculateStatusDayNumber(schedulingModel, totalDays);

            // Строки актов выполненных работ по идентификаторам строк сметы.
            var actRowsByAct = new List<Dictionary<string, ActRowModel>>();
            // Without an estimate or acts the list stays empty, and acted values become 0. Each
            // act gets its own map, in which the first row per RowGuid wins.
            if (estimatingModel != null && estimatingModel.Acting != null)
            {
                foreach (var act in estimatingModel.Acting.Acts)
                {
                    var rows = new Dictionary<string, ActRowModel>();
                    act.IterateRows(row =>
                    {
                        if (!row.IsBranch && row.RowGuid != null && !rows.ContainsKey(row.RowGuid)) rows.Add(row.RowGuid, row);
                    });
                    actRowsByAct.Add(rows);
                }
            }

            schedulingModel.StatusDayNumber = statusDay;
            schedulingModel.ActCount = actRowsByAct.Count;

            var leaves = schedulingModel.GetLeaves();
            // Leaves are computed first, then rolled up to branches, and delays last; the roll-up
            // reads the leaf values.
            foreach (var leaf in leaves) UpdateLeafProgress(leaf, statusDay, totalDays, actRowsByAct);

            var totals = RollUpProgress(schedulingModel.Activities);
            UpdateDelays(schedulingModel, leaves, totalDays);

            schedulingModel.TotalValue = totals.Value;
            schedulingModel.ExecutedValue = totals.Executed;
            schedulingModel.PlannedValue = totals.Planned;
            schedulingModel.ActedValue = totals.Acted;
            schedulingModel.ExecutedPercent = totals.ExecutedPercent;
            schedulingModel.PlannedPercent = totals.PlannedPercent;
            schedulingModel.ActedPercent = totals.ActedPercent;
        }

        private class ProgressTotals
        {
            /// <summary>
            /// Value sums TotalValue of the non-empty items; the percentages are weighted by value,
            /// or plain averages when Value is 0.
            /// </summary>
            public double Value;
            public double Executed;
            public double Planned;
            public double Acted;
            public double ExecutedPercent;
            public double PlannedPercent;
            public double ActedPercent;
        }

        private static void UpdateLeafProgress(ScheduleActivityModel leaf, int statusDay, int totalDays, List<Dictionary<string, ActRowModel>> actRowsByAct)
        {
            double totalValue = leaf.TotalValue;
            // Executed progress follows the entered PercentComplete; a value of 1000 at 25 %
            // executes 250.
            leaf.ExecutedPercent = leaf.PercentComplete;
            leaf.ExecutedValue = totalValue * leaf.PercentComplete / 100;

            // Плановое выполнение — доля рабочих дней задачи до дня состояния.
            var workingDays = leaf.GetWorkingDays(totalDays);
            // Working-day indexes start at 0, so day < statusDay counts schedule days 1 through
            // statusDay, the status day included. Example: 10 working days with 4 of them up to
            // the status day give 40 %. Without working days the plan is 100 % once EarlyFinish is
            // on or before a positive status day.
            int workingDayCount = workingDays.Count;
            int workingCountBefore = workingDays.Count(day => day < statusDay);
            leaf.PlannedPercent = workingDayCount > 0
                ? 100.0 * workingCountBefore / workingDayCount
                : (leaf.EarlyFinish <= statusDay && statusDay > 0 ? 100 : 0);
            leaf.PlannedValue = totalValue * leaf.PlannedPercent / 100;

            // Актированное выполнение по актам сметы.
            if (leaf.IsCustom || string.IsNullOrEmpty(leaf.RowGuid))
            {
                // Custom activities and leaves without a row have no acted data; the null
                // ActedQuantity marks this, and SetProgressFromActs checks it.
                leaf.ActedQuantity = null;
                leaf.ActedValue = 0;
                leaf.ActedPercent = 0;
                return;
            }
            double quantity = 0;
            double value = 0;
            // Quantities and values add up over all acts that contain this row.
            foreach (var actRows in actRowsByAct)
            {
                if (actRows.TryGetValue(leaf.RowGuid!, out var row))
                {
                    quantity += row.CurrentQuantity.GetValueOrDefault();
                    // When the act row has no value, quantity times the leaf's unit price is used.
                    value += row.CurrentValue ?? row.CurrentQuantity.GetValueOrDefault() * leaf.UnitPrice;
                }
            }
            double plannedQuantity = leaf.Quantity.GetValueOrDefault();
            leaf.ActedQuantity = quantity;
            leaf.ActedValue = value;
            // Percent by quantity when a planned quantity exists: 20 acted out of 50 gives 40 %.
            // Otherwise by value, and 0 when both are 0.
            leaf.ActedPercent = plannedQuantity != 0 ? 100 * quantity / plannedQuantity : (totalValue != 0 ? 100 * value / totalValue : 0);
        }

        /// <summary>
        /// Смещения дней графика в календарных днях от даты начала графика.
        /// </summary>
        public static double[] BuildCalendarOffsets(SchedulingModel schedulingModel, int totalDays)
        {
            // Index 0 is unused and stays 0. Indexes 1 to totalDays + 1 hold each schedule day's
            // offset, the extra one being the day after the last. With a working calendar starting
            // on a Friday, day 1 is 0 and day 2 is 3.
            var offsets = new double[totalDays + 2];
            var start = schedulingModel.StartDate.Date;
            var date = DateOfScheduleDay(schedulingModel, 1).Date;
            for (int day = 1; day <= totalDays + 1; day++)
            {
                offsets[day] = (date - start).TotalDays;
                date = date.AddDays(1);
                if (schedulingModel.CalendarType == ScheduleCalendarType.WorkingDays)
                {
                    while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) date = date.AddDays(1);
                }
            }
            return offsets;
        }

        /// <summary>
        /// Смещение (в календарных днях от начала графика), до которого задача выполнена
        /// согласно проценту выполнения, с учетом перерывов между отрезками.
        /// </summary>
        public static double ProgressEndOffsetOf(ScheduleActivityModel activity, double[] offsets, int totalDays)
        {
            // Day numbers are clamped into 1..totalDays, with at least 1, so every lookup stays
            // inside the offsets array.
            int Clamp(int day) => Math.Min(Math.Max(day, 1), Math.Max(totalDays, 1));
            if (activity.IsMilestone)
            {
                // A milestone counts as done at the end of its day, which is its offset plus 1;
                // with day 0 it sits at the first offset.
                int day = CeilingDays(activity.EarlyFinish);
                return day > 0 ? offsets[Clamp(day)] + 1 : offsets[1];
            }
            // Progress is measured in working days and laid over the segments' calendar spans.
            // Example: 10 days at 40 % gives 4. A first segment of 3 days at offsets 0–2 takes 3
            // and reaches offset 3. The last day then falls 1/7 of the way into a 7-day second
            // segment that starts after the gap.
            double remaining = activity.DurationDays * activity.PercentComplete / 100;
            double? absolute = null;
            foreach (var range in activity.GetSegmentDayRanges())
            {
                int first = Clamp(range.First);
                int last = Math.Max(Clamp(range.Last), first);
                double segmentStart = offsets[first];
                double segmentSpan = offsets[last] + 1 - segmentStart;
                var segment = new ScheduleSegment { Length = range.Length };
                // Set before the progress check, so zero progress returns the start of the first
                // segment.
                if (absolute == null) absolute = segmentStart;
                if (remaining <= 0) break;
                if (remaining <= segment.Length)
                {
                    absolute = segmentStart + segmentSpan * remaining / segment.Length;
                    break;
                }
                remaining -= segment.Length;
                absolute = segmentStart + segmentSpan;
            }
            // With no segments at all, the offset of the start day is used.
            return absolute ?? offsets[Clamp(activity.StartDayNumber)];
        }

        /// <summary>
        /// Задержка в днях на дату состояния: разность смещения даты состояния и смещения,
        /// до которого задача выполнена. Положительное значение — отставание от даты состояния.
        /// Не определяется для пустых, завершенных и еще не начавшихся по плану задач.
        /// </summary>
        private static void UpdateDelays(SchedulingModel schedulingModel, List<ScheduleActivityModel> leaves, int totalDays)
        {
            var offsets = BuildCalendarOffsets(schedulingModel, totalDays);
            // The +1 points at the end of the status day, in the same units as the offsets.
            // Example: a status date 3 days after the start gives 4.
            double statusOffset = (schedulingModel.EffectiveStatusDate - schedulingModel.StartDate.Date).TotalDays + 1;
            schedulingModel.StatusOffset = statusOffset;
            int delayedCount = 0;
            double maxDelay = 0;
            foreach (var leaf in leaves)
            {
                double endOffset = ProgressEndOffsetOf(leaf, offsets, totalDays);
                double startOffset = leaf.IsMilestone ? endOffset : offsets[Math.Min(Math.Max(leaf.StartDayNumber, 1), Math.Max(totalDays, 1))];
                leaf.ProgressEndOffset = endOffset;
                // No delay for empty tasks, finished tasks, or tasks without progress that are not
                // due to start before the status offset.
                if (leaf.IsEmptyTask || leaf.PercentComplete >= 100 || (leaf.PercentComplete <= 0 && startOffset >= statusOffset))
                {
                    leaf.DelayDays = null;
                    continue;
                }
                // Rounded to one decimal. Example: status offset 4 and progress reaching 2.5 give
                // 1.5 days late. Only positive values count as delayed; negative ones mean ahead.
                var delay = Math.Round(statusOffset - endOffset, 1);
                leaf.DelayDays = delay;
                if (delay > 0)
                {
                    delayedCount++;
                    if (delay > maxDelay) maxDelay = delay;
                }
            }
            // Branches receive the largest delay found among their children.
            RollUpDelays(schedulingModel.Activities);
            schedulingModel.DelayedCount = delayedCount;
            schedulingModel.MaxDelayDays = maxDelay;
        }

        /// <summary>
        /// Returns the largest defined delay among the items, or null if none has one. A branch
        /// takes its children's maximum and has no progress end offset of its own.
        /// </summary>
        private static double? RollUpDelays(IList<ScheduleActivityModel> items)
        {
            double? maximum = null;
            foreach (var activity in items)
            {
                if (activity.IsBranch)
                {
                    activity.ProgressEndOffset = null;
                    activity.DelayDays = RollUpDelays(activity.Items);
                }
                if (activity.DelayDays.HasValue && (!maximum.HasValue || activity.DelayDays.Value > maximum.Value)) maximum = activity.DelayDays.Value;
            }
            return maximum;
        }

        /// <summary>
        /// Post-order, skipping empty tasks. A branch first takes its children's totals, and then
        /// its own values are added to this level. Example: values 100 and 300 at 50 % and 10 %
        /// executed give (50 + 30) / 400 = 20 %. When the value sum is 0, the percentages are plain
        /// averages over the counted items.
        /// </summary>
        private static ProgressTotals RollUpProgress(IList<ScheduleActivityModel> items)
        {
            var result = new ProgressTotals();
            double executedPercentSum = 0, plannedPercentSum = 0, actedPercentSum = 0;
            int count = 0;
            foreach (var activity in items)
            {
                if (activity.IsEmptyTask) continue;
                if (activity.IsBranch)
                {
                    var child = RollUpProgress(activity.Items);
                    activity.ExecutedValue = child.Executed;
                    activity.PlannedValue = child.Planned;
                    activity.ActedValue = child.Acted;
                    activity.ExecutedPercent = child.ExecutedPercent;
                    activity.PlannedPercent = child.PlannedPercent;
                    activity.ActedPercent = child.ActedPercent;
                    activity.ActedQuantity = null;
                }
                result.Value += activity.TotalValue;
                result.Executed += activity.ExecutedValue;
                result.Planned += activity.PlannedValue;
                result.Acted += activity.ActedValue;
                executedPercentSum += activity.ExecutedPercent;
                plannedPercentSum += activity.PlannedPercent;
                actedPercentSum += activity.ActedPercent;
                count++;
            }
            if (result.Value != 0)
            {
                result.ExecutedPercent = 100 * result.Executed / result.Value;
                result.PlannedPercent = 100 * result.Planned / result.Value;
                result.ActedPercent = 100 * result.Acted / result.Value;
            }
            else if (count > 0)
            {
                result.ExecutedPercent = executedPercentSum / count;
                result.PlannedPercent = plannedPercentSum / count;
                result.ActedPercent = actedPercentSum / count;
            }
            return result;
        }

        /// <summary>
        /// Заполнение процента выполнения видов работ по плановому выполнению.
        /// </summary>
        public static void SetProgressAsScheduled(SchedulingModel schedulingModel)
        {
            // Copies the planned percent from the last UpdateProgress, rounded to two decimals.
            foreach (var leaf in schedulingModel.GetLeaves())
            {
                leaf.PercentComplete = Math.Round(leaf.PlannedPercent, 2);
            }
        }

        /// <summary>
        /// Заполнение процента выполнения видов работ по актам сметы.
        /// </summary>
        public static void SetProgressFromActs(SchedulingModel schedulingModel)
        {
            // Leaves without acted data (ActedQuantity null) keep their current percent.
            foreach (var leaf in schedulingModel.GetLeaves())
            {
                if (leaf.ActedQuantity == null) continue;
                leaf.PercentComplete = Math.Round(leaf.ActedPercent, 2);
            }
        }

        // ============================================================
        //  Сетевая модель "события — работы"
        // ============================================================

        /// <summary>
        /// Формирует сетевую модель, в которой работы изображаются стрелками между событиями,
        /// а связи — фиктивными стрелками с задержками, и рассчитывает сроки событий.
        /// </summary>
        public static ScheduleNetworkModel BuildEventNetwork(SchedulingModel schedulingModel)
        {
            // Activities become arrows between events, and links become dummy arrows whose lag is
            // their length. An empty schedule returns an empty network.
            var result = new ScheduleNetworkModel();
            var ordered = GetTopologicalOrder(schedulingModel);
            if (ordered.Count == 0) return result;
            var knownGuids = new HashSet<string>(ordered.Select(item => item.Guid));

            var initialEvent = new ScheduleEventModel();
            var finalEvent = new ScheduleEventModel();

            // Задачи без предшественников начинаются исходным событием; задачи, окончание
            // которых не связано с последующими, завершаются конечным событием.
            var withPredecessors = new HashSet<string>();
            // A leaf gets its own finish event only when some FS or FF link leaves from its
            // finish. SS and SF links leave from the predecessor's start, so they give it no
            // finish event, and its end falls on the final event.
            var withFinishSuccessors = new HashSet<string>();
            foreach (var activity in ordered)
            {
                foreach (var link in activity.Links)
                {
                    if (!knownGuids.Contains(link.PredecessorGuid)) continue;
                    withPredecessors.Add(activity.Guid);
                    if (link.LinkType == ScheduleLinkType.FS || link.LinkType == ScheduleLinkType.FF)
                    {
                        withFinishSuccessors.Add(link.PredecessorGuid);
                    }
                }
            }

            var startEvents = new Dictionary<string, ScheduleEventModel>();
            var finishEvents = new Dictionary<string, ScheduleEventModel>();
            foreach (var activity in ordered)
            {
                startEvents[activity.Guid] = withPredecessors.Contains(activity.Guid) ? new ScheduleEventModel() : initialEvent;
                finishEvents[activity.Guid] = withFinishSuccessors.Contains(activity.Guid) ? new ScheduleEventModel() : finalEvent;
            }

            var arrows = new List<ScheduleArrowModel>();
            foreach (var activity in ordered)
            {
                // One activity arrow per leaf, from its start event to its finish event.
                arrows.Add(new ScheduleArrowModel { From = startEvents[activity.Guid], To = finishEvents[activity.Guid], Activity = activity });
            }
            foreach (var activity in ordered)
            {
                foreach (var link in activity.Links)
                {
                    if (!knownGuids.Contains(link.PredecessorGuid)) continue;
                    ScheduleEventModel exitEvent;
                    // Each link becomes a dummy arrow into the successor's start event, leaving
                    // from the predecessor's start or finish event. FF and SF constrain the
                    // successor's finish, so the successor's span is subtracted, as in the forward
                    // pass: FF lag 2 with a successor span of 3 becomes −1. The lag as typed is
                    // kept in LinkLag.
                    double lag = link.Lag;
                    switch (link.LinkType)
                    {
                        case ScheduleLinkType.SS:
                            exitEvent = startEvents[link.PredecessorGuid];
                            break;
                        case ScheduleLinkType.FF:
                            exitEvent = finishEvents[link.PredecessorGuid];
                            lag = link.Lag - activity.SpanDays;
                            break;
                        case ScheduleLinkType.SF:
                            exitEvent = startEvents[link.PredecessorGuid];
                            lag = link.Lag - activity.SpanDays;
                            break;
                        default:
                            exitEvent = finishEvents[link.PredecessorGuid];
                            break;
                    }
                    var successorStart = startEvents[activity.Guid];
                    // No arrow is added that would leave from and return to one event.
                    if (ReferenceEquals(exitEvent, successorStart)) continue;
                    arrows.Add(new ScheduleArrowModel { From = exitEvent, To = successorStart, Lag = lag, LinkType = link.LinkType, LinkLag = link.Lag });
                }
            }

            // Contraction runs before events are collected, so merged events never enter the
            // network.
            ContractZeroDummies(arrows, initialEvent, finalEvent);

            // События: исходное, затем в порядке появления в стрелках, конечное — последним.
            var orderedEvents = new List<ScheduleEventModel>();
            var seen = new HashSet<ScheduleEventModel>();
            seen.Add(initialEvent);
            orderedEvents.Add(initialEvent);
            foreach (var arrow in arrows)
            {
                if (seen.Add(arrow.From)) orderedEvents.Add(arrow.From);
                if (seen.Add(arrow.To)) orderedEvents.Add(arrow.To);
            }
            if (seen.Add(finalEvent)) orderedEvents.Add(finalEvent);
            foreach (var evt in orderedEvents) result.Events.Add(evt);
            foreach (var arrow in arrows) result.Arrows.Add(arrow);

            // Event times are computed from the contracted arrows, with the initial and final
            // events as boundaries.
            CalculateEventTimes(result, initialEvent, finalEvent);
            return result;
        }

        /// <summary>
        /// Стягивает фиктивные стрелки нулевой длительности, если у начального события стрелки
        /// одна исходящая стрелка или у конечного — одна входящая. Исходное и конечное события
        /// сохраняются.
        /// </summary>
        private static void ContractZeroDummies(List<ScheduleArrowModel> arrows, ScheduleEventModel initialEvent, ScheduleEventModel finalEvent)
        {
            // Repeats until a full scan contracts nothing. Degrees are recounted each round
            // because every contraction changes them, and the scan restarts after a single change.
            // A zero-lag dummy is contracted when its tail has one outgoing arrow or its head one
            // incoming arrow. A dummy between two boundary events is kept.
            bool replaced = true;
            while (replaced)
            {
                replaced = false;
                var outgoingCount = new Dictionary<ScheduleEventModel, int>();
                var incomingCount = new Dictionary<ScheduleEventModel, int>();
                foreach (var a in arrows)
                {
                    outgoingCount.TryGetValue(a.From, out var outgoing);
                    outgoingCount[a.From] = outgoing + 1;
                    incomingCount.TryGetValue(a.To, out var incoming);
                    incomingCount[a.To] = incoming + 1;
                }
                for (int i = arrows.Count - 1; i >= 0; i--)
                {
                    var arrow = arrows[i];
                    if (!arrow.IsDummy || arrow.Lag != 0) continue;
                    var keep = arrow.From;
                    var drop = arrow.To;
                    bool keepBoundary = ReferenceEquals(keep, initialEvent) || ReferenceEquals(keep, finalEvent);
                    bool dropBoundary = ReferenceEquals(drop, initialEvent) || ReferenceEquals(drop, finalEvent);
                    if (keepBoundary && dropBoundary) continue;
                    if (!(outgoingCount[keep] == 1 || incomingCount[drop] == 1)) continue;
                    // The head is merged into the tail, except that a boundary head survives
                    // instead, so the initial and final events are never removed.
                    var survivor = dropBoundary ? drop : (keepBoundary ? keep : keep);
                    var removed = ReferenceEquals(survivor, keep) ? drop : keep;
                    arrows.RemoveAt(i);
                    // All remaining arrows are redirected from the removed event to the survivor.
                    foreach (var other in arrows)
                    {
                        if (ReferenceEquals(other.From, removed)) other.From = survivor;
                        if (ReferenceEquals(other.To, removed)) other.To = survivor;
                    }
                    replaced = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Ранние и поздние сроки событий, критический путь и нумерация событий.
        /// </summary>
        private static void CalculateEventTimes(ScheduleNetworkModel network, ScheduleEventModel initialEvent, ScheduleEventModel finalEvent)
        {
            // Every event starts with empty arrow lists, so events without arrows still have
            // entries.
            var incoming = new Dictionary<ScheduleEventModel, List<ScheduleArrowModel>>();
            var outgoing = new Dictionary<ScheduleEventModel, List<ScheduleArrowModel>>();
            foreach (var evt in network.Events)
            {
                incoming[evt] = new List<ScheduleArrowModel>();
                outgoing[evt] = new List<ScheduleArrowModel>();
            }
            foreach (var arrow in network.Arrows)
            {
                incoming[arrow.To].Add(arrow);
                outgoing[arrow.From].Add(arrow);
            }

            // Топологическая упорядоченность событий.
            var orderedEvents = new List<ScheduleEventModel>();
            // Queue-based topological sort of the events. Events in a cycle never reach zero
            // incoming arrows and are left out of orderedEvents, so the passes below skip them.
            var remaining = network.Events.ToDictionary(item => item, item => incoming[item].Count);
            var queue = new Queue<ScheduleEventModel>();
            foreach (var evt in network.Events)
            {
                if (remaining[evt] == 0) queue.Enqueue(evt);
            }
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                orderedEvents.Add(current);
                foreach (var arrow in outgoing[current])
                {
                    remaining[arrow.To]--;
                    if (remaining[arrow.To] == 0) queue.Enqueue(arrow.To);
                }
            }

            // Ранние сроки и ранги событий.
            foreach (var evt in orderedEvents)
            {
                // Early time is the largest From.EarlyTime + Duration over incoming arrows, and
                // Rank is the longest arrow count from a source. Example: arrows of 3 and 5 from
                // events at times 2 and 1 give max(5, 6) = 6.
                double earlyTime = 0;
                int rank = 0;
                foreach (var arrow in incoming[evt])
                {
                    if (arrow.From.EarlyTime + arrow.Duration > earlyTime) earlyTime = arrow.From.EarlyTime + arrow.Duration;
                    if (arrow.From.Rank + 1 > rank) rank = arrow.From.Rank + 1;
                }
                evt.EarlyTime = earlyTime;
                evt.Rank = rank;
            }

            // Поздние сроки событий.
            network.TotalDuration = finalEvent.EarlyTime;
            // Events without outgoing arrows get the total duration. The others take the smallest
            // To.LateTime − Duration, reading heads that were set earlier in this reverse pass.
            for (int i = orderedEvents.Count - 1; i >= 0; i--)
            {
                var evt = orderedEvents[i];
                if (outgoing[evt].Count == 0)
                {
                    evt.LateTime = network.TotalDuration;
                    continue;
                }
                double lateTime = network.TotalDuration;
                foreach (var arrow in outgoing[evt])
                {
                    if (arrow.To.LateTime - arrow.Duration < lateTime) lateTime = arrow.To.LateTime - arrow.Duration;
                }
                evt.LateTime = lateTime;
            }

            // Критические события и стрелки.
            initialEvent.LateTime = initialEvent.EarlyTime;
            // The initial event's LateTime was just set equal to its EarlyTime, so it is always
            // critical.
            foreach (var evt in network.Events)
            {
                evt.IsCritical = Math.Abs(evt.LateTime - evt.EarlyTime) < 1e-4;
            }
            foreach (var arrow in network.Arrows)
            {
                // An arrow is critical only when both its events are critical and it is tight:
                // From.EarlyTime + Duration equals To.EarlyTime within 1e-4.
                arrow.IsCritical = arrow.From.IsCritical && arrow.To.IsCritical
                    && Math.Abs(arrow.From.EarlyTime + arrow.Duration - arrow.To.EarlyTime) < 1e-4;
            }

            // Нумерация событий по рангу и раннему сроку; конечное событие получает последний номер.
            var numbered = network.Events.Where(item => !ReferenceEquals(item, finalEvent)).OrderBy(item => item.Rank).ThenBy(item => item.EarlyTime).ToList();
            // All events except the final one are numbered from 1 by rank and then by early time.
            for (int i = 0; i < numbered.Count; i++) numbered[i].Number = i + 1;
            // The final event gets the event count, one past all the others.
            finalEvent.Number = network.Events.Count;
        }
    }
}
