/*
 * Fills an InfoModel from the lines of two sections: an info section and a description section.
 */
using PEImports;
using PEModel;
using System.Collections.Generic;
using System.Linq;

namespace PEImports
{
    static class PEInfoDeserializer
    {
        public static InfoModel DeserializeInfo(List<string> infoPart, List<string> infoDescription)
        {
            InfoModel im = InfoFactory.CreateInfoModel();
            // At least three info lines and one description line are required; otherwise the model
            // from the factory is returned unchanged. With exactly three lines, Count - 2 is 1, so
            // Investor is taken from the same line as Type. Lines between the second line and the
            // last two are ignored.
            if (infoPart != null && infoPart.Count > 2 && infoDescription != null && infoDescription.Count > 0)
            {
                im.Title = infoPart[0];
                im.Type = infoPart[1];
                im.Investor = infoPart[infoPart.Count - 2];
                im.Author = infoPart[infoPart.Count - 1];
                // The description lines are joined back together with "\n" separators.
                im.Description = string.Join("\n", infoDescription.ToArray());
            }
            return im;
        }
    }
}
