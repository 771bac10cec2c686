/*
 * Keeps the original row and a working copy of it. Each conversion rebuilds the copy's dimension,
 * quantity and resource quantities from the original, and applying copies the chosen results back.
 */
using PECore;
using PEDimesionService;
using PEModel;
using System.Text;

namespace PEGenerators.Dimension
{
    public class DimensionConvertModel : ModelBase
    {
        private RowModel _oldRow;
        private RowModel _newRow;
        private DimensionService _dimensionService;

        public RowModel OldRow 
        { 
            get => _oldRow; 
            set
            {
                SetProperty(ref _oldRow, value);
                // OriginalDimension is derived from OldRow, so its binding is refreshed here too.
                OnPropertyChanged(nameof(OriginalDimension));
            }
        }

        public RowModel NewRow
        {
            get => _newRow;
            set => SetProperty(ref _newRow, value);
        }

        public string OriginalDimension
        {
            get => _dimensionService.FindDimensionByKey(OldRow.RowDimension).Description;
        }

        public DimensionConvertModel(DimensionService dimensionService, RowModel oldRow)
        {
            _dimensionService = dimensionService;
            OldRow = oldRow;
        }

        public void ConvertToDimension(string newDimension)
        {
            // The copy is made only once; later calls overwrite its fields from OldRow, so
            // repeated selections never compound.
            if (NewRow == null) NewRow = OldRow.CloneThis();
            NewRow.RowDimension = _dimensionService.GetUserDimensionCode(newDimension);
            // divider is the old-to-new ratio. With 1000 and an original quantity of 2, NewRow
            // gets 2000, and a resource quantity of 5 becomes 0.005.
            double divider = _dimensionService.Convert(1, OldRow.RowDimension, newDimension);
            NewRow.Quantity = OldRow.Quantity.Value * divider;

            NewRow.RowAnalisys = OldRow.RowAnalisys.CloneThis();
            foreach (ResourceModel resource in NewRow.RowAnalisys.Resources) resource.Quantity /= divider;
        }

        public void ApplyToOriginalRow(bool replaceOriginalDimension, bool convertOriginalQuantity)
        {
            if (replaceOriginalDimension) OldRow.RowDimension = NewRow.RowDimension;
            if (convertOriginalQuantity) OldRow.Quantity = NewRow.Quantity;
            // The analysis is copied back even when both flags are false.
            OldRow.RowAnalisys = NewRow.RowAnalisys.CloneThis();
        }

        public override object Clone() => new DimensionConvertModel(_dimensionService, OldRow);
    }
}
