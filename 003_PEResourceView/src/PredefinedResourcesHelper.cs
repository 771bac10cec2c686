/*
 * Turns one predefined work, material or mechanization entry into an estimate resource through
 * PEModel's ResourceFactory, the same way the index window turns its database resources into
 * resources: work takes the estimate's recommended hour price as its unit price, a material carries
 * its Dsr value, and mechanization takes code, name and dimension only.
 */
using PEDataBaseModel;
using PEModel;

namespace PEResourceView
{
    public static class PredefinedResourcesHelper
    {
        /// <summary>
        /// Създава ресурс-Труд с препоръчителната часова ставка като единична цена.
        /// </summary>
        public static PEModel.ResourceModel ToResource(PredefinedWork predefinedWork, double recommendedHourPrice)
        {
            return ResourceFactory.CreateWorkResource(predefinedWork.Code, predefinedWork.Name, recommendedHourPrice);
        }

        /// <summary>
        /// Създава ресурс-Материал.
        /// </summary>
        public static PEModel.ResourceModel ToResource(PredefinedMaterial predefinedMaterial)
        {
            return ResourceFactory.CreateMaterialResource(predefinedMaterial.Code, predefinedMaterial.Name,
                predefinedMaterial.Dimension, predefinedMaterial.Dsr);
        }

        /// <summary>
        /// Създава ресурс-Механизация.
        /// </summary>
        public static PEModel.ResourceModel ToResource(PredefinedMechanization predefinedMechanization)
        {
            return ResourceFactory.CreateMechanizationResource(predefinedMechanization.Code, predefinedMechanization.Name,
                predefinedMechanization.Dimension);
        }
    }
}
