/*
 * Contract for turning one split line into a model using the header-to-index map.
 */
using System.Collections.Generic;

namespace PEImports
{
    internal abstract class ParserBase<T>
    {
        public abstract T ParseElement(Dictionary<string, int> columnDefinition, params string[] values);
    }
}
