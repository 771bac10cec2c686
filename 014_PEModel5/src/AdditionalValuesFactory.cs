/*
 * Supplies the default markup rates for a new estimate: work 0.800, material 0.100, mechanization
 * 0.250, zero for the five custom slots and for other resources, and a profit of 0.100. Each call
 * returns a new instance.
 */
namespace PEModel5
{
    public static class AdditionalValuesFactory
    {
        public static AdditionalValuesModel CreateAdditionalValuesModel()
        {
            return new AdditionalValuesModel()
            {
                WorkRate = 0.800,
                MaterialRate = 0.100,
                MechanizationRate = 0.250,
                CustomRate01 = 0.000,
                CustomRate02 = 0.000,
                CustomRate03 = 0.000,
                CustomRate04 = 0.000,
                CustomRate05 = 0.000,
                OtherRate = 0.000,
                Profit = new ProfitModel() { Profit = 0.100 }
            };
        }
    }
}
