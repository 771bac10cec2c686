/*
 * Turns a cost database editor document into script tables: one row per priced item, one line per
 * resource in each item's breakdown, and a catalogue of resources grouped by kind. AddSelection
 * repeats the item numbering over only the chosen rows, and SetProject fills the project record.
 * Numbering counts only non-branch rows, in the order AllRows returns them. AddTo and AddSelection
 * both walk that order, so a row gets the same НОМЕР in both tables. The tables are always
 * created, even with no document, so scripts still see the columns on an empty result.
 */
using SysaRio;
using VelsaVo;
using VelsaVo.Editing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysaRioTables
{
    public static class DatabaseScriptTables
    {
        public const string DatabaseTable = "БАЗА";
        public const string AnalysesTable = "БАЗА_АНАЛИЗИ";
        public const string ResourcesTable = "БАЗА_РЕСУРСИ";
        public const string BranchSeparator = " / ";

        /// <summary>
        /// The column order here must match the keys RowValues fills, because AddTo and
        /// AddSelection both use RowFields for their row tables.
        /// </summary>
        public static readonly string[] RowFields = new[]
        {
            "КОД", "ИМЕ", "МЯРКА", "НВР", "ТРУД", "МАТЕРИАЛИ",
            "МЕХАНИЗАЦИЯ", "УСЛУГИ", "ДОПЪЛНИТЕЛНИ", "ЦЕНА",
            "ГРУПА", "НИВО", "БЕЛЕЖКА", "НОМЕР", "РАЗДЕЛ", "КЛОНОВЕ"
        };
        public static readonly string[] AnalysisFields = new[]
        {
            "НОМЕР", "КОД_НА_ПОЗИЦИЯТА", "ПОЗИЦИЯ", "ВИД", "КОД", "ИМЕ", "МЯРКА",
            "НОРМА", "К", "ЦЕНА", "СТОЙНОСТ"
        };
        public static readonly string[] ResourceFields = new[]
        {
            "ВИД", "КОД", "ИМЕ", "МЯРКА", "ЦЕНА", "ГРУПА",
            "В_КАТАЛОГА", "БРОЙ", "РАЗЛИЧНИ_ЦЕНИ"
        };

        public static void AddTo(ScriptTableSet tables, XdbEditorDocument document)
        {
            // The tables are registered before the null check, so a missing document still yields
            // the three tables with their columns but no rows.
            var rows = tables.AddTable(DatabaseTable, RowFields);
            var analyses = tables.AddTable(AnalysesTable, AnalysisFields);
            var resources = tables.AddTable(ResourcesTable, ResourceFields);
            if (document == null) return;
            // The number rises only for non-branch rows and starts at 1. Each breakdown line
            // copies it into НОМЕР, which links the line back to its item row.
            int number = 0;
            foreach (var row in document.AllRows())
            {
                if (row == null || row.IsBranch) continue;
                number++;
                ScriptTableSet.AddRow(rows, DatabaseTable, RowValues(row, number), null, row);
                foreach (var item in row.Resources)
                {
                    // Null items and items that are not well formed are skipped, so the breakdown
                    // table may hold fewer lines than row.Resources.
                    if (item == null || !((IXdbResourceValues)item).IsWellFormed) continue;
                    // СТОЙНОСТ comes from XdbCalculator.LineValue using the line's norm,
                    // coefficient and price, so it follows the same rule the calculator applies.
                    ScriptTableSet.AddRow(analyses, AnalysesTable, new Dictionary<string, object>(StringComparer.Ordinal)
                    {
                        { "НОМЕР", (double)number }, { "КОД_НА_ПОЗИЦИЯТА", row.Code ?? string.Empty },
                        { "ПОЗИЦИЯ", row.Name ?? string.Empty }, { "ВИД", KindName(item.Kind) },
                        { "КОД", item.Code ?? string.Empty }, { "ИМЕ", item.Name ?? string.Empty },
                        { "МЯРКА", item.Unit ?? string.Empty }, { "НОРМА", item.Norm },
                        { "К", item.Coefficient }, { "ЦЕНА", item.Price },
                        { "СТОЙНОСТ", XdbCalculator.LineValue(item.Norm, item.Coefficient, item.Price) }
                    }, null, row);
                }
            }
            foreach (var kind in XdbEditorNames.Kinds)
            {
                // This maps each non-branch entry's FullName to its parent's name, or to an empty
                // string when it has no parent. If two entries share a FullName, the first one
                // wins and later ones are ignored.
                var groups = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (var entry in document.AllEntries(kind))
                {
                    if (entry == null || entry.IsBranch) continue;
                    if (!groups.ContainsKey(entry.FullName ?? string.Empty))
                        groups.Add(entry.FullName ?? string.Empty, entry.Parent == null ? string.Empty : entry.Parent.Name ?? string.Empty);
                }
                // Catalogue rows come from XdbResourceService rather than from the entries above.
                // ГРУПА is looked up by FullName and is empty when no entry matched.
                foreach (var resource in XdbResourceService.GetResources(document, kind))
                {
                    string group;
                    ScriptTableSet.AddRow(resources, ResourcesTable, new Dictionary<string, object>(StringComparer.Ordinal)
                    {
                        { "ВИД", KindName(kind) }, { "КОД", resource.Code ?? string.Empty },
                        { "ИМЕ", resource.FullName ?? string.Empty }, { "МЯРКА", resource.Unit ?? string.Empty },
                        { "ЦЕНА", resource.Price }, { "ГРУПА", groups.TryGetValue(resource.FullName ?? string.Empty, out group) ? group : string.Empty },
                        { "В_КАТАЛОГА", resource.IsInCatalog }, { "БРОЙ", (double)resource.UsageCount },
                        { "РАЗЛИЧНИ_ЦЕНИ", resource.HasPriceConflict }
                    }, null, null);
                }
            }
        }

        public static void AddSelection(ScriptTableSet tables, XdbEditorDocument document, IEnumerable<XdbEditorRow> selected)
        {
            var list = tables.AddTable("ИЗБРАНО", RowFields);
            if (document == null || selected == null) return;
            // Null items in the selection are dropped, and membership is tested with the rows' own
            // equality.
            var set = new HashSet<XdbEditorRow>(selected.Where(x => x != null));
            int number = 0;
            // Every row is walked, not just the selected ones, so the count matches AddTo. For
            // example, with rows branch, A, B and only B selected, B still gets number 2.
            foreach (var row in document.AllRows())
            {
                if (row != null && !row.IsBranch) number++;
                if (!set.Contains(row)) continue;
                // A selected branch row is passed number 0, which RowValues turns into a null
                // НОМЕР.
                ScriptTableSet.AddRow(list, "ИЗБРАНО", RowValues(row, row.IsBranch ? 0 : number), null, row);
            }
        }

        public static void SetProject(ScriptRecord project, XdbEditorDocument document, string filePath)
        {
            project.Set("СЕКЦИЯ", "база");
            project.Set("ИМЕ", document == null ? string.Empty : document.Title ?? string.Empty);
            project.Set("ФАЙЛ", ScriptTablesBuilder.FileName(filePath));
            // Without a document, all four percentage fields are set to zero.
            project.Set("ДР_ТРУД", document == null ? 0 : document.PercentWork);
            project.Set("ДР_МАТЕРИАЛИ", document == null ? 0 : document.PercentMaterials);
            project.Set("ДР_МЕХАНИЗАЦИЯ", document == null ? 0 : document.PercentMechanization);
            project.Set("ДР_УСЛУГИ", document == null ? 0 : document.PercentServices);
        }

        /// <summary>
        /// Any kind other than the four listed maps to an empty string.
        /// </summary>
        public static string KindName(XdbResourceKind kind)
        {
            switch (kind)
            {
                case XdbResourceKind.Work: return "труд";
                case XdbResourceKind.Material: return "материал";
                case XdbResourceKind.Mechanization: return "механизация";
                case XdbResourceKind.Service: return "услуга";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Builds one row of values from an item, with ancestor names ordered from the root down.
        /// For parents "A" &gt; "B", РАЗДЕЛ is "A" and КЛОНОВЕ is "A / B". ГРУПА is the direct
        /// parent's name, untrimmed, while the names in the path are trimmed. A number of 0 or less
        /// leaves НОМЕР null.
        /// </summary>
        private static Dictionary<string, object> RowValues(XdbEditorRow row, int number)
        {
            var parts = new List<string>();
            // Each name is inserted at the front while climbing upward, so the list ends up
            // ordered from the root down.
            for (var parent = row.Parent; parent != null; parent = parent.Parent) parts.Insert(0, (parent.Name ?? string.Empty).Trim());
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "КОД", row.Code ?? string.Empty }, { "ИМЕ", row.Name ?? string.Empty }, { "МЯРКА", row.Unit ?? string.Empty },
                { "НВР", row.LabourHours }, { "ТРУД", row.Work }, { "МАТЕРИАЛИ", row.Materials }, { "МЕХАНИЗАЦИЯ", row.Mechanization },
                { "УСЛУГИ", row.Services }, { "ДОПЪЛНИТЕЛНИ", row.Additional }, { "ЦЕНА", row.Price },
                { "ГРУПА", row.Parent == null ? string.Empty : row.Parent.Name ?? string.Empty }, { "НИВО", (double)row.Depth },
                { "БЕЛЕЖКА", row.Note ?? string.Empty }, { "НОМЕР", number > 0 ? (object)(double)number : null },
                { "РАЗДЕЛ", parts.Count > 0 ? parts[0] : string.Empty }, { "КЛОНОВЕ", string.Join(BranchSeparator, parts) }
            };
        }
    }
}
