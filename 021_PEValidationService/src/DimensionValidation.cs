/*
 * Marks a row Critical when DimensionService rejects its unit; it applies to every row type except
 * CloneModel.
 */
using System;
using PECore;
using PEDimesionService;
using PEModel;

namespace PEValidationService
{
    public class DimensionValidation : BaseValidation
    {
        public override string Name => "Валидиране на дименсиите на редовете";

        public override string Description => "Тази валидация проверява дали има позиции без или с грешна дименсия.";

        public override string Category => "Ред";

        public override RowFlag DefaultFlag => RowFlag.Red;

        public override string DefaultFlagMessage => "Дименсията на този ред не е въведена или е въведена грешна такава.";

        public DimensionService DimensionService { get; set; }

        public DimensionValidation(DimensionService dimensionService)
        {
            this.DimensionService = dimensionService;
        }

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (context is CloneModel) return;

            try
            {
                // The check runs on the row's own dimension only; resource dimensions are handled
                // by ResourceDimensionValidation.
                if (!DimensionService.IsValidDimension(context.RowDimension))
                {
                    SetDefaultFlag(context);
                }
            }
            catch (Exception)
            {
                // A failure in the lookup, such as an unset DimensionService, flags the row as
                // well.
                SetDefaultFlag(context);
            }
        }
    }
}
