/*
 * Runs the generator it was made with on a row, so the rows tab picks a generator and calls it
 * the same way for all of them.
 */
using PEModel;

namespace PEGenerators
{
    public class Context
    {
        private Generator _generator;

        public Context(Generator generator)
        {
            _generator = generator;
        }

        public void Generate(RowBase row)
        {
            _generator.Generate(row);
        }

        public void AdvancedGenrate(RowBase row, double value)
        {
            _generator.AdvancedGenrate(row, value);
        }
    }
}
