/*
 * The unit profit and the unit total per resource type of one row, for the unit results panel.
 * The model keeps them only for the whole position (RowModel.WorkProfit is this unit profit times
 * the quantity, TotalWorkPrice this unit total times it), so they are taken here with the same
 * calculators before the quantity. A row without an analysis (a branch, a flat row) has none.
 */
using PEModel;

namespace PEAnalysisPanel
{
    public class UnitTypeResults
    {
        public UnitTypeResults(RowBase row)
        {
            Row = row;
            AnalysisModel a = row?.RowAnalisys;

            if (a == null)
                return;

            // Without profit rates the profit is 0, as in RowModel.WorkProfit.
            ProfitBase p = row.AdditionalValues?.Profit;
            WorkProfit = p == null ? 0 : AnalysisCalculator.CalculateUnitTypeProfit(a.DirectPriceForWork, a.AdditionalPriceForWork, p.DirectWorkProfit, p.AdditionalWorkProfit);
            MaterialProfit = p == null ? 0 : AnalysisCalculator.CalculateUnitTypeProfit(a.DirectPriceForMaterial, a.AdditionalPriceForMaterial, p.DirectMaterialProfit, p.AdditionalMaterialProfit);
            MechanizationProfit = p == null ? 0 : AnalysisCalculator.CalculateUnitTypeProfit(a.DirectPriceForMechanization, a.AdditionalPriceForMechanization, p.DirectMechanizationProfit, p.AdditionalMechanizationProfit);
            OtherProfit = p == null ? 0 : AnalysisCalculator.CalculateUnitTypeProfit(a.DirectPriceForOther, a.AdditionalPriceForOther, p.DirectOtherProfit, p.AdditionalOtherProfit);

            WorkTotal = RowCalculator.CalculateTypeTotal(row.UnitDirectWorkPrice, row.UnitAdditionalWorkPrice, WorkProfit);
            MaterialTotal = RowCalculator.CalculateTypeTotal(row.UnitDirectMaterialPrice, row.UnitAdditionalMaterialPrice, MaterialProfit);
            MechanizationTotal = RowCalculator.CalculateTypeTotal(row.UnitDirectMechanizationPrice, row.UnitAdditionalMechanizationPrice, MechanizationProfit);
            OtherTotal = RowCalculator.CalculateTypeTotal(row.UnitDirectOtherPrice, row.UnitAdditionalOtherPrice, OtherProfit);
        }

        public RowBase Row { get; }

        public double? WorkProfit { get; }
        public double? MaterialProfit { get; }
        public double? MechanizationProfit { get; }
        public double? OtherProfit { get; }

        public double? WorkTotal { get; }
        public double? MaterialTotal { get; }
        public double? MechanizationTotal { get; }
        public double? OtherTotal { get; }
    }
}
