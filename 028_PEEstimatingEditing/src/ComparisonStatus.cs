/*
 * Lists the four states a row can have when two files are compared.
 */
namespace PEEstimatingEditing
{
    /// <summary>
    /// Състояние на ред при сравняване на два файла.
    /// </summary>
    public enum ComparisonStatus
    {
        Same,
        New,
        Removed,
        Changed
    }
}
