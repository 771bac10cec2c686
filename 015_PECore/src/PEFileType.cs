/*
 * Two file kinds, efo and pe4, named in lowercase; efo is zero.
 */
namespace PECore
{
    public enum PEFileType
    {
        efo,

        pe4
    }
}
