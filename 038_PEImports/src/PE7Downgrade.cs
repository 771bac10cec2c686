/*
 * Turns a current estimate into the previous model type by writing it to XML in memory and reading
 * that XML back with a serializer for the older type. Only elements whose names both types share
 * carry over, and a null model gives an empty legacy model.
 */
using System.IO;
using PEModel;

namespace PEImports
{
    public static class PE7Downgrade
    {
        public static PEModel5.EstimatingModel GetLegacyPE5(this PEModel.EstimatingModel model)
        {
            if (model == null)
            {
                return new PEModel5.EstimatingModel();
            }

            using (var stream = new MemoryStream())
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PEModel.EstimatingModel));
                serializer.Serialize(stream, model);
                // Rewinding is needed because serializing leaves the position at the end, where
                // deserializing would find no document.
                stream.Position = 0;
                var legacySerializer = new System.Xml.Serialization.XmlSerializer(typeof(PEModel5.EstimatingModel));

                return (PEModel5.EstimatingModel)legacySerializer.Deserialize(stream);
            }
        }
    }
}
