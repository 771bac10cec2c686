/*
 * A function a formula may call, as FormulaParser.Functions lists it.
 */
namespace PECore
{
    public class FormulaFunction
    {
        public string Name { get; set; }

        public string Signature { get; set; }

        public string Description { get; set; }
    }
}
