/*
 * Feeds tab-separated text to ImportViewModel as a spreadsheet paste arrives. First, plain rows
 * are indented under a heading row before import. Then an old Building export is recognised by its
 * header and imported without editing.
 */
using PECore;
using PEDimesionService;
using PEImportView;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.Files
{
    [Collection("ProcessWideState")]
    public class ImportFromExcelTests
    {
        [Fact]
        public void PastedRowsMovedRightGoUnderABranchAndOldExportsAreReadWhole()
        {
            ImportViewModel import = new ImportViewModel(new DimensionService());
            import.Load("Земни работи\t\t\nИзкоп\tм3\t10\nНасип\tм3\t4\t12 лв.\n");
            // The first line has a name but no unit or quantity, so it starts with a warning.
            Assert.Equal(ExcelRowIndicatorType.Warning, import.Content.Rows[0].Indicator);

            // Rows 1 and 2 are each moved right once, which puts them under row 0.
            for (int index = 1; index < 3; index++)
            {
                import.SelectedRow = import.Content.Rows[index];
                import.MoveRightCommand.Execute(null);
            }

            // The row with no data now heads the two rows moved under it.
            Assert.Equal(ExcelRowEnumType.Clone, import.Content.Rows[0].Type);
            Assert.Equal(ExcelRowIndicatorType.None, import.Content.Rows[0].Indicator);
            Assert.True(import.CanImport);
            CloneModel group = Assert.IsType<CloneModel>(Assert.Single(import.Import().Rows));
            Assert.Equal("Земни работи", group.RowName);
            Assert.Equal(10, Assert.IsType<RowModel>(group.Items[0]).Quantity);
            // The line with a fourth column of "12 лв." becomes a flat row with that price, while
            // the line without a price stays a RowModel.
            Assert.Equal(12, Assert.IsType<FlatRowModel>(group.Items[1]).UnitPriceWithProfitRate);

            // An old Building export is recognised by its header and read as it is.
            import.Load("поръчка\tвид\tниво\tиме\tмярка\tк-во\tцена\n\tв\t1\tГрупа\t\t0\t\n01-01\tо\t\tИзкоп\tм3\t10\t\n");
            // A recognised export fills no editable rows, yet CanImport is still true.
            Assert.Empty(import.Content.Rows);
            Assert.True(import.CanImport);
            group = Assert.IsType<CloneModel>(Assert.Single(import.Import().Rows));
            Assert.Equal("01-01", Assert.IsType<RowModel>(Assert.Single(group.Items)).Code);
        }
    }
}
