/*
 * Three predefined resources, Work, Material and Mechanization, numbered 0 to 2.
 */
namespace PECore
{
    public enum PredefinedResourceType
    {
        Work,
        Material,
        Mechanization
    }
}
