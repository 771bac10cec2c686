/*
 * Five update kinds, Clear through License, numbered 0 to 4 in order.
 */
namespace PECore
{
    public enum FileUpdateType
    {
        Clear,
        Load,
        Save,
        Update,
        License
    }
}
