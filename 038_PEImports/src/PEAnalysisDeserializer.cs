/*
 * Turns one analysis string into an AnalysisModel with a list of resources. The part after the
 * first '@' holds resources separated by '$'. Each resource's fields are separated by '^' and read
 * by position.
 */
using PECore;
using PEModel;
using System.Linq;
using static PECore.ParsingHelper;

namespace PEImports
{
    public class PEAnalysisDeserializer
    {
        #region anpe analysys

        public AnalysisModel AnDeserialize(string analyseContent)
        {
            AnalysisModel analysys = new AnalysisModel();
            // The content must contain '@'. Only the text between the first and second '@' is
            // used, so anything after a second '@' is dropped.
            string analyseCode = analyseContent.Split('@')[1];
            // Without a '$', the whole code is treated as a single resource entry.
            string[] analyseResources = analyseCode.Contains('$') ? analyseCode.Split('$') : new string[] { analyseCode };

            if (analyseResources != null && analyseResources.Length > 0)
            {
                for (int j = 0; j < analyseResources.Length; j++)
                {
                    // Entries without '^', such as empty text after a trailing '$', are skipped.
                    if (analyseResources[j].Contains("^"))
                    {
                        // Fields are read by position: 0 code, 1 name, 2 dimension, 3 quantity, 4
                        // K, 5 unit price and 7 type. Field 6 is not read, and every entry needs
                        // at least eight fields.
                        string[] Resource = analyseResources[j].Split('^');
                        ResourceModel rm = new ResourceModel()
                        {
                            Code = Resource[0],
                            ResourceName = Resource[1],
                            ResourceDimension = Resource[2],
                            ResourceType = EfoTypeToResourceType(Resource[7]),
                            Quantity = ParsingHelper.SafeDoubleParse(Resource[3], nameof(AnDeserialize)),
                            K = ParsingHelper.SafeDoubleParse(Resource[4], nameof(AnDeserialize)),
                            UnitPrice = ParsingHelper.SafeDoubleParse(Resource[5], nameof(AnDeserialize))
                        };
                        analysys.Resources.Add(rm);
                    }
                }
            }

            return analysys;
        }

        /// <summary>
        /// Maps the four type codes to resource types. Any other code, including an empty one,
        /// falls back to Work.
        /// </summary>
        private ResourceType EfoTypeToResourceType(string efoType)
        {
            switch (efoType)
            {
                case "trd":
                    return ResourceType.Work;
                case "mtr":
                    return ResourceType.Material;
                case "mhn":
                    return ResourceType.Mechanization;
                case "usl":
                    return ResourceType.Other;
                default:
                    return ResourceType.Work;
            }
        }

        #endregion
    }
}
