/*
 * Marks a row Critical when its analysis uses one of the five Additional resource types whose
 * custom type name has not been set on the estimate's CustomResourcesModel; it only checks
 * RowModel rows.
 */
using System.Linq;
using PECore;
using PEModel;

namespace PEValidationService
{
    public class CustomResourcesValidation : BaseValidation
    {
        /// <summary>
        /// Kept by reference and read on every call, so custom type names set after construction
        /// take effect on the next run.
        /// </summary>
        private EstimatingModel _estimatingModel;

        public override string Name => "Валидиране на специфични ресурси";

        public override string Description => "Тази валидация проверява дали има използвани, но недефинирани специфични ресурси.";

        public override string Category => "Ресурси";

        public override RowFlag DefaultFlag => RowFlag.Red;

        public override string DefaultFlagMessage => "В този ред са използвани ресурси, които не са дефинирани.";


        public CustomResourcesValidation(EstimatingModel estimatingModel)
        {
            _estimatingModel = estimatingModel;
        }


        public override void Validate(RowBase context)
        {
            if (context == null) return;
            if (!(context is RowModel)) return;
            if (context.RowAnalisys == null || context.RowAnalisys.Resources == null) return;

            // Each check is true only when the row has a resource of that type and the matching
            // CustomType name is null or empty. For example, an Additional03 resource with
            // CustomType03 empty sets haveT3 and flags the row, while the same resource with
            // CustomType03 filled in passes.
            var haveT1 = context.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType01).Count() > 0
                && string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType01);

            var haveT2 = context.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType02).Count() > 0
                && string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType02);

            var haveT3 = context.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType03).Count() > 0
                && string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType03);

            var haveT4 = context.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType04).Count() > 0
                && string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType04);

            var haveT5 = context.RowAnalisys.Resources.Where(r => r.ResourceType == ResourceType.CustomType05).Count() > 0
                && string.IsNullOrEmpty(_estimatingModel.CustomResourcesModel.CustomType05);

            if (haveT1 || haveT2 || haveT3 || haveT4 || haveT5)
            {
                SetDefaultFlag(context);
            }
        }
    }
}
