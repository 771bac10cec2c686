/*
 * Builds the overview grid of estimate positions against certificates. Acts are ordered as in
 * ActingCalculator, and each act's leaf rows are grouped by Guid into a dictionary that shares the
 * act's index. The estimate tree is then walked recursively into Position lines and Branch lines
 * whose values sum their children. Act rows not placed that way become Custom or Missing lines
 * after the estimate part. Total lines copy the TotalValue, CumulativeValue and similar sums that
 * ActingCalculator.DeepUpdate stores on each act, so they reflect its last run. Every per-act list
 * on a line is indexed in parallel with ActingOverview.Acts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using PECore;

namespace PEModel
{
    public enum ActingOverviewLineType
    {
        // Група от сметката
        Branch,
        // Позиция от сметката (RowModel или FlatRowModel)
        Position,
        // Ред извън договора, добавен в акт
        Custom,
        // Ред от акт, чиято позиция е изтрита от сметката
        Missing,
        // Редовете Стойност за периода, Стойност с натрупване, и т.н.
        Total
    }

    /// <summary>
    /// Един ред от общия преглед на актовете — по една клетка Количество
    /// и една клетка Стойност за всеки акт.
    /// </summary>
    public class ActingOverviewLine
    {
        /// <summary>
        /// Every Is* property is derived from this value.
        /// </summary>
        public ActingOverviewLineType LineType { get; set; }

        public bool IsBranch
        { 
            get { return LineType == ActingOverviewLineType.Branch; }
        }

        public bool IsCustom
        {
            get { return LineType == ActingOverviewLineType.Custom; }
        }
        
        public bool IsMissing
        {
            get { return LineType == ActingOverviewLineType.Missing; }
        }
        
        public bool IsTotal
        {
            get { return LineType == ActingOverviewLineType.Total; }
        }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// Подредовете на група.
        /// </summary>
        public ObservableCollection<ActingOverviewLine> Items { get; private set; }

        public string RowGuid { get; set; }
        /// <summary>
        /// Редът от сметката (само за позиции), за да не се търси пак през Guid-а.
        /// </summary>
        public RowBase EstimateRow { get; set; }

        /// <summary>
        /// Брой редове с този Guid във всеки акт.
        /// </summary>
        public List<int> ActRowCounts { get; private set; }

        /// <summary>
        /// Количеството в акт се редактира само при точно един ред с този Guid в акта,
        /// или при нито един, ако има ред от сметката.
        /// </summary>
        public bool CanEditActQuantity(int actIndex)
        {
            if (LineType == ActingOverviewLineType.Branch ||
				LineType == ActingOverviewLineType.Total)
                return false;
            // An index outside the per-act lists is refused rather than throwing.
            if (actIndex < 0 || actIndex >= ActRowCounts.Count)
                return false;
            int count = ActRowCounts[actIndex];
            // A single row maps one-to-one to the cell. With several rows the cell shows their
            // sum, so it is not editable. A count of 0 is editable only when an estimate row
            // exists to create from, so Custom and Missing lines are not.
            return count == 1 || (count == 0 && EstimateRow != null);
        }
        
        public string Code { get; set; }

        public string RowName { get; set; }

        public string RowDimension { get; set; }

        public double? UnitPrice { get; set; }

        public bool HasMixedPrices { get; set; }

        /// <summary>
        /// Единична цена на реда. Когато тя е различна в
        /// различните актове, се показва "разл.".
        /// </summary>
        public string UnitPriceText 
        { 
            get 
            {
                // Mixed prices take precedence over any UnitPrice value.
                if (HasMixedPrices)
                    return "разл.";

                if (UnitPrice == null)
                    return null;

                // Two decimals, formatted with the current UI culture.
                return UnitPrice.Value.ToString("N2", CultureInfo.CurrentCulture);
            }
        }

        public double? ContractQuantity { get; set; }

        public double? ContractValue { get; set; }

        /// <summary>
        /// Количеството за всеки акт.
        /// </summary>
        public List<double?> ActQuantities { get; private set; }

        /// <summary>
        /// Стойността за всеки акт.
        /// </summary>
        public List<double?> ActValues { get; private set; }

        public double? TotalExecuted { get; set; }

        public double? TotalExecutedValue { get; set; }

        /// <summary>
        /// Stays null unless a contract quantity exists, which means Position lines only.
        /// </summary>
        public double? Remaining { get; set; }

        public double? RemainingValue { get; set; }

        // ==================== Конструктор ====================
        public ActingOverviewLine()
        {
            // The lists start empty. Build adds exactly one entry per act to the per-act lists.
            Items = new ObservableCollection<ActingOverviewLine>();
            ActQuantities = new List<double?>();
            ActValues = new List<double?>();
            ActRowCounts = new List<int>();
        }
    }

    /// <summary>
    /// Acts holds the column order. Lines holds only top-level lines, and branch children are
    /// reached through Items.
    /// </summary>
    public class ActingOverview
    {
        // ==================== Акт колони ====================
        public List<ActModel> Acts { get; set; }

        // ==================== Линии в групи и под групи ====================
        public List<ActingOverviewLine> Lines { get; set; }

        // ==================== Конструктор ====================
        public ActingOverview()
        {
        }
    }

    /// <summary>
    /// Данните за общия преглед на актовете. Не пипа PEContext.
    /// Тук се смята и редът "в т.ч. извън договора, с натрупване".
    /// </summary>
    public static class ActingOverviewCalculator
    {
        public static ActingOverview Build(EstimatingModel estimatingModel, ActingModel actingModel)
        {
            // The same order as DeepUpdate, so the columns line up with the cumulative values
            // stored on the acts.
            var acts = ActingCalculator.GetOrderedActs(actingModel).ToList();

			// Редовете на всеки акт по Row.Guid, в реда на списъка acts.
            var actRows = new List<Dictionary<string, List<ActRowModel>>>();
            foreach (var act in acts)
            {
                var rows = new Dictionary<string, List<ActRowModel>>();
                act.IterateRows(row =>
                {
                    // Branch rows and rows without a Guid get no cells. Repeated rows with one
                    // Guid in an act share one list.
                    if (row.IsBranch || row.RowGuid == null)
                        return;

                    if (!rows.TryGetValue(row.RowGuid, out var list))
                    {
                        list = new List<ActRowModel>();
                        rows.Add(row.RowGuid, list);
                    }
                    list.Add(row);
                });
                actRows.Add(rows);
            }

            var lines = new List<ActingOverviewLine>();
            // Guids already given a line, so each Guid appears at most once in the grid.
            var used = new HashSet<string>();

            if (estimatingModel != null)
            {
                // Estimate positions come first and keep the estimate's tree order.
                foreach (var row in estimatingModel.Rows)
                    AppendEstimatingRow(lines, row, acts, actRows, used);
            }

            // Оставащите редове от актовете, които не са в сметката или са custom редове.
            var custom = new List<ActingOverviewLine>();
            var missing = new List<ActingOverviewLine>();
            foreach (var act in acts)
            {
                act.IterateRows(row =>
                {
                    if (row.IsBranch)
                        return;
                    // The first act in date order that holds a Guid supplies its code, name,
                    // dimension and whether it is Custom or Missing.
                    if (row.RowGuid == null || !used.Add(row.RowGuid))
                        return;

                    var line = BuildLine(row.IsCustom ? ActingOverviewLineType.Custom : ActingOverviewLineType.Missing, 
                                         row.RowGuid, row.Code, 
                                         row.IsCustom ? row.RowName : row.RowName + " (изтрита от сметката)",
                                         row.RowDimension, null, null, null, acts, actRows);
                    (row.IsCustom ? custom : missing).Add(line);
                });
            }

            // All custom lines come before all missing lines, whatever their order inside the
            // acts.
            lines.AddRange(custom);
            lines.AddRange(missing);

            // The total column of the period row shows the last act's cumulative value, the same
            // as the cumulative row. With no acts it is 0.
            lines.Add(TotalLine("Стойност за периода", acts, act => act.TotalValue, acts.Count > 0 ? acts[acts.Count - 1].CumulativeValue : 0, null));
            var lastAct = acts.Count > 0 ? acts[acts.Count - 1] : null;
            lines.Add(TotalLine("Стойност с натрупване", acts, act => act.CumulativeValue, lastAct != null ? lastAct.CumulativeValue : 0, null));

            // The outside-contract row appears only when at least one custom or missing line
            // exists.
            if (custom.Count > 0 || missing.Count > 0)
            {
                lines.Add(TotalLine("в т.ч. извън договора, с натрупване", acts,
                                    act => act.CumulativeOutsideContractValue,
                                    lastAct != null ? lastAct.CumulativeOutsideContractValue : 0, null));
            }

            double contractValue = ActingCalculator.ContractValue(estimatingModel);
            // The contract value is recomputed from the estimate here and is not read from the
            // acts. With no acts the remaining balance equals the whole contract value.
            var remainingLine = TotalLine("Остатък по договора", acts, act => act.RemainingContractValue, null, contractValue);
            remainingLine.RemainingValue = lastAct != null ? lastAct.RemainingContractValue : contractValue;
            lines.Add(remainingLine);

            return new ActingOverview { Acts = acts, Lines = lines };
        }

        private static void AppendEstimatingRow(
									List<ActingOverviewLine> target,
									RowBase row,
									List<ActModel> acts,
									List<Dictionary<string, List<ActRowModel>>> actRows,
									HashSet<string> used)
        {
            // Leaves supply the contract quantity and value, and their unit price with profit is
            // the fallback price when no act gives one.
            if (row is RowModel || row is FlatRowModel)
            {
                // The Guid is marked used even when no act has a row for it, so later act rows
                // with that Guid are not repeated as Missing.
                used.Add(row.Guid);
                var line = BuildLine(ActingOverviewLineType.Position, row.Guid, row.Code, row.RowName, row.RowDimension,
                                     row.Quantity, row.TotalPriceWithProfit, row.UnitPriceWithProfitRate, acts, actRows);
                // Редът от сметката — нужен е и когато още няма ред в акт за него.
                line.EstimateRow = row;
                target.Add(line);
                return;
            }

            // Only CloneModel rows recurse. Any other row type is dropped together with its
            // subtree.
            if (!(row is CloneModel))
                return;

            var branchRow = row;
            if (branchRow.Items == null)
                return;

            var branch = new ActingOverviewLine
            {
                LineType = ActingOverviewLineType.Branch,
                IsExpanded = true,
                Code = branchRow.Code,
                RowName = branchRow.RowName
            };

            var children = new List<ActingOverviewLine>();
            foreach (var child in branchRow.Items)
                AppendEstimatingRow(children, child, acts, actRows, used);

            // A group with no lines under it produces no line at all.
            if (children.Count == 0)
                return;

            foreach (var child in children)
                branch.Items.Add(child);

            // Branch quantity cells stay null, while the value for each act is the sum of the
            // children's values. The value is null when every child is null for that act.
            for (int actIndex = 0; actIndex < acts.Count; actIndex++)
            {
                branch.ActQuantities.Add(null);
                branch.ActValues.Add(SumOrNull(children.Select(child => child.ActValues[actIndex])));
            }

            // Only value columns are rolled up. TotalExecuted and Remaining stay null on branches.
            branch.ContractValue = SumOrNull(children.Select(child => child.ContractValue));
            branch.TotalExecutedValue = SumOrNull(children.Select(child => child.TotalExecutedValue));
            branch.RemainingValue = SumOrNull(children.Select(child => child.RemainingValue));

            target.Add(branch);
        }

        private static ActingOverviewLine BuildLine(
							ActingOverviewLineType lineType,
							string rowGuid,
							string code,
							string rowName,
							string rowDimension,
							double? contractQuantity,
							double? contractValue,
							double? estimatePrice,
							List<ActModel> acts,
							List<Dictionary<string, List<ActRowModel>>> actRows)
        {
            var line = new ActingOverviewLine
            {
                LineType = lineType,
                RowGuid = rowGuid,
                Code = code,
                RowName = rowName,
                RowDimension = rowDimension,
                ContractQuantity = contractQuantity,
                ContractValue = contractValue
            };

            double totalExecuted = 0;
            double totalExecutedValue = 0;
            var prices = new List<double>();
            bool hasAnyAct = false;

            for (int i = 0; i < acts.Count; i++)
            {
                // An act without rows for this Guid gets null cells and a count of 0. It does not
                // set hasAnyAct.
                if (!actRows[i].TryGetValue(rowGuid, out var rows))
                {
                    line.ActQuantities.Add(null);
                    line.ActValues.Add(null);
                    line.ActRowCounts.Add(0);
                    continue;
                }
                else
                {
                    line.ActRowCounts.Add(rows.Count);
                }

                // Several rows with one Guid in an act are summed, and the result is null only if
                // all of them are null.
                double? quantity = SumOrNull(rows.Select(row => row.CurrentQuantity));
                double? value = SumOrNull(rows.Select(row => row.CurrentValue));
                line.ActQuantities.Add(quantity);
                line.ActValues.Add(value);

                totalExecuted += quantity ?? 0;
                totalExecutedValue += value ?? 0;
                hasAnyAct = true;

                foreach (var row in rows)
                {
					if (row.UnitPrice != null)
						prices.Add(row.UnitPrice.Value);
                }
            }

            // Example: act prices 10 and 10.00000001 give 10, while 10 and 12 set HasMixedPrices
            // and leave UnitPrice null. With no act prices at all, the estimate price is used.
            if (prices.Count == 0)
                line.UnitPrice = estimatePrice;
            else if (prices.All(price => Math.Abs(price - prices[0]) < 1e-7))
                line.UnitPrice = prices[0];
            else
                line.HasMixedPrices = true;

            line.TotalExecuted = Math.Round(totalExecuted, 6);
            // TotalExecuted is always a number, 0 when there is nothing. TotalExecutedValue is 0
            // when no act has a row.
            line.TotalExecutedValue = hasAnyAct ? Math.Round(totalExecutedValue, 6) : 0;

            // Остатък = Договорно количество/стойност - Общо изпълнение
            if (contractQuantity != null)
            {
                // Example: contract quantity 100 and value 5000 with executed 30 and 1500 give
                // Remaining 70 and RemainingValue 3500. A null contract value counts as 0. Custom
                // and Missing lines pass a null contract quantity, so they get no remainder.
                line.Remaining = Math.Round(contractQuantity.Value - totalExecuted, 6);
                line.RemainingValue = Math.Round((contractValue ?? 0) - totalExecutedValue, 6);
            }

            return line;
        }
        private static ActingOverviewLine TotalLine(
									string title,
									List<ActModel> acts,
									Func<ActModel, double?> valueOf,
									double? totalValue,
									double? contractValue)
        {
            // Total lines have no quantities. Each act cell comes from the selector, so a null act
            // value gives an empty cell.
            var line = new ActingOverviewLine
            {
                LineType = ActingOverviewLineType.Total,
                RowName = title,
                ContractValue = contractValue,
                TotalExecutedValue = totalValue
            };

            foreach (var act in acts)
            {
                line.ActQuantities.Add(null);
                line.ActValues.Add(valueOf(act));
            }

            return line;
        }

        /// <summary>
        /// Example: null, 2 and 3.5 give 5.5. An empty input or all nulls gives null, not 0.
        /// </summary>
        private static double? SumOrNull(IEnumerable<double?> values)
        {
            double sum = 0;
            bool any = false;
            foreach (var value in values)
            {
                if (value != null)
                {
                    sum += value.Value;
                    any = true;
                }
            }
            return any ? Math.Round(sum, 6) : (double?)null;
        }
    }
}
