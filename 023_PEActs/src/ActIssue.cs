/*
 * Holds one check result, an error or a warning tied to an act's Id, with a prefixed text for
 * display.
 */
namespace PEActs
{
    /// <summary>Един проблем, намерен при проверката на актовете</summary>
    public sealed class ActIssue
    {
        public bool IsError { get; set; }
        public string ActId { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return (IsError ? "ГРЕШКА: " : "Внимание: ") + Message;
        }
    }
}
