/*
 * Checks that UnitTypeResults gives the work profit and total for one unit of a row, consistent
 * with the row's own values, and gives nothing for a group.
 */
using PEAnalysisPanel;
using PEModel;
using ProjectEstimator.Tests.PEModel;
using Xunit;

namespace ProjectEstimator.Tests.AnalysisPanel
{
    public class UnitTypeResultsTests
    {
        [Fact]
        public void UnitProfitAndTotalPerTypeAreTheRowsPerTypeValuesForOneUnit()
        {
            SampleEstimate.Create(out CloneModel group, out RowModel analysed);

            UnitTypeResults unit = new UnitTypeResults(analysed);

            // Work: direct 20, additional 16, profit 10 % of both; the row has quantity 2.
            Assert.Equal(3.6, unit.WorkProfit);
            Assert.Equal(39.6, unit.WorkTotal);
            // The sample row has quantity 2, so its values are twice the unit ones: 2 × 3.6 = 7.2
            // profit and 2 × 39.6 = 79.2 total.
            Assert.Equal(analysed.WorkProfit, 2 * unit.WorkProfit);
            Assert.Equal(analysed.TotalWorkPrice, 2 * unit.WorkTotal);
            // A branch has no unit values.
            Assert.Null(new UnitTypeResults(group).WorkTotal);
        }
    }
}
