/*
 * Base of every row generator. A generator works on one row handed to it as an object; Generate
 * runs it without a value, AdvancedGenrate with one number (a multiplier or an hour price), which
 * generators that need no number simply ignore.
 */
namespace PEGenerators
{
    public abstract class Generator
    {
        public virtual void Generate(object value)
        {
        }

        public virtual void AdvancedGenrate(object value, double parameter)
        {
            Generate(value);
        }

        public virtual void Call()
        {
        }
    }
}
