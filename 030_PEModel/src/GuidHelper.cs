/*
 * Replaces any Guid in a new row subtree that clashes with the estimate or repeats within the
 * subtree.
 */
using System;
using System.Collections.Generic;

namespace PEModel
{
    public static class GuidHelper
    {
        public static void EnsureUniqueGuids(EstimatingModel estimatingModel, RowBase newRow)
        {
            if (estimatingModel == null) return;
            if (newRow == null) return;

            // Събираме всички съществуващи GUID'и в estimatingModel
            HashSet<string> existingGuids = new HashSet<string>();
            estimatingModel.Iterate(row => existingGuids.Add(row.Guid));
            newRow.Iterate(row =>
            {
                // Add returns false for a Guid already present; if newRow already sits in the
                // estimate, every one of its rows clashes with itself and is given a new Guid.
                if (!existingGuids.Add(row.Guid))
                {
                    row.Guid = Guid.NewGuid().ToString();
                }
            });
        }
    }
}
