/*
 * Fills a ScriptTableSet with the estimate's leaf positions, each position's resources, a table of
 * selected rows and a project record of title, file, totals and custom properties. AddTo and
 * AddSelection both go through Walk, which descends through clone branches and passes each row to
 * a visitor with its nesting level, its nearest parent clone and the outermost clone above it.
 * RowValues turns that into one dictionary keyed by the RowFields names. Resources become separate
 * rows in their own table, linked back to their position, with the norm scaled by the position's
 * quantity. Tables are created before any null check, so scripts see them even with no model or an
 * empty selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PECore;
using PEModel;
using SysaRio;

namespace SysaRioTables
{
    /// <summary>
    /// Таблиците РЕДОВЕ и РЕСУРСИ в SysaRio: позициите са в РЕДОВЕ, а всеки ресурс е отделен ред в РЕСУРСИ.
    /// </summary>
    public static class EstimateScriptTables
    {
        public const string RowsTable = "РЕДОВЕ";
        public const string ResourcesTable = "РЕСУРСИ";
        public const string SelectedTable = "ИЗБРАНО";

        /// <summary>
        /// Column order shared by the rows table and the selection table; RowValues builds its
        /// dictionary with exactly these keys, so a name added here needs a matching entry there.
        /// </summary>
        public static readonly string[] RowFields = new string[]
        {
            "НОМЕР", "КОД", "ПОЗИЦИЯ", "МЯРКА", "КОЛИЧЕСТВО", "ЕДИНИЧНА_ЦЕНА", "СТОЙНОСТ",
            "ТРУД", "МАТЕРИАЛИ", "МЕХАНИЗАЦИЯ", "ДРУГИ", "НВР", "ВИД", "ГРУПА", "РАЗДЕЛ", "НИВО", "БЕЛЕЖКА"
        };

        /// <summary>
        /// Column order of the resource table; ResourceValues supplies one value for each of these
        /// names.
        /// </summary>
        public static readonly string[] ResourceFields = new string[]
        {
            "ВИД", "КОД", "ИМЕ", "МЯРКА", "НОРМА", "К", "ЦЕНА", "КОЛИЧЕСТВО", "СТОЙНОСТ",
            "ПОЗИЦИЯ", "КОД_НА_ПОЗИЦИЯТА", "НОМЕР"
        };

        public static void AddTo(ScriptTableSet tables, EstimatingModel model)
        {
            ScriptList rows = tables.AddTable(RowsTable, RowFields);
            ScriptList resources = tables.AddTable(ResourcesTable, ResourceFields);
            // Both tables already exist at this point, so a null model leaves them registered but
            // empty.
            if (model == null) return;

            // includeBranches is false, so clones never appear as rows themselves; they only fill
            // the group and section columns of the rows below them.
            Walk(model.Rows, 1, null, null, false, delegate(RowBase row, int level, CloneModel group, CloneModel section)
            {
                ScriptTableSet.AddRow(rows, RowsTable, RowValues(row, level, group, section), null, row);
                RowModel rowModel = row as RowModel;
                // Only RowModel positions with an analysis contribute resources; flat rows still
                // appear in the rows table but add nothing to the resource table.
                if (rowModel == null || rowModel.RowAnalisys == null) return;
                foreach (ResourceModel resource in rowModel.RowAnalisys.Resources)
                    if (resource != null)
                        ScriptTableSet.AddRow(resources, ResourcesTable, ResourceValues(model, rowModel, resource), null, rowModel).Item = resource;
            });
        }

        public static void AddSelection(ScriptTableSet tables, EstimatingModel model, IEnumerable<RowBase> selected)
        {
            ScriptList table = tables.AddTable(SelectedTable, RowFields);
            if (model == null || selected == null) return;
            // Null entries are dropped and duplicates collapse in the set; when nothing is left,
            // the selection table stays empty.
            HashSet<RowBase> wanted = new HashSet<RowBase>(selected.Where(x => x != null));
            if (wanted.Count == 0) return;
            // includeBranches is true here, so a selected clone is listed itself; rows come out in
            // model order, not in the order they were selected.
            Walk(model.Rows, 1, null, null, true, delegate(RowBase row, int level, CloneModel group, CloneModel section)
            {
                if (wanted.Contains(row))
                    ScriptTableSet.AddRow(table, SelectedTable, RowValues(row, level, group, section), null, row);
            });
        }

        public static void SetProject(ScriptRecord project, EstimatingModel model)
        {
            project.Set("СЕКЦИЯ", "сметка");
            if (model == null)
            {
                // With no model only the section, an empty name and the new-file placeholder are
                // set; type, description, parties and totals are not written at all.
                project.Set("ИМЕ", string.Empty); project.Set("ФАЙЛ", "[нов файл]"); return;
            }
            InfoModel info = model.InfoModel;
            project.Set("ИМЕ", info == null ? string.Empty : info.Title ?? string.Empty);
            project.Set("ФАЙЛ", ScriptTablesBuilder.FileName(model.FilePath));
            project.Set("ТИП", info == null ? string.Empty : info.Type ?? string.Empty);
            project.Set("ОПИСАНИЕ", info == null ? string.Empty : info.Description ?? string.Empty);
            project.Set("ИНВЕСТИТОР", info == null ? string.Empty : info.Investor ?? string.Empty);
            project.Set("ИЗПЪЛНИТЕЛ", info == null ? string.Empty : info.Author ?? string.Empty);
            project.Set("СТОЙНОСТ", model.TotalPriceWithProfit);
            project.Set("СТОЙНОСТ_БЕЗ_ДДС", model.TotalPriceWithoutVat);
            project.Set("ДДС", model.Vat);
            // Each custom property with a non-blank name becomes an extra column named by its
            // trimmed name; a null value is stored as an empty string.
            if (info != null && info.CustomPropertys != null)
                foreach (CustomPropertyModel property in info.CustomPropertys)
                    if (property != null && !string.IsNullOrWhiteSpace(property.Name))
                        project.SetColumn(property.Name.Trim(), property.Value ?? string.Empty);
        }

        internal delegate void RowVisitor(RowBase row, int level, CloneModel group, CloneModel section);

        /// <summary>
        /// Depth-first walk. Children of a clone get level + 1 and that clone as their group, while
        /// section is fixed at the first clone entered from the top and passed down unchanged.
        /// Example: top-level clone A holding clone B holding row R gives A (level 1, no group, no
        /// section), B (level 2, group A, section A) and R (level 3, group B, section A).
        /// </summary>
        internal static void Walk(IEnumerable<RowBase> rows, int level, CloneModel group,
            CloneModel section, bool includeBranches, RowVisitor visit)
        {
            if (rows == null) return;
            foreach (RowBase row in rows)
            {
                // Null rows and EmptyRowModel spacers are skipped completely, so they never reach
                // the visitor and are not counted as levels.
                if (row == null || row is EmptyRowModel) continue;
                CloneModel clone = row as CloneModel;
                if (clone != null)
                {
                    if (includeBranches) visit(clone, level, group, section);
                    // The visitor sees a branch before its contents, which keeps parents ahead of
                    // their children in the output order.
                    Walk(clone.Items, level + 1, clone, section == null ? clone : section, includeBranches, visit);
                }
                else visit(row, level, group, section);
            }
        }

        /// <summary>
        /// Top-level rows have no group or section, so both columns hold empty strings. Text fields
        /// turn null into empty strings, while numeric totals pass through as they are.
        /// </summary>
        private static Dictionary<string, object> RowValues(RowBase row, int level, CloneModel group, CloneModel section)
        {
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "НОМЕР", row.PathCode ?? string.Empty }, { "КОД", row.Code ?? string.Empty },
                { "ПОЗИЦИЯ", row.RowName ?? string.Empty }, { "МЯРКА", row.RowDimension ?? string.Empty },
                { "КОЛИЧЕСТВО", row.Quantity }, { "ЕДИНИЧНА_ЦЕНА", row.UnitPriceWithProfitRate },
                { "СТОЙНОСТ", row.TotalPriceWithProfit }, { "ТРУД", row.TotalWorkPrice },
                { "МАТЕРИАЛИ", row.TotalMaterialPrice }, { "МЕХАНИЗАЦИЯ", row.TotalMechanizationPrice },
                { "ДРУГИ", OtherTotal(row) }, { "НВР", row.TotalExecutionTime }, { "ВИД", Kind(row) },
                { "ГРУПА", group == null ? string.Empty : group.RowName ?? string.Empty },
                { "РАЗДЕЛ", section == null ? string.Empty : section.RowName ?? string.Empty },
                { "НИВО", (double)level }, { "БЕЛЕЖКА", row.Notes ?? string.Empty }
            };
        }

        private static Dictionary<string, object> ResourceValues(EstimatingModel model, RowModel position, ResourceModel resource)
        {
            // A null position quantity counts as zero. Example: position quantity 10, norm 0.5, K
            // 1.2 and price 20 give КОЛИЧЕСТВО 5 and СТОЙНОСТ 5 × 1.2 × 20 = 120.
            double total = position.Quantity.GetValueOrDefault() * resource.Quantity;
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "ВИД", ResourceKind(model, resource.ResourceType) },
                { "КОД", resource.Code ?? string.Empty }, { "ИМЕ", resource.ResourceName ?? string.Empty },
                { "МЯРКА", resource.ResourceDimension ?? string.Empty }, { "НОРМА", resource.Quantity },
                { "К", resource.K }, { "ЦЕНА", resource.UnitPrice }, { "КОЛИЧЕСТВО", total },
                { "СТОЙНОСТ", total * resource.K * resource.UnitPrice }, { "ПОЗИЦИЯ", position.RowName ?? string.Empty },
                { "КОД_НА_ПОЗИЦИЯТА", position.Code ?? string.Empty }, { "НОМЕР", position.PathCode ?? string.Empty }
            };
        }

        private static string Kind(RowBase row)
        {
            if (row is CloneModel) return "клон";
            if (row is FlatRowModel) return "плосък ред";
            return "позиция";
        }

        /// <summary>
        /// Returns null only when all six totals are null; otherwise missing ones count as zero.
        /// Example: others 3, custom 1 null, custom 2 equal to 2 and the rest null give 5.
        /// </summary>
        private static double? OtherTotal(RowBase row)
        {
            double?[] values = new double?[] { row.TotalOthersPrice, row.TotalCustomResource01,
                row.TotalCustomResource02, row.TotalCustomResource03, row.TotalCustomResource04, row.TotalCustomResource05 };
            if (values.All(x => !x.HasValue)) return null;
            return values.Sum(x => x.GetValueOrDefault());
        }

        /// <summary>
        /// The four built-in kinds get fixed labels. CustomType01 to CustomType05 take the trimmed type
        /// name configured in the model. With no model, no custom resources model, a blank name or
        /// any other enum value, the label falls back to the enum's description.
        /// </summary>
        public static string ResourceKind(EstimatingModel model, ResourceType type)
        {
            switch (type)
            {
                case ResourceType.Work: return "труд";
                case ResourceType.Material: return "материал";
                case ResourceType.Mechanization: return "механизация";
                case ResourceType.Other: return "друго";
                default:
                    CustomResourcesModel custom = model == null ? null : model.CustomResourcesModel;
                    string name = null;
                    if (custom != null)
                    {
                        if (type == ResourceType.CustomType01) name = custom.CustomType01;
                        if (type == ResourceType.CustomType02) name = custom.CustomType02;
                        if (type == ResourceType.CustomType03) name = custom.CustomType03;
                        if (type == ResourceType.CustomType04) name = custom.CustomType04;
                        if (type == ResourceType.CustomType05) name = custom.CustomType05;
                    }
                    return string.IsNullOrWhiteSpace(name) ? EnumHelper.GetDescription(type) : name.Trim();
            }
        }
    }
}
