/*
 * Import strategy for this document format. Each Deserializer call hands the text to a new
 * PEFileDeserializer. CanDeserialize returns null and no list of messages.
 */
using PECore;
using PEModel;
using System.Collections.Generic;

namespace PEImports
{
    public class PEImport : ImportBase
    {
        public override EstimatingModel Deserializer(string value)
        {
            return new PEFileDeserializer().PEFileDeserialize(value);
        }

        public override List<ValidationMessageModel> CanDeserialize(string contentFroImporting)
        {
            return null;
        }
    }
}
