/*
 * Computes each progress certificate's totals from its rows and the estimate. DeepUpdate takes the
 * acts in the order given by GetOrderedActs and flattens each act's row tree with
 * WireParentsAndCollect. It reads contract quantities from the leaf index built by BuildLeafIndex
 * and takes each row's previous quantity and value from per-Guid sums carried over from earlier
 * acts. It then adds each act into running totals and writes rounded sums back onto the act.
 * ContractValue gives the contract total that the remaining balance is measured against.
 * CalculateValue and RoundValue price a single row for a given quantity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PECore;

namespace PEModel
{
    /// <summary>
    /// Пресмятания за актовете. Не пипа PEContext.
    /// </summary>
    public static class ActingCalculator
    {
        /// <summary>
        /// Обновява за всеки акт (в хронологичен ред) договорните количества,
        /// предходните количества и стойности на редовете, както и стойността за
        /// периода, стойността с натрупване, стойността извън договора и остатъка
        /// по договора. Задава Parent на всеки ActRowModel. Закръгля само при
        /// записа в модела на акта, не междинните суми.
        /// </summary>
        public static void DeepUpdate(ActingModel actingModel, EstimatingModel estimatingModel)
        {
            // If either model is null, nothing is recalculated and every act keeps the values it
            // already holds.
            if (actingModel == null || estimatingModel == null)
                return;

            // Индекс на leaf-редовете на сметката по Guid (RowModel + FlatRowModel).
            // Ред от акт, чиято позиция е изтрита от сметката, няма запис в индекса.
            var estimateLeafIndex = BuildLeafIndex(estimatingModel);

            // These dictionaries are per-Guid running sums over the acts already processed. They
            // are written only in the second pass, so a row in act N sees only acts before N. The
            // second dictionary adds up CurrentValue for every leaf with a Guid, not only custom
            // or missing rows.
            var lastRowCumulativePerGuid = new Dictionary<string, double>();
            var lastRowOutsideCumulativePerGuid = new Dictionary<string, double>();

            // cumulativeTotal is the sum of cumulativeInside and cumulativeOutside. Only
            // cumulativeInside is subtracted from the contract value.
            double cumulativeTotal = 0;    // вкл. извън договора (като в Excel "Кумулативна стойност")
            double cumulativeInside = 0;
            double cumulativeOutside = 0;
            // ContractValue has already rounded this to six decimals, and it stays the same for
            // every act.
            double contractValue = ContractValue(estimatingModel);

            foreach (var actModel in GetOrderedActs(actingModel))
            {
                double actTotal = 0;
                double actOutside = 0;

                var collected = new List<ActRowModel>();
                // The list is built in pre-order, so a parent always comes before its children,
                // and Parent is reset on every call.
                WireParentsAndCollect(actModel.Rows, null, collected);

                // Първи pass — договорните количества и предходните стойности,
                // без да се пипа CurrentQuantity.
                foreach (var row in collected)
                {
                    // Branch rows get their derived fields cleared and their CurrentValue is never
                    // added to actTotal, so act totals come from leaves only.
                    if (row.IsBranch)
                    {
                        row.ContractQuantity = null;
                        row.PreviousQuantity = null;
                        row.PreviousValue = null;
                        row.IsMissingInEstimating = false;
                        row.RaiseResults();
                        continue;
                    }

                    // A non-custom row whose Guid is absent from the estimate is treated as a
                    // deleted position. Its value then counts as outside the contract.
                    if (!row.IsCustom)
                    {
                        if (row.RowGuid != null && estimateLeafIndex.TryGetValue(row.RowGuid, out var estimateRow))
                        {
                            row.ContractQuantity = estimateRow.Quantity;
                            row.IsMissingInEstimating = false;
                        }
                        else
                        {
                            // Изтрита позиция — няма договорно количество.
                            row.ContractQuantity = null;
                            row.IsMissingInEstimating = true;
                        }
                    }
                    else
                    {
                        row.ContractQuantity = null;
                        row.IsMissingInEstimating = false;
                    }

                    // Two rows with the same Guid in one act get the same Previous values, because
                    // the running sums change only after this pass.
                    row.PreviousQuantity = row.RowGuid != null && lastRowCumulativePerGuid.TryGetValue(row.RowGuid, out var prevQty) ? prevQty : 0;
                    row.PreviousValue = row.RowGuid != null && lastRowOutsideCumulativePerGuid.TryGetValue(row.RowGuid, out var prevVal) ? prevVal : 0;

                    double value = row.CurrentValue ?? 0;
                    actTotal += value;

                    // Custom and missing rows count as outside the contract. The inside amount is
                    // derived later as actTotal minus actOutside.
                    if (row.IsCustom || row.IsMissingInEstimating)
                        actOutside += value;

                    row.RaiseResults();
                }

                // Втори pass — обновяваме натрупванията само за leaf-овете,
                // така че snapshot-ът "Previous" за следващите актове да не
                // включва branch-овете.
                foreach (var row in collected)
                {
                    // Rows without a Guid never feed the previous-value sums, so they always show
                    // Previous 0 in later acts.
                    if (row.IsBranch || row.RowGuid == null)
                        continue;

                    // A null CurrentQuantity leaves the quantity sum unchanged, but the row's
                    // value is still added, with null counting as 0.
                    if (row.CurrentQuantity != null)
                    {
                        lastRowCumulativePerGuid.TryGetValue(row.RowGuid, out var prevQty);
                        lastRowCumulativePerGuid[row.RowGuid] = prevQty + row.CurrentQuantity.Value;
                    }
                    lastRowOutsideCumulativePerGuid.TryGetValue(row.RowGuid, out var prevVal);
                    lastRowOutsideCumulativePerGuid[row.RowGuid] = prevVal + (row.CurrentValue ?? 0);
                }

                // Example: contract 1000, act 1 with total 300 of which 50 is outside gives inside
                // 250 and remaining 750; act 2 with total 200 and nothing outside gives cumulative
                // 500, inside 450 and remaining 550.
                cumulativeTotal = cumulativeTotal + actTotal;
                cumulativeOutside = cumulativeOutside + actOutside;
                cumulativeInside += actTotal - actOutside;

                // Intermediate sums stay unrounded across acts. Only the values stored on the act
                // go through RoundSum.
                actModel.TotalValue = RoundSum(actTotal);
                actModel.CumulativeValue = RoundSum(cumulativeTotal);
                actModel.OutsideContractValue = RoundSum(actOutside);
                actModel.CumulativeOutsideContractValue = RoundSum(cumulativeOutside);
                actModel.ContractValue = RoundSum(contractValue);
                actModel.RemainingContractValue = RoundSum(contractValue - cumulativeInside);
                actModel.RaiseResults();
            }
        }

        /// <summary>
        /// Стойността на един ред за конкретно количество.
        /// Връща null при липсващ ред, Quantity или UnitPrice.
        /// </summary>
        public static double? CalculateValue(ActRowModel row, double? quantity)
        {
            if (row == null || quantity == null || row.UnitPrice == null)
                return null;

            if (row.IsCustom)
                return RoundValue(quantity.Value * row.UnitPrice.Value);

            // For estimate rows the sign follows the contract quantity, and the unit price sign is
            // ignored. Example: quantity 2 and UnitPrice -5 give 10 when ContractQuantity is 3,
            // and -10 when it is -3. Custom rows keep the price sign as entered.
            int sign = row.ContractQuantity != null && row.ContractQuantity < 0 ? -1 : 1;
            return RoundValue(quantity.Value * Math.Abs(row.UnitPrice.Value) * sign);
        }

        public static double RoundValue(double value)
        {
            // The magnitude is rounded and then the sign is put back, so -x always rounds to
            // exactly the negative of x's result.
            var sign = Math.Sign(value);
            return sign * MathHelper.Round(Math.Abs(value), CalculationRoundingLavelType.Lavel5);
        }

        /// <summary>
        /// Стойност по договора = сума от TotalPriceWithProfit на всички leaf-и (RowModel + FlatRowModel).
        /// </summary>
        public static double ContractValue(EstimatingModel estimatingModel)
        {
            double total = 0;
            if (estimatingModel == null)
                return total;

            // Only leaf types are counted, so group rows cannot double the total. A null
            // TotalPriceWithProfit counts as 0.
            EstimatingIteratorHelper.Iterate(estimatingModel, row =>
            {
                if (row is RowModel || row is FlatRowModel)
                {
                    total += row.TotalPriceWithProfit ?? 0;
                }
            });

            return RoundSum(total);
        }

        private static double RoundSum(double value)
        {
            // Rounds to six decimal places. Every sum this class writes to a model passes through
            // here.
            return Math.Round(value, 6);
        }

        /// <summary>
        /// Depth-first recursion: top-level rows get a null Parent, and each child gets the row
        /// whose Items hold it.
        /// </summary>
        private static void WireParentsAndCollect(ObservableCollection<ActRowModel> rows, ActRowModel parent, List<ActRowModel> collected)
        {
            foreach (var row in rows)
            {
                row.Parent = parent;
                collected.Add(row);
                WireParentsAndCollect(row.Items, row, collected);
            }
        }

        /// <summary>
        /// Leaf-индекс по Guid върху сметката — RowModel + FlatRowModel.
        /// </summary>
        public static Dictionary<string, RowBase> BuildLeafIndex(EstimatingModel estimatingModel)
        {
            var index = new Dictionary<string, RowBase>();
            if (estimatingModel == null)
                return index;

            EstimatingIteratorHelper.Iterate(estimatingModel, row =>
            {
                if (row is RowModel || row is FlatRowModel)
                    index[row.Guid] = row;
            });
            return index;
        }

        /// <summary>
        /// Хронологичен ред на актовете: по дата възходящо, при равни — по Number.
        /// OrderBy.ThenBy е стабилен, така че равните двойки запазват реда от actingModel.Acts.
        /// </summary>
        public static IEnumerable<ActModel> GetOrderedActs(ActingModel actingModel)
        {
            if (actingModel == null)
                return Enumerable.Empty<ActModel>();

            // Date.Date drops the time of day, so acts on the same day are ordered by Number. The
            // result is lazy and is evaluated each time it is enumerated.
            return actingModel.Acts
                .OrderBy(act => act.Date.Date)
                .ThenBy(act => act.Number);
        }

        /// <summary>
        /// Номер на нов акт: max(act.Number) + 1, като празна колекция дава 1.
        /// </summary>
        public static int GetNextActNumber(ActingModel actingModel)
        {
            if (actingModel == null || actingModel.Acts.Count == 0)
                return 1;

            // Gaps are not filled: acts numbered 1, 2 and 5 give 6.
            return actingModel.Acts.Max(act => act.Number) + 1;
        }
    }
}
