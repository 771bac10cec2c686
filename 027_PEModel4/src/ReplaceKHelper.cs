/*
 * Resets the K coefficient to 1, either for one resource or for every resource of an analysis;
 * null inputs and a null resource list are ignored.
 */
namespace PEModel4
{
    public static class ReplaceKHelper
    {
        static double defaultK = 1;
        public static void SetDefaultK(this AnalysisModel analysis)
        {
            if (analysis == null)
                return;
            if(analysis.Resources == null)
                return;
            foreach(ResourceModel resource in analysis.Resources)
                SetDefaultK(resource);
        }

        public static void SetDefaultK(this ResourceModel resource)
        {
            if (resource == null)
                return;
            // K is written only when it differs from 1.
            if (resource.K != defaultK)
                resource.K = defaultK;
        }
    }
}
