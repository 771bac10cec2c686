/*
 * Builds paths to three .pr data files in the Content/PredefinedResources folder under the app
 * domain's base directory, and recomputes each path on every property read.
 */
using System;

namespace PEResourceContent
{
    public static class ResourceContent
    {
        /// <summary>
        /// Only combines strings, so a path is returned whether or not the folder or file exists.
        /// </summary>
        private static String ResourceContentPath { get => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Content", "PredefinedResources"); }

        public static String WorkDataBasePath { get => System.IO.Path.Combine(ResourceContentPath, "Work.pr"); }

        public static string MaterialDataBasePath { get => System.IO.Path.Combine(ResourceContentPath, "Materials.pr"); }

        public static string MechanizationDataBasePath { get => System.IO.Path.Combine(ResourceContentPath, "Mechanization.pr"); }
    }
}
