/*
 * Six part kinds, Data through NumberDefinition, numbered 0 to 5 in order.
 */
namespace PECore
{
    public enum EfoPartType
    {
        Data,
        Profit,
        AdditionalValues,
        AdditionalInfo,
        AdditionalInfoDescription,
        NumberDefinition
    }
}
