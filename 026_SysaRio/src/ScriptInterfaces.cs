/*
 * What a script run asks of the host program: the tables and the project record, the tables of a
 * file for ПРОЧЕТИ, the value of another estimate row for РЕД, and the file conversions that
 * ПРЕОБРАЗУВАЙ requests.
 */
using System.Threading;

namespace SysaRio
{
    public interface IScriptTables
    {
        // false with the reason when the table is not available here (reason null: no such table).
        bool TryGetTable(string name, out ScriptList table, out string reason);

        ScriptRecord GetProject();
    }

    public interface IScriptFiles
    {
        // The tables of the file as a record (РЕДОВЕ, РЕСУРСИ… / листовете); a failure is a
        // ScriptFileException with the text for the user.
        ScriptRecord Read(string path, CancellationToken cancellation);
    }

    public interface IEstimateRowResolver
    {
        bool TryResolve(string code, out double value, out string error);
    }

    public interface IFileConverter
    {
        FileConversionOutcome Convert(FileConversionRequest request, CancellationToken cancellation);
    }
}
