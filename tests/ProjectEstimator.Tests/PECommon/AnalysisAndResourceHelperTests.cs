/*
 * Tests the way a database analysis becomes an estimate analysis and how a repeated resource
 * merges into it. It also checks that rows using a selected resource are flagged. Two rows are
 * added to a model through EditCommands, and only one of them holds the analysis.
 * SelectResourceInEstimating then flags that row alone, and passing null clears the flag.
 */
using System.Linq;
using PECommon.Helpers;
using PECore;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.PECommon
{
    public class AnalysisAndResourceHelperTests
    {
        [Fact]
        public void DatabaseAnalysisGoesIntoTheEstimateAndMarksItsRows()
        {
            var dbAnalysis = new PEDataBaseModel.AnalisysModel();
            dbAnalysis.Resources.Add(new PEDataBaseModel.ResourceModel { Code = "Т1", Name = "Зидар", Dimension = "ч.ч.", Quantity = 2, K = 1, UnitPrice = 10, Type = ResourceType.Work });
            dbAnalysis.Resources.Add(new PEDataBaseModel.ResourceModel { Code = "М1", Name = "Тухли", Dimension = "бр", Quantity = 400, K = 1, UnitPrice = 0.5, Type = ResourceType.Material });

            // The standard hour price replaces the price of the labour only.
            AnalysisModel analysis = dbAnalysis.ToAnalysis(15);
            // Labour Т1 drops from 10 to the hour price 15, and the material keeps 0.5. The
            // database Name comes across as ResourceName.
            Assert.Equal(new[] { 15, 0.5 }, analysis.Resources.Select(r => r.UnitPrice));
            Assert.Equal("Тухли", analysis.Resources[1].ResourceName);

            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            RowModel row = RowFactory.CreateRow();
            row.RowAnalisys = analysis;
            model.EditCommands.AddRow(row);
            RowModel other = RowFactory.CreateRow();
            model.SelectedRow = null;
            model.EditCommands.AddRow(other);

            // The same resource again adds to its quantity instead of a second line.
            ResourceModel bricks = analysis.Resources[1].CloneThis();
            bricks.Quantity = 100;
            analysis.AddToExistingResource(bricks);
            // The clone has the same identity as the bricks line, so 400 + 100 = 500 lands on that
            // line and the count stays at 2.
            Assert.Equal(500, analysis.Resources[1].Quantity);
            Assert.Equal(2, analysis.Resources.Count);

            model.SelectResourceInEstimating(analysis.Resources[1]);
            // Only the row whose analysis holds the resource turns yellow; the row without it
            // stays unflagged.
            Assert.Equal(RowFlag.Yellow, row.Flag);
            Assert.Equal(RowFlag.None, other.Flag);
            model.SelectResourceInEstimating(null);
            Assert.Equal(RowFlag.None, row.Flag);
        }
    }
}
