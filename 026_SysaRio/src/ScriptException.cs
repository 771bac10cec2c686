/*
 * Exceptions of the script: two sealed ScriptException types built from a ScriptDiagnostic, and
 * ScriptStopException, an Exception carrying only a message.
 */
using System;

namespace SysaRio {
    public sealed class ScriptRuntimeException : ScriptException {
        public ScriptRuntimeException(ScriptDiagnostic diagnostic) : base(diagnostic) { }
    }

    public sealed class ScriptLimitException : ScriptException {
        public ScriptLimitException(ScriptDiagnostic diagnostic) : base(diagnostic) { }
    }

    public sealed class ScriptStopException : Exception {
        public ScriptStopException(string message) : base(message) { }
    }
}
