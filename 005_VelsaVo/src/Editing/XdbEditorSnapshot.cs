/*
 * Converts a parsed cost-norm database into an observable editing tree and back, and holds the
 * editing model's row, resource, price-scaling and usage-report types. Load parses the bytes,
 * builds nested rows and catalog entries from flat rows by their depth, and keeps the original
 * bytes. Save parses those bytes again and writes only the attributes whose values differ. It
 * matches each edited item back to its source row through SourceIndex, then regenerates every path
 * from the tree depths. Rows and resources report edits upward to the owning document through
 * Owner, Parent and Document, which their collection handlers keep in step. Cached totals are
 * dropped whenever a resource, the branch flag or the attachment changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;

namespace VelsaVo.Editing
{
    internal static class XdbEditorMapper
    {
        // ---- Зареждане -----------------------------------

        public static XdbEditorDocument Load(byte[] content)
        {
            // The source is parsed once here; LoadRows and the catalog loop read from it, and the
            // raw bytes are kept afterwards for Save.
            XdbDocument source = XdbReader.Read(content);
            XdbEditorDocument document = new XdbEditorDocument();
            // All property assignments during population happen inside WithoutTracking, and
            // IsChanged is also cleared explicitly after it, so a freshly loaded document starts
            // unchanged.
            document.WithoutTracking(delegate
            {
                document.Name = source.Info.GetOrEmpty("dbName");
                document.Code = source.Info.GetOrEmpty("Code");
                document.Description = source.Info.GetOrEmpty("Description");
                document.Author = source.Info.GetOrEmpty("Author");
                document.Revision = source.Info.GetOrEmpty("Revison");
                document.Notes = source.Info.Note ?? string.Empty;

                XdbPercents percents = source.GetPercents();
                document.PercentWork = percents.Work;
                document.PercentMaterials = percents.Materials;
                document.PercentMechanization = percents.Mechanization;
                document.PercentServices = percents.Services;

                LoadRows(source, document);
                foreach (XdbResourceKind kind in XdbEditorNames.Kinds)
                {
                    LoadCatalog(source.CatalogFor(kind), kind, document.CatalogFor(kind));
                }
            });
            // OriginalContent is what Save parses again, so any attribute the editor does not
            // model survives a round trip untouched.
            document.OriginalContent = content;
            document.LastSavedContent = content;
            document.IsChanged = false;
            return document;
        }

        private static void LoadRows(XdbDocument source, XdbEditorDocument document)
        {
            // The list holds the chain of open ancestors: index 0 is the current top-level row and
            // the last element is the nearest possible parent. A row at depth d keeps the first
            // d-1 ancestors.
            List<XdbEditorRow> ancestors = new List<XdbEditorRow>();
            XdbPercents percents = source.GetPercents();
            for (int i = 0; i < source.Cmp.Rows.Count; i++)
            {
                XdbRow raw = source.Cmp.Rows[i];
                int depth = raw.Depth;
                // A row may go at most one level deeper than the previous row. For depths 1,2,4
                // the third row needs three ancestors while only two exist, so loading stops with
                // a format error instead of guessing a parent.
                if (depth - 1 > ancestors.Count)
                {
                    throw new XdbFormatException(string.Format(CultureInfo.InvariantCulture,
                        "Ред „{0}“ (път {1}) е вложен в липсващ клон.", raw.Code, raw.Path));
                }
                // Trims the chain back to the row's parent level. For depths 1,2,3,2 the chain is
                // [a,b,c] before the last row; removing from index 1 leaves [a], so the new row
                // becomes a's child.
                ancestors.RemoveRange(depth - 1, ancestors.Count - (depth - 1));
                XdbEditorRow row = ToRow(raw, i, percents);
                if (ancestors.Count == 0)
                {
                    document.Rows.Add(row);
                }
                else
                {
                    XdbEditorRow parent = ancestors[ancestors.Count - 1];
                    // Positions cannot hold children, so a row nested under a non-branch rejects
                    // the whole file.
                    if (!parent.IsBranch)
                    {
                        throw new XdbFormatException(string.Format(CultureInfo.InvariantCulture,
                            "Ред „{0}“ (път {1}) е вложен в позиция, а не в клон.", raw.Code, raw.Path));
                    }
                    parent.Children.Add(row);
                }
                // Every row, branch or not, is pushed, so a deeper following row can reach the
                // nesting check above.
                ancestors.Add(row);
            }
        }

        private static XdbEditorRow ToRow(XdbRow raw, int index, XdbPercents percents)
        {
            XdbEditorRow row = new XdbEditorRow
            {
                IsBranch = raw.IsBranch,
                Code = raw.Code,
                Name = raw.Name,
                Note = raw.Note ?? string.Empty
            };
            // The row's position in the flat source list. Save uses it to find and reuse the same
            // raw row.
            row.SourceIndex = index;
            if (raw.IsBranch)
            {
                // Branches skip the unit, the resources and the stale check, so they keep an empty
                // Resources collection.
                return row; // клон не носи разбор
            }
            row.Unit = raw.Unit;
            List<XdbResourceRecord> records = raw.GetResources();
            for (int i = 0; i < records.Count; i++)
            {
                XdbResourceRecord record = records[i];
                // A single unparsable or unclassified record fails the whole load. This keeps
                // every loaded resource convertible back through IXdbResourceValues.
                if (!record.IsWellFormed || record.Kind == XdbResourceKind.Unknown)
                {
                    throw new XdbFormatException(string.Format(CultureInfo.InvariantCulture,
                        "Анализът на ред „{0}“ съдържа запис, който не е във формата: „{1}“.", raw.Code, record.Raw));
                }
                // The record's index is kept so that SavePosition can reuse the untouched record
                // text in place of a reformatted one.
                row.Resources.Add(XdbEditorResource.FromRecord(record, i));
            }
            // Totals are checked only when there are records. A position with an empty analysis is
            // never marked stale, whatever its stored totals say.
            if (records.Count > 0)
            {
                // Stale means the stored totals disagree with a recalculation from the stored
                // records and the file's percentages. The editor flags the row but does not
                // rewrite it until something forces recalculation.
                row.IsCacheStale = !XdbCalculator.Calculate(records, percents).Matches(raw);
            }
            return row;
        }

        /// <summary>
        /// Uses the same ancestor-chain technique as LoadRows, but is lenient: catalogs never fail
        /// to load on bad nesting.
        /// </summary>
        private static void LoadCatalog(XdbSection section, XdbResourceKind kind, ObservableCollection<XdbEditorCatalogEntry> catalog)
        {
            List<XdbEditorCatalogEntry> ancestors = new List<XdbEditorCatalogEntry>();
            for (int i = 0; i < section.Rows.Count; i++)
            {
                XdbRow raw = section.Rows[i];
                int depth = raw.Depth;
                // A jump of more than one level is clamped to one level deeper than the previous
                // entry. For depths 1,3 the second entry is treated as depth 2 and becomes the
                // first entry's child.
                if (depth - 1 > ancestors.Count)
                {
                    depth = ancestors.Count + 1;
                }
                ancestors.RemoveRange(depth - 1, ancestors.Count - (depth - 1));
                XdbEditorCatalogEntry entry = XdbEditorCatalogEntry.FromRow(raw, kind, i);
                if (ancestors.Count == 0)
                {
                    catalog.Add(entry);
                }
                else
                {
                    // Unlike positions, catalog entries are attached without checking that the
                    // parent is a branch.
                    ancestors[ancestors.Count - 1].Children.Add(entry);
                }
                ancestors.Add(entry);
            }
        }

        // ---- Запис ------------------

        public static XdbDocument Save(XdbEditorDocument document)
        {
            // Starting from the original parse keeps unknown attributes, note forms and section
            // forms. A document with no original content starts from an empty skeleton.
            XdbDocument target = document.OriginalContent != null
                ? XdbReader.Read(document.OriginalContent)
                : XdbDocument.CreateEmpty(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

            XdbPercents percents = document.GetPercents();
            // The comparison must come before SetPercents overwrites the target's values. When the
            // percentages differ, every position's totals are recalculated even if its resources
            // are unchanged.
            bool percentsChanged = !IsSame(percents, target.GetPercents());

            SaveInfo(document, target);
            target.SetPercents(percents);
            SaveRows(document, target, percents, percentsChanged);
            foreach (XdbResourceKind kind in XdbEditorNames.Kinds)
            {
                SaveCatalog(document, kind, target.CatalogFor(kind));
            }
            return target;
        }

        private static void SaveInfo(XdbEditorDocument document, XdbDocument target)
        {
            SetIfChanged(target.Info, "dbName", document.Name);
            SetIfChanged(target.Info, "Code", document.Code);
            SetIfChanged(target.Info, "Description", document.Description);
            SetIfChanged(target.Info, "Author", document.Author);
            SetIfChanged(target.Info, "Revison", document.Revision);
            SetNoteIfChanged(target.Info, document.Notes);
        }

        private static void SaveRows(XdbEditorDocument document, XdbDocument target, XdbPercents percents, bool percentsChanged)
        {
            // Copies the old rows before the section is cleared. Items with a valid,
            // not-yet-claimed SourceIndex pick up their old raw row from this list.
            List<XdbRow> sources = new List<XdbRow>(target.Cmp.Rows);
            HashSet<int> used = new HashSet<int>();
            List<XdbRow> raws = new List<XdbRow>();
            List<int> depths = new List<int>();

            foreach (XdbEditorRow row in document.AllRows())
            {
                // A snapshot copy keeps its SourceIndex, so two editor rows can point at the same
                // source. The first in tree order claims it and later ones get fresh raw rows.
                XdbRow raw = TakeSource(sources, used, row.SourceIndex);
                if (raw != null && raw.IsBranch != row.IsBranch)
                {
                    raw = null; // Клонът е станал позиция или обратното
                }
                // A row turned from branch to position or back also lands here, because its old
                // raw row's shape no longer fits.
                bool isNew = raw == null;
                if (isNew)
                {
                    raw = XdbRow.CreateFor("СМР", row.IsBranch);
                }

                SetIfChanged(raw, "Основание", row.Code);
                SetIfChanged(raw, "Име", row.Name);
                SetNoteIfChanged(raw, row.Note);

                if (!row.IsBranch)
                {
                    // New rows always get totals written. Existing rows get them when the analysis
                    // changed, the percentages changed, or the user set ForceRecalculate.
                    SavePosition(row, raw, percents, isNew || percentsChanged || row.ForceRecalculate);
                }

                raws.Add(raw);
                // Depth is collected in the same order as the raw rows, so each path generated
                // from this list lines up with its raw row by index.
                depths.Add(row.Depth);
            }

            // Пътищата се пренареждат за всички — така файлът, записан през
            // редактора, е проверим независимо от историята на редакцията.
            List<string> paths = XdbPath.Generate(depths);
            for (int i = 0; i < raws.Count; i++)
            {
                SetIfChanged(raws[i], "Path", paths[i]);
            }

            // The section is rebuilt from the tree alone. Source rows that no editor row claimed
            // are dropped, which is how deletions reach the file.
            target.Cmp.Rows.Clear();
            target.Cmp.Rows.AddRange(raws);
            // A section whose form was not recognised, or an empty document's section, is written
            // self-closed.
            if (target.Cmp.Form == XdbSectionForm.Missing)
            {
                target.Cmp.Form = XdbSectionForm.SelfClosed;
            }
        }

        /// <summary>
        /// Rewrites the analysis only when the resource list really differs, and rewrites the
        /// totals only when the analysis changed or recalculation is requested.
        /// </summary>
        private static void SavePosition(XdbEditorRow row, XdbRow raw, XdbPercents percents, bool recalculate)
        {
            SetIfChanged(raw, "м-ка", row.Unit);
            List<XdbResourceRecord> records = raw.GetResources();
            List<XdbResourceRecord> saved = new List<XdbResourceRecord>();
            // A different count already means the analysis must be rewritten, even if every
            // remaining resource matches its record.
            bool changed = records.Count != row.Resources.Count;
            for (int i = 0; i < row.Resources.Count; i++)
            {
                XdbEditorResource resource = row.Resources[i];
                int fromIndex = resource.SourceRecordIndex;
                // A resource is reused only if it still points at a record in range and every
                // field equals that record after the same rounding used on load. New and
                // cloned-as-new resources have index -1 and are always rebuilt.
                bool unchanged = fromIndex >= 0 && fromIndex < records.Count && resource.IsSameAs(records[fromIndex]);
                saved.Add(unchanged
                    ? records[fromIndex]
                    : XdbResourceRecord.Create(NormalizeCode(resource.Code), resource.Name, resource.Unit,
                        resource.Norm, resource.Coefficient, resource.Price, resource.Kind));
                // Reordering alone counts as a change. With three records and resources whose
                // source indices are 0,2,1, all three are unchanged, but the second and third sit
                // at new positions, so the analysis is rewritten.
                if (!unchanged || fromIndex != i)
                {
                    changed = true;
                }
            }
            if (changed)
            {
                // Reused records keep their original text and only rebuilt ones are reformatted,
                // so an edit to one resource leaves its neighbours' text untouched.
                raw.Set("Анализ", XdbAnalysisCodec.Format(saved));
            }
            if (!changed && !recalculate)
            {
                return;
            }

            // Totals come from the saved records, not the editor's cached totals, so the file
            // always agrees with the analysis it contains.
            XdbTotals totals = XdbCalculator.Calculate(saved, percents);
            raw.Set("Нвр", XdbNumber.FormatNorm(totals.LabourHours));
            raw.Set("Цена", XdbNumber.FormatMoney(totals.Price));
            raw.Set("Труд", XdbNumber.FormatMoney(totals.Work));
            raw.Set("Мат", XdbNumber.FormatMoney(totals.Materials));
            raw.Set("Мех", XdbNumber.FormatMoney(totals.Mechanization));
            raw.Set("Усл", XdbNumber.FormatMoney(totals.Services));
            raw.Set("Доп", XdbNumber.FormatMoney(totals.Additional));
        }

        private static void SaveCatalog(XdbEditorDocument document, XdbResourceKind kind, XdbSection target)
        {
            List<XdbRow> sources = new List<XdbRow>(target.Rows);
            HashSet<int> used = new HashSet<int>();
            List<XdbRow> raws = new List<XdbRow>();
            List<int> depths = new List<int>();
            // Each catalog kind stores its price under its own attribute name, supplied by the
            // entry type.
            string priceAttribute = XdbEditorCatalogEntry.PriceAttribute(kind);

            foreach (XdbEditorCatalogEntry entry in document.AllEntries(kind))
            {
                XdbRow raw = TakeSource(sources, used, entry.SourceIndex);
                if (raw != null && raw.IsBranch != entry.IsBranch)
                {
                    raw = null;
                }
                bool isNew = raw == null;
                if (isNew)
                {
                    raw = XdbRow.CreateFor(target.Name, entry.IsBranch);
                }

                SetIfChanged(raw, "Основание", entry.Code);
                SetIfChanged(raw, "Име", entry.Name);
                // Work entries carry a grade instead of a unit. Only materials also carry the
                // extra "дср" attribute.
                if (kind == XdbResourceKind.Work)
                {
                    SetIfChanged(raw, "Степен", entry.Grade);
                }
                else
                {
                    SetIfChanged(raw, "м-ка", entry.Unit);
                }
                if (kind == XdbResourceKind.Material)
                {
                    SetIfChanged(raw, "дср", entry.Dsr);
                }
                // The stored price is rounded to 2 decimals before comparing, so a stored 12.3449
                // against an editor price of 12.34 counts as unchanged and keeps its original
                // text.
                bool priceChanged = Math.Round(raw.GetNumber(priceAttribute), 2) != entry.Price;
                // Branches never get a price written, even if their entry has a non-zero Price.
                if (!entry.IsBranch && (isNew || priceChanged))
                {
                    raw.Set(priceAttribute, XdbNumber.FormatMoney(entry.Price));
                }

                raws.Add(raw);
                depths.Add(entry.Depth);
            }

            List<string> paths = XdbPath.Generate(depths);
            for (int i = 0; i < raws.Count; i++)
            {
                SetIfChanged(raws[i], "Path", paths[i]);
            }

            target.Rows.Clear();
            target.Rows.AddRange(raws);
            if (target.Form == XdbSectionForm.Missing)
            {
                target.Form = XdbSectionForm.SelfClosed;
            }
        }

        /// <summary>
        /// Returns null for index -1 (items created in the editor), for an index past the end of
        /// the source list, and for a source already claimed by an earlier item in this pass.
        /// </summary>
        private static XdbRow TakeSource(List<XdbRow> sources, HashSet<int> used, int sourceIndex)
        {
            if (sourceIndex < 0 || sourceIndex >= sources.Count || !used.Add(sourceIndex))
            {
                return null;
            }
            return sources[sourceIndex];
        }

        // Стойности и бележки се записват само при несъгласие.
        private static void SetIfChanged(XdbElement element, string name, string value)
        {
            // Null is treated as empty, and a missing attribute reads as empty. Setting an empty
            // value on an element without that attribute therefore adds nothing.
            value = value ?? string.Empty;
            if (element.GetOrEmpty(name) != value)
            {
                element.Set(name, value);
            }
        }

        private static void SetNoteIfChanged(XdbElement element, string note)
        {
            note = note ?? string.Empty;
            // A missing note and an empty note are equal, so an unchanged empty note never creates
            // a note node.
            if ((element.Note ?? string.Empty) == note)
            {
                return;
            }
            element.Note = note;
            // A note added to an element that had none is written as CDATA. An existing note keeps
            // its original form.
            if (element.NoteForm == XdbNoteForm.None)
            {
                element.NoteForm = XdbNoteForm.CData;
            }
        }

        private static bool IsSame(XdbPercents first, XdbPercents second)
        {
            // Exact equality. Any difference in any of the four percentages triggers a full
            // recalculation on save.
            return first.Work == second.Work && first.Materials == second.Materials
                && first.Mechanization == second.Mechanization && first.Services == second.Services;
        }

        private static string NormalizeCode(string code)
        {
            // A code made only of "-", spaces allowed, is stored as empty. Any other code is
            // returned as given, without trimming.
            return (code ?? string.Empty).Trim() == "-" ? string.Empty : code;
        }
    }

    // ---- Обвивки на модела --------------------------

    public static class XdbEditorNames
    {
        /// <summary>
        /// Display label for a resource line. Unknown and any other unlisted kind fall into the
        /// fifth group.
        /// </summary>
        public static string KindName(XdbResourceKind kind)
        {
            switch (kind)
            {
                case XdbResourceKind.Work: return "I. Труд";
                case XdbResourceKind.Material: return "II. Материали";
                case XdbResourceKind.Mechanization: return "III. Механизация";
                case XdbResourceKind.Service: return "IV. Услуги";
                default: return "V. Други";
            }
        }

        /// <summary>
        /// Catalog title per kind. Kinds without a catalog get an empty string.
        /// </summary>
        public static string CatalogName(XdbResourceKind kind)
        {
            switch (kind)
            {
                case XdbResourceKind.Work: return "Труд";
                case XdbResourceKind.Material: return "Материали";
                case XdbResourceKind.Mechanization: return "Механизация";
                case XdbResourceKind.Service: return "Услуги";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The four kinds that have catalogs, in the fixed order used for both loading and saving
        /// them.
        /// </summary>
        public static readonly XdbResourceKind[] Kinds = new[]
        {
            XdbResourceKind.Work, XdbResourceKind.Material, XdbResourceKind.Mechanization, XdbResourceKind.Service
        };
    }

    // Ресурс в позиция.
    public sealed class XdbEditorResource : XdbObservable, IXdbResourceValues
    {
        /// <summary>
        /// Backing fields are assigned directly by the clone and FromRecord initializers, which
        /// bypasses the setters' rounding, validation and notifications.
        /// </summary>
        private XdbResourceKind _kind;
        private double _norm;
        private double _price;

        /// <summary>
        /// Set and cleared by the owning row's Resources collection handler; edits are reported to
        /// the row only while it is set.
        /// </summary>
        public XdbEditorRow Owner { get; internal set; }
        /// <summary>
        /// Index into the owning row's source analysis records. It is -1 for resources that did not
        /// come from a record, which makes SavePosition write a new record.
        /// </summary>
        public int SourceRecordIndex { get; internal set; }

        public XdbEditorResource()
        {
            SourceRecordIndex = -1;
        }

        public XdbResourceKind Kind
        {
            get { return _kind; }
            set
            {
                // Besides the Kind notification, the display name is raised too, because KindName
                // is derived from the kind.
                if (Set(ref _kind, value))
                {
                    Raise("KindName");
                    NotifyOwner();
                }
            }
        }

        public string KindName
        {
            get { return XdbEditorNames.KindName(_kind); }
        }

        private string _code = string.Empty;
        public string Code
        {
            get { return _code; }
            set { if (Set(ref _code, value ?? string.Empty)) NotifyOwner(); }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { if (Set(ref _name, value ?? string.Empty)) NotifyOwner(); }
        }

        private string _unit = string.Empty;
        public string Unit
        {
            get { return _unit; }
            set { if (Set(ref _unit, value ?? string.Empty)) NotifyOwner(); }
        }

        public double Norm
        {
            get { return _norm; }
            set
            {
                // Negative values are ignored without error, and the old value stays.
                if (value < 0)
                {
                    return;
                }
                // Rounded to 4 decimals before comparing, so 2.00004 stored over 2 changes nothing
                // and raises no notification.
                if (Set(ref _norm, Math.Round(value, 4))) NotifyValue();
            }
        }

        /// <summary>
        /// Defaults to 1 so that a newly added resource's line value is not zeroed by the
        /// coefficient.
        /// </summary>
        private double _coefficient = 1;
        public double Coefficient
        {
            get { return _coefficient; }
            set
            {
                if (value < 0)
                {
                    return;
                }
                // Coefficients keep 2 decimals, for example 1.157 becomes 1.16.
                if (Set(ref _coefficient, Math.Round(value, 2))) NotifyValue();
            }
        }

        public double Price
        {
            get { return _price; }
            set
            {
                if (value < 0)
                {
                    return;
                }
                // Prices keep 2 decimals. An edit that rounds to the current value raises nothing
                // and does not mark the row.
                if (Set(ref _price, Math.Round(value, 2))) NotifyValue();
            }
        }

        public double Value
        {
            // Computed on each read from the three stored values, with no caching.
            get { return XdbCalculator.LineValue(_norm, _coefficient, _price); }
        }

        /// <summary>
        /// Editor resources are always treated as well-formed, since their fields are already typed
        /// and validated by the setters.
        /// </summary>
        bool IXdbResourceValues.IsWellFormed
        {
            get { return true; }
        }

        public bool IsSameAs(XdbResourceRecord record)
        {
            if (record == null || !record.IsWellFormed)
            {
                return false;
            }
            // The record's numbers are rounded exactly as FromRecord rounds them, so a loaded
            // resource that was never edited compares equal to its record.
            return _kind == record.Kind
                && _code == record.Code
                && _name == record.Name
                && _unit == record.Unit
                && _norm == Math.Round(record.Norm, 4)
                && _coefficient == Math.Round(record.Coefficient, 2)
                && _price == Math.Round(record.Price, 2);
        }

        /// <summary>
        /// Keeps the link to the source record, so a restored snapshot can still reuse the original
        /// analysis text.
        /// </summary>
        public XdbEditorResource CloneForSnapshot()
        {
            XdbEditorResource copy = CloneAsNew();
            copy.SourceRecordIndex = SourceRecordIndex;
            return copy;
        }

        /// <summary>
        /// The copy has no owner and index -1, so it is saved as a brand-new record wherever it is
        /// inserted.
        /// </summary>
        public XdbEditorResource CloneAsNew()
        {
            return new XdbEditorResource
            {
                _kind = _kind,
                _code = _code,
                _name = _name,
                _unit = _unit,
                _norm = _norm,
                _coefficient = _coefficient,
                _price = _price
            };
        }

        internal static XdbEditorResource FromRecord(XdbResourceRecord record, int recordIndex)
        {
            return new XdbEditorResource
            {
                _kind = record.Kind,
                _code = record.Code,
                _name = record.Name,
                _unit = record.Unit,
                _norm = Math.Round(record.Norm, 4),
                _coefficient = Math.Round(record.Coefficient, 2),
                _price = Math.Round(record.Price, 2),
                SourceRecordIndex = recordIndex
            };
        }

        /// <summary>
        /// Value depends on norm, coefficient and price, so a change to any of them refreshes it
        /// and then the row's totals.
        /// </summary>
        private void NotifyValue()
        {
            Raise("Value");
            NotifyOwner();
        }

        private void NotifyOwner()
        {
            if (Owner != null)
            {
                Owner.OnResourceChanged();
            }
        }
    }

    // Ред на разписка: клон или позиция.
    public sealed class XdbEditorRow : XdbObservable
    {
        private bool _isBranch;
        private bool _isCacheStale;
        private bool _forceRecalculate;
        private XdbTotals _totals;
        private bool _isHighlighted;
        private XdbRowFlag _flag;

        /// <summary>
        /// Both collections are observed from the constructor on. Adding or removing items wires up
        /// parent and owner links automatically.
        /// </summary>
        private readonly ObservableCollection<XdbEditorRow> _children = new ObservableCollection<XdbEditorRow>();
        private readonly ObservableCollection<XdbEditorResource> _resources = new ObservableCollection<XdbEditorResource>();

        public XdbEditorRow()
        {
            SourceIndex = -1;
            _children.CollectionChanged += OnChildrenChanged;
            _resources.CollectionChanged += OnResourcesChanged;
        }

        public XdbEditorDocument Document { get; private set; }
        public XdbEditorRow Parent { get; private set; }
        public ObservableCollection<XdbEditorRow> Children
        {
            get { return _children; }
        }

        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(ref _isExpanded, value); }
        }

        public XdbRowFlag Flag
        {
            get { return _flag; }
            set { Set(ref _flag, value); }
        }

        private string _flagMessage = string.Empty;
        public string FlagMessage
        {
            get { return _flagMessage; }
            set { Set(ref _flagMessage, value ?? string.Empty); }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { Set(ref _isHighlighted, value); }
        }

        /// <summary>
        /// Computed by walking the parent chain, so top-level rows are depth 1. This is the same
        /// depth scheme LoadRows reads and Save passes to path generation.
        /// </summary>
        public int Depth
        {
            get
            {
                int depth = 1;
                for (XdbEditorRow p = Parent; p != null; p = p.Parent)
                {
                    depth++;
                }
                return depth;
            }
        }

        public ObservableCollection<XdbEditorRow> Siblings
        {
            // Null for a row not attached to a document or parent.
            get { return Parent != null ? Parent.Children : (Document != null ? Document.Rows : null); }
        }

        /// <summary>
        /// Index of the flat source row this row was loaded from, or -1 for rows created or cloned
        /// as new.
        /// </summary>
        public int SourceIndex { get; internal set; }

        public bool IsBranch
        {
            get { return _isBranch; }
            set
            {
                // Changing the branch flag drops cached totals, because branches report no totals
                // at all.
                if (Set(ref _isBranch, value))
                {
                    RefreshTotals();
                    NotifyChanged();
                }
            }
        }

        private string _code = string.Empty;
        public string Code
        {
            get { return _code; }
            set { if (Set(ref _code, value ?? string.Empty)) NotifyChanged(); }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { if (Set(ref _name, value ?? string.Empty)) NotifyChanged(); }
        }

        private string _unit = string.Empty;
        public string Unit
        {
            get { return _unit; }
            set { if (Set(ref _unit, value ?? string.Empty)) NotifyChanged(); }
        }

        private string _note = string.Empty;
        public string Note
        {
            get { return _note; }
            set { if (Set(ref _note, value ?? string.Empty)) NotifyChanged(); }
        }

        public ObservableCollection<XdbEditorResource> Resources
        {
            get { return _resources; }
        }

        public bool IsCacheStale
        {
            get { return _isCacheStale; }
            // Set by the loader. Turning on ForceRecalculate clears it, since the next save
            // rewrites the totals.
            internal set { Set(ref _isCacheStale, value); }
        }

        public bool ForceRecalculate
        {
            get { return _forceRecalculate; }
            set
            {
                // Only a real change marks the document. A recalculate request counts as an edit,
                // so it gets saved.
                if (Set(ref _forceRecalculate, value))
                {
                    if (value)
                    {
                        IsCacheStale = false;
                    }
                    NotifyChanged();
                }
            }
        }

        /// <summary>
        /// The total properties are null for branches and computed lazily for positions; each reads
        /// from the same cached totals object.
        /// </summary>
        public double? LabourHours
        {
            get { return Total(delegate (XdbTotals t) { return t.LabourHours; }); }
        }

        public double? Work
        {
            get { return Total(delegate (XdbTotals t) { return t.Work; }); }
        }

        public double? Materials
        {
            get { return Total(delegate (XdbTotals t) { return t.Materials; }); }
        }

        public double? Mechanization
        {
            get { return Total(delegate (XdbTotals t) { return t.Mechanization; }); }
        }

        public double? Services
        {
            get { return Total(delegate (XdbTotals t) { return t.Services; }); }
        }

        public double? Additional
        {
            get { return Total(delegate (XdbTotals t) { return t.Additional; }); }
        }

        public double? Price
        {
            get { return Total(delegate (XdbTotals t) { return t.Price; }); }
        }

        public XdbTotals GetTotals()
        {
            if (_isBranch)
            {
                return null;
            }
            if (_totals == null)
            {
                // Totals are cached on first read. A row with no document is calculated with
                // default percentages, and Attach clears the cache so it is recalculated with the
                // new document's percentages.
                _totals = XdbCalculator.Calculate(_resources, Document != null ? Document.GetPercents() : new XdbPercents());
            }
            return _totals;
        }

        /// <summary>
        /// Clears the cache and tells bindings to re-read every total. The next read recalculates
        /// from the current resources.
        /// </summary>
        public void RefreshTotals()
        {
            _totals = null;
            Raise("LabourHours");
            Raise("Work");
            Raise("Materials");
            Raise("Mechanization");
            Raise("Services");
            Raise("Additional");
            Raise("Price");
        }

        private double? Total(Func<XdbTotals, double> select)
        {
            XdbTotals totals = GetTotals();
            return totals == null ? (double?)null : select(totals);
        }

        /// <summary>
        /// Pre-order walk: the row itself, then each child's subtree in collection order.
        /// </summary>
        public IEnumerable<XdbEditorRow> SelfAndDescendants()
        {
            yield return this;
            foreach (XdbEditorRow child in _children)
            {
                foreach (XdbEditorRow deeper in child.SelfAndDescendants())
                {
                    yield return deeper;
                }
            }
        }

        public XdbEditorRow CloneForSnapshot()
        {
            return Clone(true);
        }

        public XdbEditorRow CloneAsNew()
        {
            return Clone(false);
        }

        /// <summary>
        /// Only content is copied; the flag, flag message and highlight are not. With keepSource
        /// false the whole subtree loses its source indices and stale flags, so saving it creates
        /// fresh raw rows and records.
        /// </summary>
        private XdbEditorRow Clone(bool keepSource)
        {
            XdbEditorRow copy = new XdbEditorRow
            {
                _isBranch = _isBranch,
                _isExpanded = _isExpanded,
                _code = _code,
                _name = _name,
                _unit = _unit,
                _note = _note
            };
            if (keepSource)
            {
                copy.SourceIndex = SourceIndex;
                copy._isCacheStale = _isCacheStale;
                copy._forceRecalculate = _forceRecalculate;
            }
            foreach (XdbEditorResource resource in _resources)
            {
                // Adding to the copy's collection runs its handler, which sets each copied
                // resource's owner to the copy.
                copy._resources.Add(keepSource ? resource.CloneForSnapshot() : resource.CloneAsNew());
            }
            foreach (XdbEditorRow child in _children)
            {
                copy._children.Add(child.Clone(keepSource));
            }
            return copy;
        }

        /// <summary>
        /// Sets the links for the whole subtree. Detaching passes nulls, after which edits in that
        /// subtree no longer mark any document.
        /// </summary>
        internal void Attach(XdbEditorDocument document, XdbEditorRow parent)
        {
            Parent = parent;
            Document = document;
            _totals = null;
            foreach (XdbEditorRow child in _children)
            {
                child.Attach(document, this);
            }
        }

        internal void OnResourceChanged()
        {
            RefreshTotals();
            NotifyChanged();
        }

        private void OnResourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed resources stop reporting to this row. New ones report to it from now on.
            if (e.OldItems != null)
            {
                foreach (object old in e.OldItems)
                {
                    ((XdbEditorResource)old).Owner = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (object added in e.NewItems)
                {
                    ((XdbEditorResource)added).Owner = this;
                }
            }
            // A reset carries no new items, so every current resource is re-owned explicitly.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (XdbEditorResource resource in _resources)
                {
                    resource.Owner = this;
                }
            }
            // Any change to the collection, including a move, recalculates totals and marks the
            // document.
            OnResourceChanged();
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A move keeps the same parent, so links stay valid and only the document is marked.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                NotifyChanged();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (object old in e.OldItems)
                {
                    ((XdbEditorRow)old).Attach(null, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object added in e.NewItems)
                {
                    ((XdbEditorRow)added).Attach(Document, this);
                }
            }
            // A reset reattaches every remaining child to this row and its document.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (XdbEditorRow child in _children)
                {
                    child.Attach(Document, this);
                }
            }
            NotifyChanged();
        }

        /// <summary>
        /// Rows outside a document do not record changes.
        /// </summary>
        private void NotifyChanged()
        {
            if (Document != null)
            {
                Document.MarkChanged();
            }
        }
    }

    public abstract class XdbObservable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the default equality comparer, so equal strings or numbers raise nothing. The
        /// return value lets callers chain their own notifications only on a real change.
        /// </summary>
        protected bool Set<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            Raise(propertyName);
            return true;
        }

        protected void Raise(string propertyName)
        {
            // The handler is read into a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public static class XdbPriceService
    {
        /// <summary>
        /// Returns how many prices actually changed, and 0 when there is nothing to do, a
        /// non-positive factor, or a factor of exactly 1.
        /// </summary>
        public static int Multiply(XdbEditorDocument document, decimal factor, IList<XdbResourceKind> kinds, XdbEditorRow scope)
        {
            if (document == null || kinds == null || kinds.Count == 0)
            {
                return 0;
            }
            if (factor <= 0 || factor == 1)
            {
                return 0;
            }

            List<XdbEditorResource> resources = new List<XdbEditorResource>();
            List<XdbEditorCatalogEntry> entries = new List<XdbEditorCatalogEntry>();

            // With a scope only that subtree's resources are scaled and catalogs are left alone.
            // Without one, all rows and the selected kinds' catalogs are scaled.
            foreach (XdbEditorRow row in scope != null ? scope.SelfAndDescendants() : document.AllRows())
            {
                foreach (XdbEditorResource resource in row.Resources)
                {
                    // Prices that round back to themselves are skipped and not counted. A price of
                    // 0.01 times 1.2 gives 0.012, which rounds back to 0.01.
                    if (kinds.Contains(resource.Kind) && Scale(resource.Price, factor) != resource.Price)
                    {
                        resources.Add(resource);
                    }
                }
            }
            if (scope == null)
            {
                foreach (XdbResourceKind kind in kinds)
                {
                    foreach (XdbEditorCatalogEntry entry in document.AllEntries(kind))
                    {
                        if (!entry.IsBranch && Scale(entry.Price, factor) != entry.Price)
                        {
                            entries.Add(entry);
                        }
                    }
                }
            }

            if (resources.Count + entries.Count == 0)
            {
                return 0;
            }

            // Targets are gathered first and then changed inside one Batch call, so the whole
            // scaling is applied as one operation.
            document.Batch(delegate
            {
                foreach (XdbEditorResource resource in resources)
                {
                    resource.Price = Scale(resource.Price, factor);
                }
                foreach (XdbEditorCatalogEntry entry in entries)
                {
                    entry.Price = Scale(entry.Price, factor);
                }
            });
            return resources.Count + entries.Count;
        }

        public static double Scale(double price, decimal factor)
        {
            // Computed in decimal with half-away-from-zero rounding. A price of 10.25 times 1.1
            // gives 11.275, which becomes 11.28. The Price setter then keeps this 2-decimal value.
            return (double)Math.Round((decimal)price * factor, 2, MidpointRounding.AwayFromZero);
        }
    }

    public sealed class XdbResourceUsage
    {
        public XdbResourceKind Kind { get; internal set; }
        public string FullName { get; internal set; }
        public string Code { get; internal set; }
        public string Unit { get; internal set; }
        /// <summary>
        /// Null means the resource is not in the catalog. This value alone decides IsInCatalog.
        /// </summary>
        public double? CatalogPrice { get; internal set; }
        public int UsageCount { get; internal set; }

        private readonly List<double> _usedPrices = new List<double>();
        public List<double> UsedPrices
        {
            get { return _usedPrices; }
        }

        public bool IsInCatalog
        {
            get { return CatalogPrice.HasValue; }
        }

        public bool IsUsed
        {
            get { return UsageCount > 0; }
        }

        public double Price
        {
            get
            {
                if (CatalogPrice.HasValue)
                {
                    return CatalogPrice.Value;
                }
                // The catalog price wins. Without one, the first recorded used price is taken, and
                // 0 if there is none.
                return _usedPrices.Count > 0 ? _usedPrices[0] : 0;
            }
        }

        public bool HasPriceConflict
        {
            get
            {
                // Two or more recorded used prices always count as a conflict, whatever the
                // catalog says.
                if (_usedPrices.Count > 1)
                {
                    return true;
                }
                // A single used price conflicts only with a catalog price that differs exactly.
                // With no used prices there is never a conflict.
                return _usedPrices.Count == 1 && CatalogPrice.HasValue && _usedPrices[0] != CatalogPrice.Value;
            }
        }
    }
}
