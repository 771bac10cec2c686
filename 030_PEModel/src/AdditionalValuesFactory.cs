/*
 * Builds the default additional rates and profit for a new estimate; each call returns a new
 * instance with the same fixed values.
 */
namespace PEModel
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
            // Only the work, material and mechanization rates and the profit start above zero; the
            // five custom rates and the other rate start at zero.
            return new AdditionalValuesModel
            {
                WorkRate = 0.8,
                MaterialRate = 0.1,
                MechanizationRate = 0.25,
                CustomRate01 = 0,
                CustomRate02 = 0,
                CustomRate03 = 0,
                CustomRate04 = 0,
                CustomRate05 = 0,
                OtherRate = 0,
                Profit = new ProfitModel
                {
                    Profit = 0.1
                }
            };
        }
    }
}
