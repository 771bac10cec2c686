/*
 * Carries one message with its severity and source span, and wraps it in an exception whose
 * message is the diagnostic's own text.
 */
using System;

namespace SysaRio
{
    /// <summary>
    /// Диагностика: съобщение, тежест и позиция в изходния текст.
    /// </summary>
    public sealed class ScriptDiagnostic
    {
        public ScriptDiagnostic(DiagnosticSeverity severity, string message, int line, int column, int offset, int length)
        {
            Severity = severity;
            // A null message becomes empty, so ToString never prints null.
            Message = message ?? string.Empty;
            Line = line;
            Column = column;
            Offset = offset;
            Length = length;
        }

        public DiagnosticSeverity Severity { get; private set; }
        public string Message { get; private set; }
        public int Line { get; private set; }
        public int Column { get; private set; }
        public int Offset { get; private set; }
        public int Length { get; private set; }

        /// <summary>Предложение за поправка.</summary>
        public string Fix { get; set; }

        public override string ToString()
        {
            return Line <= 0
                ? Message
                : Column <= 0
                    ? string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "Ред {0}: {1}",
                        Line,
                        Message)
                    : string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "Ред {0}, колона {1}: {2}",
                        Line,
                        Column,
                        Message);
        }
    }

    /// <summary>Изключение с диагностика и позиция в изходния текст.</summary>
    public class ScriptException : Exception
    {
        /// <summary>
        /// The exception text is fixed at construction; a null diagnostic gives an empty message
        /// and a null Diagnostic property.
        /// </summary>
        public ScriptException(ScriptDiagnostic diagnostic)
            : base(diagnostic == null ? string.Empty : diagnostic.ToString())
        {
            Diagnostic = diagnostic;
        }

        public ScriptDiagnostic Diagnostic { get; private set; }
    }
}
