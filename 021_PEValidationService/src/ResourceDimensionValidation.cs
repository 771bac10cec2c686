/*
 * Marks an ordinary row Critical when any resource in its analysis has a dimension key that
 * DimensionService cannot find.
 */
using System;
using PECore;
using PEDimesionService;
using PEModel;

namespace PEValidationService
{
    public class ResourceDimensionValidation : BaseValidation
    {
        public override string Name => "Валидиране на дименсиите на ресурсите";

        public override string Description => "Тази валидация проверява дали има ресурси с неразпознати дименсии.";

        public override string Category => "Ресурси";

        public override RowFlag DefaultFlag => RowFlag.Red;

        public override string DefaultFlagMessage => "Някои от ресурсите на този ред има дименсия, която не е разпозната.";

        public DimensionService DimensionService { get; set; }

        public ResourceDimensionValidation(DimensionService dimensionService)
        {
            this.DimensionService = dimensionService;
        }

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (!(context is RowModel)) return;

            try
            {
                RowModel row = (RowModel)context;

                // Rows with no analysis or no resources pass here; EmptyAnalysisValidation, which
                // runs earlier, covers them.
                if (row.RowAnalisys == null || row.RowAnalisys.Resources == null || row.RowAnalisys.Resources.Count <= 0)
                {
                    return;
                }

                foreach (var resource in row.RowAnalisys.Resources)
                {
                    // Every resource is checked even after a miss, but repeated calls set the same
                    // flag and message.
                    if (DimensionService.FindDimensionByKey(resource.ResourceDimension) == null)
                    {
                        SetDefaultFlag(context);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a missing DimensionService, also flags the row instead
                // of stopping the validation pass.
                SetDefaultFlag(context);
            }
        }
    }
}
