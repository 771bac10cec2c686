/*
 * Builds a FormulasDefinitionsModel whose five formula slots are explicitly null, giving callers
 * an empty definition set.
 */
namespace PEModel5
{
    public static class FormulasDefinitionFactory
    {
        public static FormulasDefinitionsModel Create()
        {
            return new FormulasDefinitionsModel()
            {
                Formula01 = null,
                Formula02 = null,
                Formula03 = null,
                Formula04 = null,
                Formula05 = null
            };
        }
    }
}
