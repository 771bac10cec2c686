/*
 * Seven numbering styles, from Skip and Number to letter and Roman forms.
 */
namespace PECore
{
    public enum NumerationType
    {
        Skip,
        Number,
        LatinUppercase,
        LatinLowercase,
        CyrillicUppercase,
        CyrillicLowercase,
        Roman
    }
}
