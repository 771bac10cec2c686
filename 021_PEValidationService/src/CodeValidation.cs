/*
 * Warns when a row, other than a CloneModel, has no code or has a code equal to the literal
 * "[код]".
 */
using PECore;
using PEModel;

namespace PEValidationService
{
    public class CodeValidation : BaseValidation
    {
        public override string Name => "Валидиране на основания";

        public override string Description => "Тази валидация проверява дали има позиции без въведено основание.";

        public override string Category => "Ред";

        public override RowFlag DefaultFlag => RowFlag.Yellow;

        public override string DefaultFlagMessage => "Не е въведено основание за този ред.";

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (context is CloneModel) return;

            // Null and empty codes both count as missing.
            if (string.IsNullOrEmpty(context.Code))
            {
                SetDefaultFlag(context);
            }

            // The two conditions cannot both hold, so the flag is set at most once.
            if (context.Code != null && context.Code == "[код]")
            {
                SetDefaultFlag(context);
            }
        }
    }
}
