/*
 * Builds the default rates for a new version 4 estimate; each call returns a new instance with
 * the same fixed values.
 */
namespace PEModel4
{
    /// <summary>
    /// Factory клас за AdditionalValuesModel.
    /// </summary>
    public static class AdditionalValuesFactory
    {
        /// <summary>
        /// Стандартен начин на инициализиране на AdditionalValuesModel.
        /// </summary>
        public static AdditionalValuesModel CreateAdditionalValuesModel()
        {
            return new AdditionalValuesModel
            {
                WorkRate = 0.8,
                MaterialRate = 0.1,
                MechanizationRate = 0.25,
                OtherRate = 0,
                ProfitRate = 0.1
            };
        }
    }
}
