/*
 * Kinds of content block; an unset value of this enum is Paragraph.
 */
namespace PECommon.Helpers.TechCards
{
    public enum TechBlockKind
    {
        Paragraph,
        Subheading,
        ListItem,
        Table,
        Image,
    }
}
