/*
 * Four case options, Sentensecase, Lowercase, Uppercase and Undefined, numbered 0 to 3.
 */
namespace PECore
{
    public enum StringCaseType
    {
        Sentensecase,
        Lowercase,
        Uppercase,
        Undefined
    }
}
