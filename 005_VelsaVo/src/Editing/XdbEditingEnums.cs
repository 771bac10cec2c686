/*
 * Plain enumerations for editing: catalog change actions, difference kinds, where a dropped or
 * inserted row goes relative to another, and a severity with only Error.
 */
namespace VelsaVo.Editing
{
    public enum XdbCatalogChangeKind
    {
        AddMissing,
        AlignPrice,
        RemoveUnused,
    }

    public enum XdbDifferenceKind
    {
        Added,
        Removed,
        Changed,
    }

    public enum XdbDropPlace
    {
        Before,
        Inside,
        After,
    }

    public enum XdbInsertPlace
    {
        Default,
        Before,
        After,
    }

    public enum XdbIssueSeverity
    {
        Error,
    }
}
