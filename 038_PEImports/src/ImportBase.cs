/*
 * Defines an import strategy: one method builds an EstimatingModel from text, and the other
 * returns validation messages for that text.
 */
using PECore;
using PEModel;
using System.Collections.Generic;

namespace PEImports
{
    public abstract class ImportBase
    {

        public abstract EstimatingModel Deserializer(string contentForImporting);

        public abstract List<ValidationMessageModel> CanDeserialize(string contentFroImporting);
    }
}
