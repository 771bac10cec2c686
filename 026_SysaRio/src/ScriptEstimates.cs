/*
 * Enumerations for estimate query kinds and code-completion item kinds.
 */
namespace SysaRio
{
    public enum EstimateQueryKind { Expression, Manual, ByExecution }

    public enum CompletionKind { Keyword, Variable, Field, Table, Function, Subject, Column, RowCode }
}
