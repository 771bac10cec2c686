/*
 * Three levels, I, II and III, with explicit values 0 to 2.
 */
namespace PECore
{
    public enum WorkLavel
    {
        I = 0,
        II = 1,
        III = 2
    }
}
