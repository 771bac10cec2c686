/*
 * Lists building version identifiers, with None as the zero value.
 */
namespace PEImports
{
    public enum BuildingVersion
    {
        None = 0,
        v2005 = 1,
        v2008 = 2,
        v2008a = 3,
        v2010 = 4
    }
}
