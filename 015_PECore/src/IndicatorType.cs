/*
 * None, FlatRow or DiferentAdditionalValues, with None as the zero default.
 */
namespace PECore
{
    public enum IndicatorType
    {
        None,
        FlatRow,
        DiferentAdditionalValues
    }
}
