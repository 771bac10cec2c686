/*
 * Marks a row Critical when any resource in its analysis has a K coefficient other than 1;
 * CloneModel rows are skipped.
 */
using PECore;
using PEModel;

namespace PEValidationService
{
    public class CoefficientValidation : BaseValidation
    {
        public override string Name => "Валидация за коефициенти";

        public override string Description => "Тази валидация проверява дали в някоя позиция не е въведен ресурс с коефициент К различен от 1.";

        public override string Category => "Ресурси";

        public override RowFlag DefaultFlag => RowFlag.Red;

        public override string DefaultFlagMessage => "В анализът на позицията е използван ресурс с коефициент (К) различен от 1.";

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (context is CloneModel) return;

            // Rows without an analysis or resources pass here, because EmptyAnalysisValidation
            // reports them.
            if (context.RowAnalisys == null) return;

            if (context.RowAnalisys.Resources == null) return;

            if (context.RowAnalisys.Resources.Count == 0) return;

            foreach (var resource in context.RowAnalisys.Resources)
            {
                // The comparison is exact, so any K not exactly 1 fails. For example, resources
                // with K values 1, 1.2 and 0.8 flag the row at 1.2 and stop.
                if (resource.K != 1)
                {
                    SetDefaultFlag(context);
                    return;
                }
            }
        }
    }
}
