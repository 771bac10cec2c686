/*
 * Collects the distinct resources of one kind from the document's catalog and analyses, and
 * applies document-wide edits to a resource picked by kind and full name. Rename, SetPrice,
 * SetUnit and SetCode each give Change two delegates, one for catalog entries and one for analysis
 * uses. Change gathers every match first, then applies both delegates inside a single
 * document.Batch call and returns how many rows it touched. ApplyEntryEdit works the other way
 * round: a catalog entry has already been edited, and it finds the uses that still carry the old
 * values or name and brings them in line through ChangeResources. Matching is always by exact,
 * case-sensitive full name within one kind.
 */
using System;
using System.Collections.Generic;

namespace VelsaVo.Editing
{
    /// <summary>
    /// Global work over the resources of a document: the data shared by all positions
    /// rather than by one analysis.
    /// </summary>
    public static class XdbResourceService
    {
        /// <summary>
        /// Every distinct resource of <paramref name="kind"/> in the document, in first
        /// use order: the catalog entries first, then the resources used in analyses that
        /// the catalog does not have. Resources with the same full name are one resource.
        /// </summary>
        public static List<XdbResourceUsage> GetResources(XdbEditorDocument document, XdbResourceKind kind)
        {
            // usage keeps the output order, and byName looks items up by full name so that a
            // catalog entry and its uses merge into one item. With Ordinal comparison, names that
            // differ only in case stay separate resources.
            var usage = new List<XdbResourceUsage>();
            var byName = new Dictionary<string, XdbResourceUsage>(StringComparer.Ordinal);
            if (document == null)
            {
                return usage;
            }

            foreach (XdbEditorCatalogEntry entry in document.AllEntries(kind))
            {
                // A branch is a grouping node, not a resource. A later catalog entry with a full
                // name already seen is skipped, so the first entry's code, unit and price win.
                if (entry.IsBranch || byName.ContainsKey(entry.FullName))
                {
                    continue;
                }
                var item = new XdbResourceUsage
                {
                    Kind = kind,
                    FullName = entry.FullName,
                    Code = entry.Code,
                    Unit = entry.Unit,
                    CatalogPrice = entry.Price
                };
                byName.Add(item.FullName, item);
                usage.Add(item);
            }

            // The second pass counts uses. A use whose name matches a catalog entry adds to that
            // entry's item. A use with no entry gets a new item that carries the use's own code
            // and unit and leaves CatalogPrice unset.
            foreach (XdbEditorResource resource in document.AllResources())
            {
                if (resource.Kind != kind)
                {
                    continue;
                }
                XdbResourceUsage item;
                if (!byName.TryGetValue(resource.Name, out item))
                {
                    item = new XdbResourceUsage
                    {
                        Kind = kind,
                        FullName = resource.Name,
                        Code = resource.Code,
                        Unit = resource.Unit
                    };
                    byName.Add(resource.Name, item);
                    usage.Add(item);
                }
                // UsageCount counts every use, while UsedPrices keeps each distinct price once, in
                // first-seen order. Example: three uses priced 5, 5 and 7 give UsageCount 3 and
                // UsedPrices [5, 7].
                item.UsageCount++;
                if (!item.UsedPrices.Contains(resource.Price))
                {
                    item.UsedPrices.Add(resource.Price);
                }
            }

            return usage;
        }

        /// <summary>
        /// Changes a resource's full name everywhere it is kept: the catalog and every
        /// analysis use. A name with no resource and no catalog entry changes nothing.
        /// Returns the number of changed rows.
        /// </summary>
        public static int Rename(XdbEditorDocument document, XdbResourceKind kind, string fullName, string newFullName)
        {
            // A null new name becomes empty, so no null is ever written as a name. Renaming to the
            // same name returns 0 without scanning the document.
            newFullName = newFullName ?? string.Empty;
            if (fullName == newFullName)
            {
                return 0;
            }
            return Change(document, kind, fullName, delegate(XdbEditorCatalogEntry entry) { entry.SetFullName(newFullName); },
                delegate (XdbEditorResource resource) { resource.Name = newFullName; });
        }

        /// <summary>
        /// Changes a resource's price everywhere: the catalog entry and every use.
        /// A negative price changes nothing. Returns the number of changed rows.
        /// </summary>
        public static int SetPrice(XdbEditorDocument document, XdbResourceKind kind, string fullName, double price)
        {
            // Only a negative price is refused; a price of zero is written like any other.
            if (price < 0)
            {
                return 0;
            }
            return Change(document, kind, fullName, delegate(XdbEditorCatalogEntry entry) { entry.Price = price; },
                delegate (XdbEditorResource resource) { resource.Price = price; });
        }

        /// <summary>Changes a resource's unit of measure: the catalog entry (not for labour) and every use.</summary>
        public static int SetUnit(XdbEditorDocument document, XdbResourceKind kind, string fullName, string unit)
        {
            // For labour the entry delegate leaves the unit alone, but Change still counts the
            // matched entry, so the returned number includes labour catalog entries whose unit did
            // not change.
            return Change(document, kind, fullName, delegate(XdbEditorCatalogEntry entry) { if (kind != XdbResourceKind.Work) entry.Unit = unit; },
                delegate (XdbEditorResource resource) { resource.Unit = unit; });
        }

        /// <summary>Changes a resource's code everywhere: the catalog entry and every use.</summary>
        public static int SetCode(XdbEditorDocument document, XdbResourceKind kind, string fullName, string code)
        {
            return Change(document, kind, fullName, delegate(XdbEditorCatalogEntry entry) { entry.Code = code; },
                delegate (XdbEditorResource resource) { resource.Code = code; });
        }

        /// <summary>
        /// Pushes an edit of a catalog entry out to every use of the entry in the analyses:
        /// price, unit and code are copied, and a renamed entry renames its uses. Returns the
        /// number of affected uses; an entry with no uses affects nothing.
        /// </summary>
        public static int ApplyEntryEdit(XdbEditorDocument document, XdbEditorCatalogEntry entry, string propertyName, object oldValue)
        {
            // A branch has no uses, so a branch returns 0, and so does a missing document or
            // entry.
            if (document == null || entry == null || entry.IsBranch)
            {
                return 0;
            }
            XdbResourceKind kind = entry.Kind;
            // oldValue is read only as text, for the name cases. For Price, Unit and Code the new
            // value comes from the entry itself.
            string oldFull = oldValue as string ?? string.Empty;
            switch (propertyName)
            {
                case "Price":
                    // Uses are found by the entry's current full name, which a price, unit or code
                    // edit does not change.
                    return ChangeResources(document, kind, entry.FullName,
                        delegate(XdbEditorResource resource) { resource.Price = entry.Price; });
                case "Unit":
                    // A labour entry's unit is not pushed to its uses.
                    if (kind == XdbResourceKind.Work)
                    {
                        return 0;
                    }
                    return ChangeResources(document, kind, entry.FullName,
                        delegate(XdbEditorResource resource) { resource.Unit = entry.Unit; });
                case "Code":
                    return ChangeResources(document, kind, entry.FullName,
                        delegate(XdbEditorResource resource) { resource.Code = entry.Code; });
                case "Name":
                case "Grade":
                    // A labour use's name is composed of the entry's name and grade, so a changed
                    // name or grade both rebuild the old use name from the previous value.
                    string name;
                    if (kind == XdbResourceKind.Work)
                    {
                        // Rebuilds the labour use name as it was before the edit, from the
                        // previous value of the part that changed and the current value of the
                        // other part. Example: if the grade changed, the old name is composed from
                        // the current Name and the old grade taken from oldValue.
                        string baseName = propertyName == "Name"
                            ? oldFull
                            : entry.Name;
                        string oldGradeFirst = propertyName == "Grade"
                            ? oldFull
                            : entry.Grade;
                        name = XdbNames.ComposeLabourName(baseName, oldGradeFirst);
                    }
                    else
                    {
                        name = oldFull;
                    }
                    // If the edit leaves the full name as it was, no use needs renaming and 0 is
                    // returned.
                    if (name == entry.FullName)
                    {
                        return 0;
                    }
                    // The new name is read once into a local, so every matched use gets the same
                    // value.
                    string newName = entry.FullName;
                    return ChangeResources(document, kind, name,
                        delegate(XdbEditorResource resource) { resource.Name = newName; });
            }
            return 0;
        }

        private static int ChangeResources(XdbEditorDocument document, XdbResourceKind kind, string fullName,
            Action<XdbEditorResource> changeResource)
        {
            // Matches are collected into a list before any of them is changed, so renaming a use
            // cannot disturb the AllResources enumeration partway through. Change follows the same
            // order.
            var resources = new List<XdbEditorResource>();
            foreach (XdbEditorResource resource in document.AllResources())
            {
                if (resource.Kind == kind && resource.Name == fullName)
                {
                    resources.Add(resource);
                }
            }
            // When nothing matches, the method returns without calling Batch.
            if (resources.Count == 0)
            {
                return 0;
            }
            document.Batch(delegate()
            {
                foreach (XdbEditorResource resource in resources)
                {
                    changeResource(resource);
                }
            });
            return resources.Count;
        }

        private static int Change(XdbEditorDocument document, XdbResourceKind kind, string fullName,
            Action<XdbEditorCatalogEntry> changeEntry, Action<XdbEditorResource> changeResource)
        {
            if (document == null)
            {
                return 0;
            }
            // A null name is treated as empty, so it matches entries or uses whose full name is
            // empty.
            fullName = fullName ?? string.Empty;
            var entries = new List<XdbEditorCatalogEntry>();
            var resources = new List<XdbEditorResource>();
            foreach (XdbEditorCatalogEntry entry in document.AllEntries(kind))
            {
                if (!entry.IsBranch && entry.FullName == fullName)
                {
                    entries.Add(entry);
                }
            }
            foreach (XdbEditorResource resource in document.AllResources())
            {
                if (resource.Kind == kind && resource.Name == fullName)
                {
                    resources.Add(resource);
                }
            }
            if (entries.Count + resources.Count == 0)
            {
                return 0;
            }
            // Catalog entries are changed before uses, all inside one Batch call. The count is of
            // rows: one entry plus four uses returns 5.
            document.Batch(delegate()
            {
                foreach (XdbEditorCatalogEntry entry in entries)
                {
                    changeEntry(entry);
                }
                foreach (XdbEditorResource resource in resources)
                {
                    changeResource(resource);
                }
            });
            return entries.Count + resources.Count;
        }
    }
}
