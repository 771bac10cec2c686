/*
 * Warns on ordinary rows whose analysis reports custom additional values; other row types are
 * skipped.
 */
using PECore;
using PEModel;

namespace PEValidationService
{
    public class AdditionalValuesValidation : BaseValidation
    {
        public override string Name => "Валидиране на начисленията";

        public override string Description => "Тази валидация проверява дали има позиции със специфични начисления.";

        public override string Category => "Ред";

        public override RowFlag DefaultFlag => RowFlag.Yellow;

        public override string DefaultFlagMessage => "Този ред е със специфични начисления.";

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (!(context is RowModel)) return;

            // The rule only reads the analysis flag, so a null RowAnalisys is skipped here;
            // EmptyAnalysisValidation runs earlier and flags such rows first.
            if (context.RowAnalisys != null && context.RowAnalisys.HaveCustomAdditionalVales)
            {
                SetDefaultFlag(context);
            }
        }
    }
}
