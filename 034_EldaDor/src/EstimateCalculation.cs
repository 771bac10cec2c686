/*
 * Result types produced by evaluating an estimate: per-section row results, which may hold grouped
 * children, per-unit section totals, and checks with severities. EstimateResult indexes row
 * results by their model row through Register and flattens grouped rows through LeafRows. Error
 * and warning counts are derived from Checks each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SysaRio;

namespace EldaDor
{
    public sealed class EstimateCheck
    {
        /// <summary>
        /// A null message is stored as empty. Row, Diagnostic and Markups optionally tie the check
        /// to what caused it.
        /// </summary>
        public EstimateCheck(EstimateCheckSeverity severity, string message)
        {
            Severity = severity;
            Message = message ?? string.Empty;
            Markups = new List<MarkupModel>();
        }

        public EstimateCheckSeverity Severity { get; private set; }
        public string Message { get; private set; }
        public EstimateRowModel Row { get; set; }
        public ScriptDiagnostic Diagnostic { get; set; }
        public List<MarkupModel> Markups { get; private set; }
        public override string ToString() { return Message; }
    }

    public sealed class EstimateContribution
    {
        public MarkupModel Markup { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Value is nullable, so a contribution can be listed without a number.
        /// </summary>
        public double? Value { get; set; }
    }

    public sealed class EstimateRowResult
    {
        /// <summary>
        /// Decimals starts at 2, the same fallback that EstimateUnits.DefaultDecimals uses for
        /// units it does not list.
        /// </summary>
        public EstimateRowResult()
        {
            Children = new List<EstimateRowResult>();
            Markups = new List<MarkupModel>();
            Contributions = new List<EstimateContribution>();
            Decimals = 2;
        }

        public EstimateRowModel Row { get; set; }
        public EstimateRowResult Parent { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public EstimateRowKind Kind { get; set; }
        public double RawQuantity { get; set; }
        /// <summary>
        /// Unlike RawQuantity, Quantity can be absent; the transfer builder exports an absent
        /// quantity as 0.
        /// </summary>
        public double? Quantity { get; set; }
        public int Decimals { get; set; }
        public bool RoundUp { get; set; }
        public string ManualNote { get; set; }
        public ScriptDiagnostic Error { get; set; }
        /// <summary>
        /// Derived from Error, so setting Error is what marks a row as failed.
        /// </summary>
        public bool HasError { get { return Error != null; } }
        public bool IsGrouped { get; set; }
        public object GroupValue { get; set; }
        /// <summary>
        /// For a grouped row, each child points back through Parent and carries its own GroupValue.
        /// </summary>
        public List<EstimateRowResult> Children { get; private set; }
        public bool UsesRowReferences { get; set; }
        public List<MarkupModel> Markups { get; private set; }
        public List<EstimateContribution> Contributions { get; private set; }
    }

    public sealed class EstimateUnitTotal
    {
        public string Unit { get; set; }
        public double Quantity { get; set; }
        public int Decimals { get; set; }
    }

    public sealed class EstimateSectionResult
    {
        public EstimateSectionResult()
        {
            Rows = new List<EstimateRowResult>();
            Totals = new List<EstimateUnitTotal>();
        }

        public EstimateSectionModel Section { get; set; }
        public string Name { get; set; }
        public List<EstimateRowResult> Rows { get; private set; }
        public List<EstimateUnitTotal> Totals { get; private set; }
    }

    public sealed class EstimateResult
    {
        /// <summary>
        /// Maps each model row to its result; only Register adds entries.
        /// </summary>
        private readonly Dictionary<EstimateRowModel, EstimateRowResult> _byRow =
            new Dictionary<EstimateRowModel, EstimateRowResult>();

        public EstimateResult()
        {
            Sections = new List<EstimateSectionResult>();
            Checks = new List<EstimateCheck>();
        }

        public List<EstimateSectionResult> Sections { get; private set; }
        public List<EstimateCheck> Checks { get; private set; }
        public bool WasCancelled { get; set; }
        /// <summary>
        /// Both counts rescan Checks on every read.
        /// </summary>
        public int ErrorCount { get { return Checks.Count(x => x.Severity == EstimateCheckSeverity.Error); } }
        public int WarningCount { get { return Checks.Count(x => x.Severity == EstimateCheckSeverity.Warning); } }

        public EstimateRowResult Find(EstimateRowModel row)
        {
            EstimateRowResult result;
            // Null is returned for a null row or for one that was never registered.
            return row != null && _byRow.TryGetValue(row, out result) ? result : null;
        }

        /// <summary>Quantity rows; a grouped row without error yields its children instead.</summary>
        public IEnumerable<EstimateRowResult> LeafRows
        {
            // Lazy: a grouped row without an error yields its children instead of itself, while a
            // grouped row with an error is yielded as one row, because its children cannot be
            // trusted.
            get
            {
                foreach (var section in Sections)
                    foreach (var row in section.Rows)
                    {
                        if (row.IsGrouped && !row.HasError)
                            foreach (var child in row.Children) yield return child;
                        else
                            yield return row;
                    }
            }
        }

        internal void Register(EstimateRowResult row)
        {
            // Results with no model row are not indexed. A later result for an already registered
            // row is ignored, so Find returns the first one.
            if (row.Row != null && !_byRow.ContainsKey(row.Row)) _byRow.Add(row.Row, row);
        }
    }
}
