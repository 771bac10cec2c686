/*
 * Checks scripted change requests against the live estimate and records a plan. Each entry holds
 * the current and rounded new value, the positions affected, any problem, and the direct cost of
 * the touched resources before and after. Apply then writes only the entries that are real
 * changes. It relies on Plan having set Resource or Row, Field and New. All lookups of model
 * objects compare references rather than values, so an object is found only if it is the same
 * instance that was walked.
 */
using PECore;
using PEModel;
using SysaRio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SysaRioTables
{
    /// <summary>
    /// Holds one planned change per request. A non-null Problem means Apply skips the entry.
    /// </summary>
    public sealed class EstimateChange
    {
        public EstimateChangeRequest Request { get; internal set; }
        public ResourceModel Resource { get; internal set; }
        public RowBase Row { get; internal set; }
        public string Kind { get; internal set; }
        public string Name { get; internal set; }
        public string Unit { get; internal set; }
        public string Positions { get; internal set; }
        public IList<string> PositionNumbers { get; internal set; }
        public string Field { get; internal set; }
        public double Current { get; internal set; }
        public double New { get; internal set; }
        public string Problem { get; internal set; }
        /// <summary>
        /// The tolerance of 1e-9 treats values that round to the same number as "no change", so
        /// they are neither counted nor written.
        /// </summary>
        public bool IsChange { get { return Problem == null && Math.Abs(New - Current) > .000000001; } }
    }

    public sealed class EstimateChangePlan
    {
        public EstimateChangePlan() { Changes = new List<EstimateChange>(); }
        public List<EstimateChange> Changes { get; private set; }
        /// <summary>
        /// Both counts are recomputed from Changes each time they are read.
        /// </summary>
        public int ChangeCount { get { return Changes.Count(x => x.IsChange); } }
        public int ProblemCount { get { return Changes.Count(x => x.Problem != null); } }
        public double DirectBefore { get; internal set; }
        public double DirectAfter { get; internal set; }
    }

    public static class EstimateChangeWriter
    {
        public static EstimateChangePlan Plan(EstimatingModel model, IList<EstimateChangeRequest> requests)
        {
            var result = new EstimateChangePlan();
            if (requests == null || requests.Count == 0) return result;
            var rows = new HashSet<object>(ReferenceComparer.Instance);
            var resources = new Dictionary<object, List<RowModel>>(ReferenceComparer.Instance);
            if (model != null)
            {
                // The walk records every row for membership checks. For each position that has an
                // analysis, it maps each resource instance to the positions that use it, without
                // duplicates.
                EstimateScriptTables.Walk(model.Rows, 1, null, null, false, (row, level, group, section) =>
                {
                    rows.Add(row);
                    var position = row as RowModel;
                    if (position == null || position.RowAnalisys == null || position.RowAnalisys.Resources == null) return;
                    foreach (var resource in position.RowAnalisys.Resources)
                    {
                        if (resource == null) continue;
                        List<RowModel> list;
                        if (!resources.TryGetValue(resource, out list)) { list = new List<RowModel>(); resources.Add(resource, list); }
                        if (!list.Contains(position)) list.Add(position);
                    }
                });
            }
            double direct = 0, after = 0;
            var pending = new Dictionary<object, double[]>(ReferenceComparer.Instance);
            foreach (var request in requests)
            {
                // Current starts as the request's OldValue. For valid requests it is replaced by
                // the live model value, but for problem requests the old value stays.
                var change = new EstimateChange { Request = request, Field = request.Field, New = request.Value, Current = request.OldValue };
                var resource = request.Item as ResourceModel;
                // A position row carries the position only as its Source; a resource row has the
                // resource as Item.
                var row = (request.Item ?? request.Source) as RowBase;
                // The entry is added before any check, so every request produces exactly one
                // entry, including requests that have problems.
                result.Changes.Add(change);
                if (resource != null)
                {
                    change.Resource = resource;
                    change.Kind = EstimateScriptTables.ResourceKind(model, resource.ResourceType);
                    change.Name = resource.ResourceName ?? string.Empty;
                    change.Unit = resource.ResourceDimension ?? string.Empty;
                    List<RowModel> usage;
                    // A resource that no walked position uses is reported as a problem. Its name
                    // falls back to the request label when the resource has no name.
                    if (!resources.TryGetValue(resource, out usage))
                    {
                        change.Name = string.IsNullOrEmpty(change.Name) ? request.Label ?? string.Empty : change.Name;
                        change.Problem = "ресурсът вече не е в сметката";
                        continue;
                    }
                    // Position codes are trimmed, and empty codes are left out.
                    change.PositionNumbers = usage.Select(x => (x.PathCode ?? string.Empty).Trim()).Where(x => x.Length > 0).ToList();
                    change.Positions = PositionsText(change.PositionNumbers);
                    // Price and K are rounded with MathHelper.Round, and the norm with
                    // RoundTo4Digits. Any other field becomes a problem, and the continue skips
                    // the cost totals for that request.
                    switch (request.Field)
                    {
                        case "ЦЕНА": change.Current = resource.UnitPrice; change.New = MathHelper.Round(request.Value); break;
                        case "НОРМА": change.Current = resource.Quantity; change.New = MathHelper.RoundTo4Digits(request.Value); break;
                        case "К": change.Current = resource.K; change.New = MathHelper.Round(request.Value); break;
                        default: change.Problem = request.Field + " не се променя на ресурс"; continue;
                    }
                    // The before total adds quantity × norm × K × price for each using position,
                    // once per resource. The after total swaps in every factor requested so far for
                    // that resource: with quantity 10, norm 2,
                    // K 1 and price 5 the total is 100 before, and 120 after a price change to 6.
                    // Only resource requests add to the totals, so changes to a position's
                    // quantity leave them unchanged.
                    double[] factors;
                    var seen = pending.TryGetValue(resource, out factors);
                    if (!seen) { factors = new[] { resource.Quantity, resource.K, resource.UnitPrice }; pending.Add(resource, factors); }
                    var previous = factors[0] * factors[1] * factors[2];
                    if (request.Field == "НОРМА") factors[0] = change.New; else if (request.Field == "К") factors[1] = change.New; else factors[2] = change.New;
                    foreach (var position in usage)
                    {
                        // A position with a null quantity counts as zero.
                        var quantity = position.Quantity ?? 0;
                        if (!seen) direct += quantity * resource.Quantity * resource.K * resource.UnitPrice;
                        after += quantity * (factors[0] * factors[1] * factors[2] - (seen ? previous : 0));
                    }
                }
                else if (row != null)
                {
                    change.Row = row;
                    change.Kind = row is FlatRowModel ? "плосък ред" : "позиция";
                    change.Name = ((row.PathCode ?? string.Empty).Trim() + " " + (row.RowName ?? string.Empty).Trim()).Trim();
                    change.Unit = row.RowDimension ?? string.Empty;
                    // A row that was not walked, or that is a clone or an empty row, is a problem.
                    // Only КОЛИЧЕСТВО is accepted, and a null result from RoundQuantity becomes 0.
                    if (!rows.Contains(row) || row is CloneModel || row is EmptyRowModel) change.Problem = "позицията вече не е в сметката";
                    else if (request.Field != "КОЛИЧЕСТВО") change.Problem = request.Field + " не се променя на позиция";
                    else { change.Current = row.Quantity ?? 0; change.New = MathHelper.RoundQuantity(request.Value) ?? 0; }
                }
                else
                {
                    // The item is neither a resource nor a row, so only the request label is left
                    // to identify it.
                    change.Name = request.Label ?? string.Empty;
                    change.Problem = "не е ред от сметката";
                }
            }
            result.DirectBefore = direct;
            result.DirectAfter = after;
            return result;
        }

        /// <summary>
        /// Returns how many fields were written. Entries with problems and entries whose value is
        /// unchanged are skipped.
        /// </summary>
        public static int Apply(EstimatingModel model, EstimateChangePlan plan)
        {
            if (model == null || plan == null) return 0;
            int count = 0;
            foreach (var change in plan.Changes)
            {
                if (!change.IsChange) continue;
                if (change.Resource != null)
                {
                    switch (change.Field)
                    {
                        case "ЦЕНА": change.Resource.UnitPrice = change.New; break;
                        case "НОРМА": change.Resource.Quantity = change.New; break;
                        case "К": change.Resource.K = change.New; break;
                        // An unknown field is skipped and not counted.
                        default: continue;
                    }
                    count++;
                }
                else if (change.Row != null && change.Field == "КОЛИЧЕСТВО") { change.Row.Quantity = change.New; count++; }
            }
            return count;
        }

        /// <summary>
        /// One or two codes are joined with a comma. Longer lists show the first code and how many
        /// remain: for example, ["1.2","1.5","2.1"] becomes "1.2 и още 2".
        /// </summary>
        public static string PositionsText(IList<string> numbers)
        {
            if (numbers == null || numbers.Count == 0) return string.Empty;
            if (numbers.Count <= 2) return string.Join(", ", numbers);
            return numbers[0] + " и още " + (numbers.Count - 1);
        }

        /// <summary>
        /// Compares by instance, and RuntimeHelpers.GetHashCode ignores any overridden GetHashCode,
        /// so the hash agrees with reference equality.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object value) { return RuntimeHelpers.GetHashCode(value); }
        }
    }
}
