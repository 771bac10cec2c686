/*
 * Sets K back to 1 on a single resource or on every resource of an analysis, skipping nulls.
 */
using PECore;
using System.Windows;

namespace PEModel
{
    public static class ReplaceKHelper
    {
        static private double defaultK = 1;
        public static void SetDefaultK(this AnalysisModel analysis)
        {
            if (analysis == null) { return; }
            if (analysis.Resources == null) { return; }
            foreach (var item in analysis.Resources)
            {
                item.SetDefaultK();
            }
        }
        public static void SetDefaultK(this ResourceModel resource)
        {
            if (resource == null) { return; }
            // Writes only when K differs from 1, so resources already at 1 are left untouched.
            if (resource.K != defaultK)
            {
                resource.K = defaultK;
            }
        }
    }
}
