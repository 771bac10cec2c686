/*
 * Base for one-way conversions; ConvertBack throws NotImplementedException unless a subclass
 * overrides it.
 */
using System;

namespace PEImports
{
    public abstract class ConvertorBase<ImportFrom, ImportTo>
    {
        public abstract ImportTo Convert(ImportFrom importContent);

        public virtual ImportFrom ConvertBack(ImportTo importContent)
        {
            throw new NotImplementedException();
        }
    }
}
