/*
 * Marks an ordinary row Critical when its analysis is missing, has no resource list, or has an
 * empty one.
 */
using PECore;
using PEModel;

namespace PEValidationService
{
    public class EmptyAnalysisValidation : BaseValidation
    {
        public override string Name => "Валидация за празен анализ";

        public override string Description => "Тази валидация проверява, кои от позициите са с празни анализи.";

        public override string Category => "Анализ";

        public override RowFlag DefaultFlag => RowFlag.Red;

        public override string DefaultFlagMessage => "Анализът на позицията е празен.";

        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (!(context is RowModel)) return;

            // The three cases give the same flag and message; each return stops later checks that
            // would dereference null.
            if (context.RowAnalisys == null)
            {
                SetDefaultFlag(context);
                return;
            }

            if (context.RowAnalisys.Resources == null)
            {
                SetDefaultFlag(context);
                return;
            }

            if (context.RowAnalisys.Resources.Count == 0)
            {
                SetDefaultFlag(context);
            }
        }
    }
}
