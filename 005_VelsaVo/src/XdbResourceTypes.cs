/*
 * Describes the read-only numbers of one analysis resource, along with the enumerations for note
 * form, resource kind and section form.
 */
namespace VelsaVo
{
    /// <summary>
    /// The values of one analysis resource.
    /// </summary>
    public interface IXdbResourceValues
    {
        bool IsWellFormed { get; }

        XdbResourceKind Kind { get; }

        double Norm { get; }

        double Coefficient { get; }

        double Price { get; }
    }

    public enum XdbNoteForm
    {
        None,
        CData,
        Text,
    }

    /// <summary>
    /// The integer value of each member becomes part of the catalog lookup keys, for example 1 for
    /// Material.
    /// </summary>
    public enum XdbResourceKind
    {
        Work,
        Material,
        Mechanization,
        Service,
        Unknown,
    }

    public enum XdbSectionForm
    {
        Missing,
        SelfClosed,
        Open,
    }
}
