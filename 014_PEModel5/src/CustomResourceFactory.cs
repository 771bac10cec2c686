/*
 * Builds a CustomResourcesModel with all five custom types null.
 */
namespace PEModel5
{
    public static class CustomResourceFactory
    {
        public static CustomResourcesModel Create()
        {
            return new CustomResourcesModel()
            {
                CustomType01 = null,
                CustomType02 = null,
                CustomType03 = null,
                CustomType04 = null,
                CustomType05 = null
            };
        }
    }
}
