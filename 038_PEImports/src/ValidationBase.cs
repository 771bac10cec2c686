/*
 * Contract for checking an input and reporting problems as validation messages.
 */
using System.Collections.Generic;

namespace PEImports
{
    public abstract class ValidationBase<T>
    {
        public abstract List<ValidationMessageModel> Validate(T content);
    }
}
