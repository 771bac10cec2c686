/*
 * Marks a row Critical when any resource in its analysis has a price of exactly zero; CloneModel
 * rows are skipped.
 */
using PECore;
using PEModel;

namespace PEValidationService
{
    public class NullResourcePriceValidation : BaseValidation
    {
        public override string Name => "Валидация за нулеви ресурси";

        public override string Description => "Тази валидация проверява дали в някоя позиция не се съдържат ресурси с нулеви цени.";

        public override string Category => "Ресурси";

        public override RowFlag DefaultFlag => RowFlag.Red;

        public override string DefaultFlagMessage => "В анализът на позицията е добавен ресурс с цена 0.";

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (context is CloneModel) return;

            // Rows with no analysis or resources pass silently here, since EmptyAnalysisValidation
            // handles them.
            if (context.RowAnalisys == null) return;

            if (context.RowAnalisys.Resources == null) return;

            if (context.RowAnalisys.Resources.Count == 0) return;

            foreach (var resource in context.RowAnalisys.Resources)
            {
                // Only an exact zero counts, so a very small non-zero price passes; the first
                // zero-priced resource ends the scan.
                if (resource.Price == 0)
                {
                    SetDefaultFlag(context);
                    return;
                }
            }
        }
    }
}
