/*
 * Moves estimate rows and priced resources between the editor and the system clipboard in two
 * forms at once. One form is model objects that any reader of the clipboard can take. The other is
 * a private copy of the editor items, kept in static fields. Each Set method builds a DataObject,
 * refreshes the private copy and calls Publish, which stamps a fresh GUID token on the data. The
 * Get methods first check that the clipboard still carries that token; if it does they return the
 * private copy, and otherwise they rebuild editor items from whichever model format is present.
 * Rows and resources share one token and each clears the other's private copy, so only the latest
 * kind of content is held.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PECore;
using PEModel;
using VelsaVo;
using VelsaVo.Editing;
namespace VelsaVoEditing
{
    /// <summary>
    /// All state is static, so every editor instance in the process shares one private clipboard
    /// copy.
    /// </summary>
    internal static class XdbClipboardBridge
    {
        /// <summary>
        /// Clipboard format name under which Publish stores the token and IsOwnContent reads it
        /// back.
        /// </summary>
        private const string TokenFormat = "VelsaVoEditing.ClipboardToken";
        /// <summary>
        /// GUID of the last Publish; while it is null, IsOwnContent is false.
        /// </summary>
        private static string _token;
        /// <summary>
        /// Private copy of the last copied or cut rows; null while resources are the latest
        /// content.
        /// </summary>
        private static List<XdbEditorRow> _rows;
        private static List<XdbEditorResource> _resources;
        /// <summary>
        /// True when _rows holds the original cut rows rather than clones; GetRows resets it after
        /// the first paste.
        /// </summary>
        private static bool _rowsAreCut = false;

        public static void SetRow(XdbEditorRow row, bool isCut) =>
            SetRows(new List<XdbEditorRow> { row }, isCut);

        /// <summary>
        /// Null or empty input leaves both the clipboard and the private copy untouched. On copy
        /// the rows are cloned at once, so later edits to the source do not reach the paste; on cut
        /// the originals are kept so that the first paste can move them.
        /// </summary>
        public static void SetRows(IList<XdbEditorRow> rows, bool isCut)
        {
            if (rows == null || rows.Count == 0)
                return;

            DataObject data = new DataObject();
            // The first row is always stored alone under its runtime type name, so single-row
            // readers can take it even when several rows are copied.
            PEModel.RowBase first = ToRowBase(rows[0]);
            data.SetData(first.GetType().ToString(), first);
            // The pack holding every row is added only for two or more rows, and GetRows prefers
            // it when present.
            if (rows.Count > 1)
            {
                RowsPackModel pack = new RowsPackModel();
                foreach (XdbEditorRow row in rows)
                    pack.Rows.Add(ToRowBase(row));
                data.SetData(typeof(RowsPackModel).ToString(), pack);
            }
            _rows = new List<XdbEditorRow>();
            foreach (XdbEditorRow row in rows)
                _rows.Add(isCut ? row : row.CloneAsNew());
            _resources = null;
            _rowsAreCut = isCut;
            Publish(data);
        }

        /// <summary>
        /// Publishes all resources of one row as an AnalysisModel carrying the row's code; the
        /// private copy keeps clones, and _rows is cleared.
        /// </summary>
        public static void SetAnalysis(XdbEditorRow row)
        {
            DataObject data = new DataObject();
            PEModel.AnalysisModel analysis = new PEModel.AnalysisModel();
            _resources = new List<XdbEditorResource>();
            foreach (XdbEditorResource resource in row.Resources)
            {
                analysis.Resources.Add(ToResourceModel(resource));
                _resources.Add(resource.CloneAsNew());
            }
            analysis.Code = row.Code;
            data.SetData(typeof(PEModel.AnalysisModel).ToString(), analysis);
            _rows = null;
            Publish(data);
        }

        public static void SetResource(XdbEditorResource resource) =>
            SetResources(new List<XdbEditorResource> { resource });

        /// <summary>
        /// One resource goes out as a ResourceModel and several as an AnalysisModel with no code
        /// set; GetResources reads back either form.
        /// </summary>
        public static void SetResources(IList<XdbEditorResource> resources)
        {
            if (resources == null || resources.Count == 0)
                return;

            DataObject data = new DataObject();
            if (resources.Count == 1)
                data.SetData(typeof(PEModel.ResourceModel).ToString(), ToResourceModel(resources[0]));
            else
            {
                PEModel.AnalysisModel analysis = new PEModel.AnalysisModel();
                foreach (XdbEditorResource resource in resources)
                    analysis.Resources.Add(ToResourceModel(resource));
                data.SetData(typeof(PEModel.AnalysisModel).ToString(), analysis);
            }
            _rows = null;
            _resources = new List<XdbEditorResource>();
            foreach (XdbEditorResource resource in resources)
                _resources.Add(resource.CloneAsNew());
            Publish(data);
        }

        /// <summary>
        /// A new GUID on every publish means an older token never matches newer content. Passing
        /// true to SetDataObject keeps the data on the clipboard after the application exits.
        /// </summary>
        private static void Publish(DataObject data)
        {
            _token = Guid.NewGuid().ToString();
            data.SetData(TokenFormat, _token);
            Clipboard.SetDataObject(data, true);
        }

        public static bool HasAnything() => HasRows() || HasResources();

        /// <summary>
        /// Only checks that a known format name is present; the data itself is not read.
        /// </summary>
        public static bool HasRows() => Contains(typeof(PEModel.RowModel))
            || Contains(typeof(PEModel.CloneModel))
            || Contains(typeof(PEModel.RowsPackModel));

        public static bool HasResources() => Contains(typeof(PEModel.AnalysisModel))
            || Contains(typeof(PEModel.ResourceModel));

        /// <summary>
        /// skipped counts the resources dropped while rebuilding rows from model formats; it stays
        /// 0 for own content.
        /// </summary>
        public static List<XdbEditorRow> GetRows(out int skipped)
        {
            skipped = 0;
            List<XdbEditorRow> rows = new List<XdbEditorRow>();
            if (IsOwnContent() && _rows != null)
            {
                foreach (XdbEditorRow row in _rows)
                    rows.Add(_rowsAreCut ? row : row.CloneAsNew());
                // After the first paste of cut rows, those originals have been handed out, so
                // clones of them replace the private copy and later pastes act like copies.
                // Example: cut A, the first paste returns A itself, and a second paste returns a
                // clone of A.
                if (_rowsAreCut)
                {
                    _rows = new List<XdbEditorRow>();
                    foreach (XdbEditorRow row in rows)
                        _rows.Add(row.CloneAsNew());
                    _rowsAreCut = false;
                }
                return rows;
            }
            // For foreign or stale content the pack is tried first, then a single CloneModel, then
            // a single RowModel.
            RowsPackModel pack = Get(typeof(PEModel.RowsPackModel)) as PEModel.RowsPackModel;
            if (pack != null)
            {
                foreach (PEModel.RowBase row in pack.Rows)
                    rows.Add(FromRowBase(row, ref skipped));
                return rows;
            }
            PEModel.RowBase item = Get(typeof(PEModel.CloneModel)) as PEModel.RowBase
                ?? Get(typeof(PEModel.RowModel)) as PEModel.RowBase;
            if (item != null)
                rows.Add(FromRowBase(item, ref skipped));
            return rows;
        }

        /// <summary>
        /// Own resources are always cloned per paste, since SetAnalysis and SetResources keep only
        /// clones and never a cut original.
        /// </summary>
        public static List<XdbEditorResource> GetResources(out int skipped)
        {
            skipped = 0;
            List<XdbEditorResource> resources = new List<XdbEditorResource>();
            if (IsOwnContent() && _resources != null)
            {
                foreach (XdbEditorResource resource in _resources)
                    resources.Add(resource.CloneAsNew());
                return resources;
            }
            PEModel.AnalysisModel analysis = Get(typeof(PEModel.AnalysisModel)) as PEModel.AnalysisModel;
            if (analysis != null)
            {
                foreach (PEModel.ResourceModel resource in analysis.Resources)
                    AddResource(resources, resource, ref skipped);
                return resources;
            }
            PEModel.ResourceModel single = Get(typeof(PEModel.ResourceModel)) as PEModel.ResourceModel;
            if (single != null)
                AddResource(resources, single, ref skipped);
            return resources;
        }

        /// <summary>
        /// If another program has replaced the clipboard, the token is missing or different, so the
        /// Get methods fall back to the model formats. Any exception from clipboard access counts
        /// as not own content.
        /// </summary>
        private static bool IsOwnContent()
        {
            if (_token == null)
                return false;
            try
            {
                return Clipboard.ContainsData(TokenFormat) && Clipboard.GetData(TokenFormat) as string == _token;
            }
            catch
            {
                return false;
            }
        }

        private static bool Contains(Type type)
        {
            try
            {
                // Any exception while querying the clipboard is treated as the format being
                // absent.
                return Clipboard.ContainsData(type.ToString());
            }
            catch
            {
                return false;
            }
        }

        private static object Get(Type type)
        {
            try
            {
                // Returns null when the format is absent or reading fails, and callers then try
                // the next format.
                return Clipboard.ContainsData(type.ToString()) ? Clipboard.GetData(type.ToString()) : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Branch rows become CloneModel groups with their children converted recursively and
        /// marked expanded. Leaf rows become RowModel items with quantity fixed at 1 and their
        /// resources listed in RowAnalisys.
        /// </summary>
        private static PEModel.RowBase ToRowBase(XdbEditorRow row)
        {
            if (row.IsBranch)
            {
                PEModel.CloneModel clone = PEModel.RowFactory.CreateClone();
                clone.Code = row.Code;
                clone.RowName = row.Name;
                clone.Notes = row.Note;
                clone.IsExpanded = true;
                foreach (XdbEditorRow child in row.Children)
                    clone.Items.Add(ToRowBase(child));
                return clone;
            }

            PEModel.RowModel model = PEModel.RowFactory.CreateRow();
            model.Code = row.Code;
            model.RowName = row.Name;
            model.RowDimension = row.Unit;
            model.Quantity = 1;
            model.Notes = row.Note;
            foreach (XdbEditorResource resource in row.Resources)
                model.RowAnalisys.Resources.Add(ToResourceModel(resource));
            return model;
        }

        /// <summary>
        /// Norm is carried as Quantity and Coefficient as K; AddResource maps them back the same
        /// way.
        /// </summary>
        private static PEModel.ResourceModel ToResourceModel(XdbEditorResource resource) =>
            new PEModel.ResourceModel
            {
                ResourceType = ToResourceType(resource.Kind),
                Code = resource.Code,
                ResourceName = resource.Name,
                ResourceDimension = resource.Unit,
                Quantity = resource.Norm,
                K = resource.Coefficient,
                UnitPrice = resource.Price
            };

        /// <summary>
        /// Inverse of ToRowBase: the branch flag comes from the model type, groups recurse into
        /// their children, and only leaf rows take a unit and resources.
        /// </summary>
        private static XdbEditorRow FromRowBase(PEModel.RowBase rowBase, ref int skipped)
        {
            XdbEditorRow row = new XdbEditorRow
            {
                IsBranch = rowBase is PEModel.CloneModel,
                Code = rowBase.Code,
                Name = rowBase.RowName,
                Note = rowBase.Notes
            };
            if (rowBase is PEModel.CloneModel)
            {
                foreach (PEModel.RowBase child in rowBase.Items)
                    row.Children.Add(FromRowBase(child, ref skipped));
                return row;
            }

            row.Unit = rowBase.RowDimension;
            // RowAnalisys may be null on incoming models, in which case the row gets no resources.
            if (rowBase.RowAnalisys != null)
            {
                foreach (PEModel.ResourceModel resource in rowBase.RowAnalisys.Resources)
                    AddResource(row.Resources, resource, ref skipped);
            }
            return row;
        }

        private static void AddResource(
            IList<XdbEditorResource> resources,
            PEModel.ResourceModel resource,
            ref int skipped)
        {
            // ToKind returns Unknown for any type outside the four known ones, so such resources
            // are counted in skipped instead of being pasted.
            XdbResourceKind kind = ToKind(resource.ResourceType);
            if (kind == XdbResourceKind.Unknown)
            {
                skipped++;
                return;
            }
            resources.Add(new XdbEditorResource
            {
                Kind = kind,
                Code = (resource.Code ?? string.Empty).Trim() == "-" ? string.Empty : resource.Code,
                Name = resource.ResourceName,
                Unit = resource.ResourceDimension,
                Norm = resource.Quantity,
                Coefficient = resource.K,
                Price = resource.UnitPrice
            });
        }

        /// <summary>
        /// Services are written as Other; kinds other than Material, Mechanization and Service,
        /// Unknown included, are written as Work.
        /// </summary>
        private static ResourceType ToResourceType(XdbResourceKind kind)
        {
            switch (kind)
            {
                case XdbResourceKind.Material: return ResourceType.Material;
                case XdbResourceKind.Mechanization: return ResourceType.Mechanization;
                case XdbResourceKind.Service: return ResourceType.Other;
                default: return ResourceType.Work;
            }
        }

        private static XdbResourceKind ToKind(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Work: return XdbResourceKind.Work;
                case ResourceType.Material: return XdbResourceKind.Material;
                case ResourceType.Mechanization: return XdbResourceKind.Mechanization;
                case ResourceType.Other: return XdbResourceKind.Service;
                // Types with no editor counterpart fall to Unknown, which AddResource uses as its
                // signal to skip.
                default: return XdbResourceKind.Unknown;
            }
        }
    }

    public class XdbRowEventArgs : EventArgs
    {
        /// <summary>
        /// Carries one editor row to handlers of row events.
        /// </summary>
        public XdbRowEventArgs(XdbEditorRow row)
        {
            Row = row;
        }

        public XdbEditorRow Row { get; private set; }
    }

    public class XdbEntryEventArgs : EventArgs
    {
        /// <summary>
        /// Carries one catalog entry to handlers of entry events.
        /// </summary>
        public XdbEntryEventArgs(XdbEditorCatalogEntry entry)
        {
            Entry = entry;
        }

        public XdbEditorCatalogEntry Entry { get; private set; }
    }

    /// <summary>
    /// Pairs a catalog entry with a caption built once in the constructor; ToString returns that
    /// caption, so controls that show an item's text display it.
    /// </summary>
    public sealed class XdbCatalogPick
    {
        public XdbCatalogPick(XdbEditorCatalogEntry entry)
        {
            Entry = entry;
            // Labour entries always show a fixed unit text instead of their own unit. Other units
            // are trimmed, and an empty one is shown as a dash.
            string unit = entry.Kind == XdbResourceKind.Work ? "ч.ч." : entry.Unit.Trim();
            // Example: name "Sand ", unit "m3" and price 1234.5 give "Sand, m3, 1,234.50" under an
            // English culture, since N2 adds group separators and two decimals.
            Title = string.Format("{0}, {1}, {2:N2}", entry.FullName.Trim(), unit.Length > 0 ? unit : "-", entry.Price);
        }

        public XdbEditorCatalogEntry Entry { get; private set; }

        public string Title { get; private set; }

        public override string ToString() => Title;
    }
}
