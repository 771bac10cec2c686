/*
 * Compares each catalogue with the resources used in row analyses and turns the mismatches into
 * proposed changes that the user can tick, then applies the ticked ones. Preview relies on
 * XdbResourceService.GetResources to pair catalogue entries with their uses, and Apply runs all
 * selected changes in one document batch. When a change is applied, catalogue entries are matched
 * to it by full name, not by code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VelsaVo.Editing
{
    /// <summary>Предложена промяна на каталога: добавяне, изравняване на цена или махане.</summary>
    public sealed class XdbCatalogChange : XdbObservable
    {
        private bool _isSelected;

        public XdbCatalogChangeKind ChangeKind { get; internal set; }
        public XdbResourceKind Kind { get; internal set; }
        public string FullName { get; internal set; }
        public string Code { get; internal set; }
        public string Unit { get; internal set; }
        public double OldPrice { get; internal set; }
        public double NewPrice { get; internal set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value, "IsSelected"); }
        }

        public string Description
        {
            get
            {
                switch (ChangeKind)
                {
                    case XdbCatalogChangeKind.AddMissing: return "Добавяне в каталога";
                    case XdbCatalogChangeKind.AlignPrice: return "Изравняване на цената";
                    default: return "Махане на неизползван запис";
                }
            }
        }
    }

    /// <summary>Съгласуване на каталога с ресурсите, използвани в анализите.</summary>
    public static class XdbCatalogSyncService
    {
        /// <summary>Предлаганите промени на каталога.</summary>
        public static List<XdbCatalogChange> Preview(XdbEditorDocument document, bool includeUnused)
        {
            List<XdbCatalogChange> changes = new List<XdbCatalogChange>();
            if (document == null) return changes;

            foreach (XdbResourceKind kind in XdbEditorNames.Kinds)
            {
                foreach (XdbResourceUsage usage in XdbResourceService.GetResources(document, kind))
                {
                    if (!usage.IsInCatalog)
                    {
                        // A used resource that is missing from the catalogue is proposed already
                        // ticked, with an old price of 0 and the used price as the new one.
                        changes.Add(Create(XdbCatalogChangeKind.AddMissing, usage, 0, usage.Price, true));
                    }
                    else if (!usage.IsUsed)
                    {
                        if (includeUnused)
                            changes.Add(Create(XdbCatalogChangeKind.RemoveUnused, usage, usage.CatalogPrice.Value, usage.CatalogPrice.Value, false));
                    }
                    else if (usage.UsedPrices.Count == 1)
                    {
                        // Alignment is proposed only when all uses share a single price that
                        // differs exactly from the catalogue price; for example, catalogue 10.00
                        // used at 12.50 proposes 12.50. Resources used at several prices are left
                        // alone.
                        if (usage.UsedPrices[0] != usage.CatalogPrice.Value)
                            changes.Add(Create(XdbCatalogChangeKind.AlignPrice, usage, usage.CatalogPrice.Value, usage.UsedPrices[0], true));
                    }
                }
            }
            return changes;
        }

        /// <summary>Прилага избраните промени в едно действие. Връща броя им.</summary>
        public static int Apply(XdbEditorDocument document, IList<XdbCatalogChange> changes)
        {
            if (document == null || changes == null) return 0;

            // The returned count covers every ticked change, including one that finds no matching
            // entry.
            List<XdbCatalogChange> selected = new List<XdbCatalogChange>();
            foreach (var change in changes)
                if (change.IsSelected)
                    selected.Add(change);
            if (selected.Count == 0) return 0;

            document.Batch(() =>
            {
                foreach (var change in selected)
                    ApplyChange(document, change);
            });
            return selected.Count;
        }

        private static void ApplyChange(XdbEditorDocument document, XdbCatalogChange change)
        {
            ObservableCollection<XdbEditorCatalogEntry> catalog = document.CatalogFor(change.Kind);

            if (change.ChangeKind == XdbCatalogChangeKind.AddMissing)
            {
                XdbEditorCatalogEntry entry = new XdbEditorCatalogEntry
                {
                    Kind = change.Kind,
                    Code = NormalizeCode(change.Code),
                    Price = change.NewPrice
                };
                entry.SetFullName(change.FullName);
                // Follows the same rules as FromResource: no stored unit for labour, and Dsr
                // "1.00" for materials.
                if (change.Kind != XdbResourceKind.Work)
                    entry.Unit = change.Unit;
                if (change.Kind == XdbResourceKind.Material)
                    entry.Dsr = "1.00";
                catalog.Add(entry);
                return;
            }

            // Alignment and removal act on every non-branch entry with the same full name anywhere
            // in the tree, so duplicates are all updated or all removed together.
            List<XdbEditorCatalogEntry> matches = new List<XdbEditorCatalogEntry>();
            foreach (var entry in document.AllEntries(change.Kind))
                if (!entry.IsBranch && entry.FullName == change.FullName)
                    matches.Add(entry);

            foreach (var entry in matches)
            {
                if (change.ChangeKind == XdbCatalogChangeKind.AlignPrice)
                    entry.Price = change.NewPrice;
                else if (entry.Siblings != null)
                    entry.Siblings.Remove(entry);
            }
        }

        private static XdbCatalogChange Create(XdbCatalogChangeKind changeKind, XdbResourceUsage usage, double oldPrice, double newPrice, bool isSelected)
        {
            return new XdbCatalogChange
            {
                ChangeKind = changeKind,
                Kind = usage.Kind,
                FullName = usage.FullName,
                Code = usage.Code,
                Unit = usage.Unit,
                OldPrice = oldPrice,
                NewPrice = newPrice,
                IsSelected = isSelected
            };
        }

        /// <summary>
        /// Trims the code and turns a lone "-" into empty, so both "-" and " - " store no code.
        /// </summary>
        private static string NormalizeCode(string code)
        {
            code = (code ?? string.Empty).Trim();
            return code == "-" ? string.Empty : code;
        }
    }
}
