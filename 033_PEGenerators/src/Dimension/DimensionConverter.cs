/*
 * Opens the unit-conversion dialog for a row. The dialog writes accepted changes straight into
 * that row, so nothing is read back after it closes.
 */
using PEDimesionService;
using PEGenerators.Dimension;
using PEModel;

namespace PEGenerators.Dimension
{
    public class DimensionConverter : Generator
    {
        private DimensionService _dimensionService;

        public DimensionConverter(DimensionService dimensionService)
        {
            _dimensionService = dimensionService;
        }

        public override void Generate(object value)
        {
            // value must be a RowModel, or the cast throws.
            RowModel row = (RowModel)value;
            DimensionConvertWindow dimensionConvertWindow =
                new DimensionConvertWindow(_dimensionService, row);
            dimensionConvertWindow.ShowDialog();
        }

        public override void Call()
        {
        }
    }
}
