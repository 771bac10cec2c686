/*
 * Forwards deserialisation to whichever ImportBase strategy the caller passes to the constructor.
 */
using PEModel;

namespace PEImports
{
    public class ImportContext
    {
        private ImportBase import;

        public ImportContext(ImportBase ImportStrategy)
        {
            import = ImportStrategy;
        }

        public EstimatingModel Deserialize(string value)
        {
            return import.Deserializer(value);
        }
    }
}
