/*
 * Severity of a diagnostic: either an error or a warning.
 */
namespace SysaRio
{
    public enum DiagnosticSeverity { Error, Warning }
}
