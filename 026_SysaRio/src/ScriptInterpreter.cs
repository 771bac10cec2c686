/*
 * Runs a parsed script: the statements of the body, user functions, queries over the tables,
 * the elements of the result page and the requests that a pressed button may make. Values are
 * plain CLR objects (double, string, bool, null) and the Script* containers; truth, equality,
 * comparison, patterns, rounding and formatting come from ValueOps. Every statement, loop turn
 * and query row is a step, so the step, time and depth limits of ScriptRunOptions stop a runaway
 * script with ScriptLimitException; cancellation ends the run as cancelled. Run never throws: an
 * error, a stop or a cancellation is reported in the ScriptRunResult. The built-in functions are
 * in ScriptInterpreter.Functions.cs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace SysaRio
{
    /// <summary>Изпълнява програмата на скрипта.</summary>
    public sealed partial class ScriptInterpreter
    {
        // Какво прекъсва поредицата от команди.
        private enum Flow { Next, Break, Continue, Return }

        // Локалните имена на едно извикване на функция.
        private sealed class Frame
        {
            public readonly Dictionary<string, object> Locals = new Dictionary<string, object>(StringComparer.Ordinal);
            public readonly HashSet<string> Globals = new HashSet<string>(StringComparer.Ordinal);
        }

        private readonly ScriptEnvironment _env;
        private readonly ScriptRunOptions _options;
        private readonly ScriptProgram _program;
        private readonly SourceText _source;
        private readonly ScriptRunResult _result;
        private readonly Dictionary<string, object> _globals = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Dictionary<string, FunctionDecl> _functions = new Dictionary<string, FunctionDecl>(StringComparer.Ordinal);
        private readonly Dictionary<string, int> _occurrences = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly Stopwatch _clock = new Stopwatch();

        private Frame _frame;
        private int _depth;
        private long _steps;
        private int _entries;
        private UiContainer _container;
        private object _returnValue;
        private Stmt _flowStatement;
        private Node _current;
        private int _stopLine;

        // Редът, групата и изходният запис, спрямо които се четат полетата в заявка.
        private ScriptRecord _row;
        private List<ScriptRecord> _group;
        private ScriptRecord _aliases;

        private ScriptInterpreter(ScriptEnvironment environment, ScriptProgram program, ScriptRunResult result)
        {
            _env = environment ?? new ScriptEnvironment();
            _options = _env.Options ?? new ScriptRunOptions();
            _program = program;
            _source = program == null ? null : program.Source;
            _result = result;
            _container = result.Root;
            if (program != null)
            {
                foreach (FunctionDecl function in program.Functions)
                {
                    if (!_functions.ContainsKey(function.Name)) _functions.Add(function.Name, function);
                }
            }
        }

        /// <summary>Изпълнява програмата; не хвърля - грешката, спирането и отказът са в резултата.</summary>
        public static ScriptRunResult Run(ScriptProgram program, ScriptEnvironment environment)
        {
            // The result object exists before anything can fail, so every catch below and the
            // finally can fill it in; Run hands back this one object on every path.
            ScriptRunResult result = new ScriptRunResult();
            Stopwatch clock = Stopwatch.StartNew();
            ScriptInterpreter interpreter = null;
            try
            {
                // A null program and a program with parse errors both return before an interpreter
                // is built, so Steps and Globals stay at their defaults in these two cases.
                if (program == null)
                {
                    result.Error = new ScriptDiagnostic(DiagnosticSeverity.Error, "няма скрипт за изпълнение", 0, 0, 0, 0);
                    return result;
                }
                // Скрипт с грешки не се пуска - първата грешка е резултатът.
                if (program.HasErrors)
                {
                    // Only the first diagnostic with error severity is reported; warnings are
                    // skipped. Because HasErrors is true at this point, First is expected to find
                    // one.
                    result.Error = program.Diagnostics.First(x => x.Severity == DiagnosticSeverity.Error);
                    return result;
                }
                // The constructor registers the functions before any statement runs. This lets the
                // body call a function that is declared after the call.
                interpreter = new ScriptInterpreter(environment, program, result);
                interpreter.Execute();
            }
            catch (OperationCanceledException)
            {
                // Cancellation sets only the flag and leaves Error unset. A caller tells a
                // cancelled run from a failed one by checking WasCancelled.
                result.WasCancelled = true;
            }
            catch (ScriptStopException stop)
            {
                // A stop is not an error. Its message, when it is not empty, is appended to the
                // page root as a UiError at the line recorded by the stop statement, after
                // whatever the script already added.
                result.WasStopped = true;
                if (!string.IsNullOrEmpty(stop.Message))
                    result.Root.Add(new UiError { Line = interpreter == null ? 0 : interpreter._stopLine, Message = stop.Message });
            }
            catch (ScriptException exception)
            {
                result.Error = exception.Diagnostic;
            }
            catch (Exception exception)
            {
                // Any other exception is placed at the statement or expression that was current
                // when it was thrown. If the interpreter was never built, the diagnostic has no
                // position.
                Node at = interpreter == null ? null : interpreter._current;
                // ScriptFileException messages are shown as they are. Every other unexpected
                // exception gets a prefix that marks it as internal.
                string message = exception is ScriptFileException ? exception.Message : "вътрешна грешка: " + exception.Message;
                result.Error = at == null
                    ? new ScriptDiagnostic(DiagnosticSeverity.Error, message, 0, 0, 0, 0)
                    : new ScriptDiagnostic(DiagnosticSeverity.Error, message, at.Line, at.Column, at.Offset, at.Length);
            }
            finally
            {
                // The finally block runs on success, error, stop and cancellation alike, so
                // timing, the step count and the globals reached so far are always reported.
                result.Elapsed = clock.Elapsed;
                if (interpreter != null)
                {
                    result.Steps = interpreter._steps;
                    result.Globals = interpreter._globals;
                }
            }
            return result;
        }

        /// <summary>Интерпретатор само за изрази (заявките на количествената сметка).</summary>
        public static ScriptInterpreter ForExpressions(ScriptEnvironment environment)
        {
            // There is no program, so _program and _source are null, the function table is empty,
            // and Header falls back to an empty PluginHeader. Actions that need rights then see
            // its default flags.
            return new ScriptInterpreter(environment, null, new ScriptRunResult());
        }

        /// <summary>
        /// Стойността на израза с реда зад него (или без ред). Грешката е ScriptException, а отказът
        /// - OperationCanceledException. Лимитите се броят от най-външното извикване.
        /// </summary>
        public object EvaluateExpression(Expr expr, ScriptRecord row)
        {
            // A missing expression yields null without counting a step or checking cancellation.
            if (expr == null) return null;
            ScriptRecord savedRow = _row;
            List<ScriptRecord> savedGroup = _group;
            ScriptRecord savedAliases = _aliases;
            // _entries counts nested calls. Only the outermost call resets the step counter and
            // restarts the clock, so expressions evaluated inside it share one budget. For
            // example, a row reference that evaluates another expression does not get a fresh
            // limit.
            if (_entries == 0)
            {
                _steps = 0;
                _clock.Restart();
            }
            _entries++;
            try
            {
                // Cancellation is checked once on entry. After that, it is checked only every 256
                // steps inside Step.
                _env.Cancellation.ThrowIfCancellationRequested();
                _row = row;
                // The group and the aliases of a query the caller may be inside are cleared, so
                // the expression sees only the row it was given. The finally block restores all
                // three afterwards.
                _group = null;
                _aliases = null;
                return Evaluate(expr);
            }
            finally
            {
                _entries--;
                _row = savedRow;
                _group = savedGroup;
                _aliases = savedAliases;
            }
        }

        private void Execute()
        {
            // The clock starts here rather than in the constructor, so the timeout covers only
            // statement execution.
            _clock.Start();
            Flow flow = ExecuteBlock(_program.Body);
            // A Break or Continue that reaches the top of the body had no enclosing loop. It is
            // reported at the statement saved in _flowStatement.
            if (flow == Flow.Break || flow == Flow.Continue) throw OutsideLoop();
        }

        // == Грешки и лимити ==

        private static ScriptDiagnostic Diagnostic(Node at, string message)
        {
            return at == null
                ? new ScriptDiagnostic(DiagnosticSeverity.Error, message, 0, 0, 0, 0)
                : new ScriptDiagnostic(DiagnosticSeverity.Error, message, at.Line, at.Column, at.Offset, at.Length);
        }

        private ScriptRuntimeException Error(Node at, string message)
        {
            // A null node falls back to _current, so the error points at the statement that was
            // running.
            return new ScriptRuntimeException(Diagnostic(at ?? _current, message));
        }

        private ScriptLimitException Limit(Node at, string message)
        {
            return new ScriptLimitException(Diagnostic(at ?? _current, message));
        }

        private ScriptRuntimeException OutsideLoop()
        {
            // _flowStatement holds the last ПРЕКЪСНИ or ПРОДЪЛЖИ executed, so the message names
            // the keyword that escaped.
            return Error(_flowStatement, (_flowStatement is BreakStmt ? "ПРЕКЪСНИ" : "ПРОДЪЛЖИ") + " е извън цикъл");
        }

        // Една стъпка: брои се и на всеки 256 се проверяват времето и отказът.
        private void Step(Node at)
        {
            // The limit is tested after incrementing. With MaxSteps = 1000, step 1000 passes and
            // step 1001 throws.
            _steps++;
            if (_steps > _options.MaxSteps)
                throw Limit(at, string.Format(ValueOps.Culture, "скриптът надхвърли {0:N0} стъпки - безкраен цикъл? (за дълго изчисление: ЛИМИТ секунди в главата)", _options.MaxSteps));
            // The mask is zero for every 256th step (256, 512, …), which keeps the clock and
            // cancellation checks off most steps.
            if ((_steps & 255) == 0) CheckTime(at);
        }

        private void CheckTime(Node at)
        {
            _env.Cancellation.ThrowIfCancellationRequested();
            if (_clock.Elapsed > _options.Timeout)
                throw Limit(at, string.Format(ValueOps.Culture, "скриптът работи повече от {0} s и е прекъснат (за дълго изчисление: ЛИМИТ секунди в главата)", _options.Timeout.TotalSeconds));
        }

        private ScriptList CheckSize(ScriptList list, Node at)
        {
            // Only the count is checked. Nested lists and record contents are not measured here.
            if (list.Count > _options.MaxListSize)
                throw Limit(at, string.Format(ValueOps.Culture, "списъкът надхвърли {0:N0} елемента", _options.MaxListSize));
            return list;
        }

        private string CheckText(string text, Node at)
        {
            // A null text passes. The same text is returned, so the call can wrap an expression
            // directly.
            if (text != null && text.Length > _options.MaxTextLength)
                throw Limit(at, string.Format(ValueOps.Culture, "текстът надхвърли {0:N0} знака", _options.MaxTextLength));
            return text;
        }

        // == Команди ==

        private Flow ExecuteBlock(Block block)
        {
            // A missing block, such as an absent ИНАЧЕ, is a no-op.
            if (block == null) return Flow.Next;
            foreach (Stmt statement in block.Statements)
            {
                Flow flow = Execute(statement);
                // Any flow other than Next stops the block and is passed up unchanged, so Break
                // and Continue reach the nearest loop and Return reaches CallUser.
                if (flow != Flow.Next) return flow;
            }
            return Flow.Next;
        }

        private Flow Execute(Stmt statement)
        {
            // _current is set before anything else. Every error created without its own node, and
            // every internal exception reported by Run, then points at this statement.
            _current = statement;
            Step(statement);
            switch (statement)
            {
                case AssignStmt assign:
                    Assign(assign);
                    return Flow.Next;
                case ExprStmt expression:
                    Evaluate(expression.Expression);
                    return Flow.Next;
                case IfStmt branch:
                    // Conditions and Blocks are parallel lists. Conditions are tested in order,
                    // only until the first one that is truthy, and at most one block runs. If none
                    // matches, Else runs, or nothing if it is null.
                    for (int i = 0; i < branch.Conditions.Count; i++)
                    {
                        if (ValueOps.IsTruthy(Evaluate(branch.Conditions[i]))) return ExecuteBlock(branch.Blocks[i]);
                    }
                    return ExecuteBlock(branch.Else);
                case ForEachStmt each:
                    return ForEach(each);
                case ForRangeStmt range:
                    return ForRange(range);
                case WhileStmt loop:
                    // The condition is evaluated again before each turn. Each turn costs one Step
                    // besides the step of the while statement itself, so an empty body still
                    // reaches the limit. Continue simply falls through to the next condition
                    // check.
                    while (ValueOps.IsTruthy(Evaluate(loop.Condition)))
                    {
                        Step(loop);
                        Flow flow = ExecuteBlock(loop.Body);
                        if (flow == Flow.Break) break;
                        if (flow == Flow.Return) return flow;
                    }
                    return Flow.Next;
                case BreakStmt _:
                    // The statement is remembered so that OutsideLoop can name it if no loop
                    // consumes the signal.
                    _flowStatement = statement;
                    return Flow.Break;
                case ContinueStmt _:
                    _flowStatement = statement;
                    return Flow.Continue;
                case SwitchStmt choice:
                    return Switch(choice);
                case GlobalStmt global:
                    // At the top level there is no frame, and every variable is already global, so
                    // the statement does nothing there. Inside a function the names are added for
                    // the rest of that call only, because the frame is discarded on return.
                    if (_frame != null) _frame.Globals.UnionWith(global.Names);
                    return Flow.Next;
                case ReturnStmt back:
                    // The value is parked in a field because Flow carries no payload. CallUser
                    // reads it and clears it.
                    _returnValue = back.Value == null ? null : Evaluate(back.Value);
                    return Flow.Return;
                case TryStmt attempt:
                    return Try(attempt);
                case StopStmt stop:
                    {
                        // A stop without a message gives an empty text, and Run then adds no
                        // UiError.
                        string text = stop.Message == null ? string.Empty : ValueOps.ToText(Evaluate(stop.Message));
                        _stopLine = stop.Line;
                        throw new ScriptStopException(text);
                    }
                case LogStmt log:
                    _result.Log.Add("Ред " + log.Line.ToString(CultureInfo.InvariantCulture) + ": "
                        + string.Join(" ", log.Values.Select(x => ValueOps.ToText(Evaluate(x)))));
                    return Flow.Next;
                case TextElementStmt text:
                    WriteElement(text);
                    return Flow.Next;
                case MetricStmt metric:
                    Metric(metric);
                    return Flow.Next;
                case TableStmt table:
                    Add(Table(Evaluate(table.Value), table), table);
                    return Flow.Next;
                case SvgStmt svg:
                    Svg(svg);
                    return Flow.Next;
                case ChartStmt chart:
                    Chart(chart);
                    return Flow.Next;
                case MessageStmt message:
                    Add(new UiMessage { Kind = message.Kind, Text = ValueOps.ToText(Evaluate(message.Text)) }, message);
                    return Flow.Next;
                case DividerStmt divider:
                    Add(new UiDivider(), divider);
                    return Flow.Next;
                case ColumnsStmt columns:
                    {
                        // The count must be a whole number from 1 to 6. For example, 2.5 and 7 are
                        // both rejected at the count expression, before the container is added.
                        double count = Number(Evaluate(columns.Count), columns.Count, "броят колони");
                        if (count < 1 || count > 6 || count != Math.Floor(count)) throw Error(columns.Count, "КОЛОНИ са от 1 до 6");
                        return Inside(new UiColumns((int)count), columns, columns.Body);
                    }
                case SectionStmt section:
                    // The title is evaluated before Inside attaches the section, so an error in
                    // the title leaves no empty section on the page.
                    return Inside(new UiSection { Title = ValueOps.ToText(Evaluate(section.Title)), IsOpen = section.IsOpen }, section, section.Body);
                case TabsStmt tabs:
                    return Tabs(tabs);
                case ShowStmt show:
                    Show(show);
                    return Flow.Next;
                case AddEstimateRowStmt row:
                    AddEstimateRow(row);
                    return Flow.Next;
                case ExportStmt export:
                    Export(export);
                    return Flow.Next;
                case ProgressStmt progress:
                    {
                        // Percent and text are evaluated first. CheckTime then makes progress
                        // reports also react to cancellation and the timeout. The percent is
                        // clamped, so 150 is reported as 100 and -5 as 0. With no callback the
                        // statement only costs the evaluation.
                        double percent = Number(Evaluate(progress.Percent), progress.Percent, "процентът");
                        string text = progress.Text == null ? null : ValueOps.ToText(Evaluate(progress.Text));
                        CheckTime(progress);
                        if (_env.Progress != null) _env.Progress(Math.Max(0, Math.Min(100, percent)), text);
                        return Flow.Next;
                    }
                case MoveTaskStmt move:
                    MoveTask(move);
                    return Flow.Next;
                case ChangeStmt change:
                    Change(change);
                    return Flow.Next;
                case ConvertFileStmt convert:
                    Convert(convert);
                    return Flow.Next;
            }
            // This is reached only by a statement node that no case above matches.
            throw Error(statement, "непозната команда");
        }

        private Flow Loop(Node at, Block body)
        {
            // Each loop turn costs one step on top of the steps of its statements.
            Step(at);
            return ExecuteBlock(body);
        }

        private Flow ForEach(ForEachStmt each)
        {
            // ToList copies the items before the loop, so changes the body makes to the source
            // list do not change which items are visited. Null gives zero turns. A string yields
            // one-character texts; for example, „аб“ gives „а“ and then „б“. A record yields its
            // keys, not its values.
            object source = Evaluate(each.Source);
            List<object> items;
            if (source == null) items = new List<object>();
            else if (source is ScriptList) items = ((ScriptList)source).Items.ToList();
            else if (source is string) items = ((string)source).Select(x => (object)x.ToString()).ToList();
            else if (source is ScriptRecord) items = ((ScriptRecord)source).Keys.Select(x => (object)x).ToList();
            else throw Error(each.Source, "ЗА ВСЕКИ обхожда списък, таблица, текст или запис, а това е " + ValueOps.TypeName(source));
            foreach (object item in items)
            {
                // The loop variable goes through SetVariable, so inside a function it is local
                // unless it was declared global. It keeps the last value after the loop ends.
                SetVariable(each.Variable, item);
                Flow flow = Loop(each, each.Body);
                if (flow == Flow.Break) break;
                if (flow == Flow.Return) return flow;
            }
            return Flow.Next;
        }

        private Flow ForRange(ForRangeStmt range)
        {
            double from = Number(Evaluate(range.From), range.From, "началото");
            double to = Number(Evaluate(range.To), range.To, "краят");
            // Without СТЪПКА the step is 1. A zero step is rejected because the loop would never
            // reach the end.
            double step = range.Step == null ? 1 : Number(Evaluate(range.Step), range.Step, "стъпката");
            if (step == 0) throw Error(range.Step, "СТЪПКА 0 не стига до края");
            // Стойността се смята от началото, за да не се трупа грешката от събирането: 0,1 × 10 е 1.
            for (long turn = 0; ; turn++)
            {
                // The value is derived from the turn number, not by adding the step repeatedly.
                // For example, from 0 with step 0.1, the tenth turn computes 0 + 10 × 0.1 rather
                // than summing 0.1 ten times.
                double value = from + turn * step;
                // The end gets a tolerance that scales with its size, with a floor at 1, so a
                // value that lands just past the end through rounding still gets its turn. For
                // example, from 5 to 1 with step -2 gives 5, 3, 1 and stops at -1. When the start
                // is already past the end, there are no turns.
                double gap = ValueOps.Tolerance * Math.Max(1, Math.Abs(to));
                if (step > 0 ? value > to + gap : value < to - gap) break;
                SetVariable(range.Variable, value);
                Flow flow = Loop(range, range.Body);
                if (flow == Flow.Break) break;
                if (flow == Flow.Return) return flow;
            }
            return Flow.Next;
        }

        private Flow Switch(SwitchStmt choice)
        {
            // The tested value is evaluated once. The case expressions are evaluated lazily,
            // clause by clause.
            object value = Evaluate(choice.Value);
            foreach (CaseClause clause in choice.Cases)
            {
                bool hit = false;
                switch (clause.Kind)
                {
                    case CaseKind.Values:
                        // Any stops at the first equal value, so later values in the same clause
                        // are not evaluated once one matches.
                        hit = clause.Values.Any(x => ValueOps.AreEqual(value, Evaluate(x), true));
                        break;
                    case CaseKind.Compare:
                        // Compare also handles = and ≠, so a clause such as „= 5“ works the same
                        // as a comparison.
                        hit = Compare(clause.Operator, value, Evaluate(clause.Values[0]), clause);
                        break;
                    case CaseKind.Between:
                        hit = Between(value, Evaluate(clause.Low), Evaluate(clause.High), clause);
                        break;
                }
                // The first matching clause wins. The remaining clauses are neither tested nor
                // evaluated.
                if (hit) return ExecuteBlock(clause.Body);
            }
            return ExecuteBlock(choice.Else);
        }

        private Flow Try(TryStmt attempt)
        {
            // The container is captured before the body runs, so the handler writes where the
            // attempt began. Elements the body added before the error stay on the page.
            UiContainer container = _container;
            try
            {
                // Only ScriptRuntimeException is handled. Other exceptions, such as cancellation
                // or a stop, pass through this block.
                return ExecuteBlock(attempt.Body);
            }
            catch (ScriptRuntimeException exception)
            {
                _container = container;
                // Only the message text of the diagnostic is stored. The handler cannot see its
                // position.
                if (attempt.ErrorVariable != null) SetVariable(attempt.ErrorVariable, exception.Diagnostic.Message);
                return ExecuteBlock(attempt.Handler);
            }
        }

        private void Assign(AssignStmt assign)
        {
            // The right-hand side is evaluated before the target is looked at, so its errors come
            // first. For `x += 1`, GetVariable still fails if x was never set.
            object value = Evaluate(assign.Value);
            NameExpr name = assign.Target as NameExpr;
            if (name != null)
            {
                // For a name, += and -= reuse Arithmetic with the variable's current value. This
                // means "а" += 1 gives the text "а1", following the Add rules.
                if (assign.Operator != AssignOperator.Set) value = Arithmetic(assign.Operator == AssignOperator.Add ? BinaryOperator.Add : BinaryOperator.Subtract, GetVariable(name), value, assign);
                SetVariable(name.Name, value);
                return;
            }
            MemberExpr member = assign.Target as MemberExpr;
            if (member != null)
            {
                object target = Evaluate(member.Target);
                ScriptRecord record = target as ScriptRecord;
                if (record == null) throw Error(member.Target, "„." + member.Name + " =“ се пише на запис, а това е " + ValueOps.TypeName(target));
                // Rows read from tables are read-only. Only records built by the script can be
                // changed through `.name =`.
                if (record.IsReadOnly) throw Error(member, "редовете на таблиците са само за четене (в сметката се сменя с ПРОМЕНИ ред.ПОЛЕ = …)");
                if (assign.Operator != AssignOperator.Set) value = Arithmetic(assign.Operator == AssignOperator.Add ? BinaryOperator.Add : BinaryOperator.Subtract, record.Get(member.Name), value, assign);
                record.Set(member.Name, value);
                return;
            }
            // A target that is neither a name nor a member is treated as an index expression. Its
            // container and key are evaluated after the value.
            IndexExpr index = (IndexExpr)assign.Target;
            object container = Evaluate(index.Target);
            object key = Evaluate(index.Index);
            // The current element is read through Index before the write, so a compound assignment
            // to an index out of range fails with the index message.
            if (assign.Operator != AssignOperator.Set) value = Arithmetic(assign.Operator == AssignOperator.Add ? BinaryOperator.Add : BinaryOperator.Subtract, Index(container, key, index), value, assign);
            ScriptList list = container as ScriptList;
            if (list != null)
            {
                if (list.IsTable) throw Error(index, "таблиците са само за четене");
                // Position uses the same 1-based and negative rules as reading. Assignment never
                // appends; it only replaces an existing element.
                list.Items[Position(list.Count, key, index)] = value;
                return;
            }
            ScriptRecord keyed = container as ScriptRecord;
            if (keyed != null)
            {
                if (keyed.IsReadOnly) throw Error(index, "редовете на таблиците са само за четене");
                // The key is converted to text, so r[1] = x sets the field named "1".
                keyed.Set(ValueOps.ToText(key), value);
                return;
            }
            ScriptSheet sheet = container as ScriptSheet;
            if (sheet != null)
            {
                // On a sheet, the key is parsed as a cell range, and WriteCells receives the whole
                // range and the value.
                WriteCells(sheet, Range(key, index.Index), value, index);
                return;
            }
            throw Error(index.Target, "„[…] =“ се пише на списък, запис или лист, а това е " + ValueOps.TypeName(container));
        }

        // == Имена ==

        private object GetVariable(NameExpr name)
        {
            object value;
            // Locals shadow globals. At the top level, only globals are searched.
            if (_frame != null && _frame.Locals.TryGetValue(name.Name, out value)) return value;
            if (_globals.TryGetValue(name.Name, out value)) return value;
            // The suggestion is drawn from every name visible at this point, global and local.
            IEnumerable<string> known = _frame == null ? _globals.Keys : _globals.Keys.Concat(_frame.Locals.Keys);
            string closest = TextDistance.Closest(name.Name, known);
            throw Error(name, "„" + name.Name + "“ няма стойност - първо я присвоете" + (closest == null ? string.Empty : " (може би „" + closest + "“?)"));
        }

        private void SetVariable(string name, object value)
        {
            // Inside a function, writes stay local unless the name was listed in ГЛОБАЛНИ during
            // this call. At the top level, every write is global.
            if (_frame != null && !_frame.Globals.Contains(name)) _frame.Locals[name] = value;
            else _globals[name] = value;
        }

        private bool IsVariable(string name)
        {
            // IsVariable does not consult query aliases. It lets List tell a column name from a
            // real variable.
            return (_frame != null && _frame.Locals.ContainsKey(name)) || _globals.ContainsKey(name);
        }

        // == Изрази ==

        private object Evaluate(Expr expr)
        {
            switch (expr)
            {
                case LiteralExpr literal:
                    return literal.Value;
                case TextExpr text:
                    {
                        // A text with no interpolated parts has a precomputed constant and skips
                        // the builder.
                        string constant = text.ConstantValue;
                        if (constant != null) return constant;
                        StringBuilder sb = new StringBuilder();
                        foreach (TextSegment segment in text.Segments)
                        {
                            // Each segment is either literal text or an expression converted with
                            // ValueOps.ToText.
                            sb.Append(segment.Expression == null ? segment.Literal : ValueOps.ToText(Evaluate(segment.Expression)));
                            // The limit is checked only once the builder has grown past it.
                            // CheckText then throws, so an oversized text is not assembled to the
                            // end.
                            if (sb.Length > _options.MaxTextLength) CheckText(sb.ToString(), text);
                        }
                        return sb.ToString();
                    }
                case ListExpr list:
                    return List(list);
                case RecordExpr record:
                    {
                        ScriptRecord result = new ScriptRecord();
                        // Keys and Values are parallel. Values are evaluated in order, and a
                        // repeated key is passed to Set again with the later value.
                        for (int i = 0; i < record.Keys.Count; i++) result.Set(record.Keys[i], Evaluate(record.Values[i]));
                        return result;
                    }
                case NameExpr name:
                    {
                        object value;
                        // Query aliases come first, so ORDER BY can refer to an output column by
                        // its name even when a variable has the same name.
                        if (_aliases != null && _aliases.TryGet(name.Name, out value)) return value;
                        return GetVariable(name);
                    }
                case FieldExpr field:
                    return Field(field);
                case ColumnExpr column:
                    {
                        if (_row == null) throw Error(column, "колоната [" + column.Name + "] се чете в заявка (… ОТ таблица)");
                        object value;
                        // A missing column gives null rather than an error. Only the absence of a
                        // row is an error.
                        return _row.TryGetColumn(column.Name, out value) ? value : null;
                    }
                case TableExpr table:
                    return TableValue(table.Name, table);
                case MemoryExpr _:
                    // ПАМЕТ is the session's Memory record itself, so field assignments on it
                    // change the session memory.
                    return _env.Session.Memory;
                case MemberExpr member:
                    return Member(member);
                case IndexExpr index:
                    return Index(Evaluate(index.Target), Evaluate(index.Index), index);
                case CallExpr call:
                    // The parser decides whether a call is builtin. Builtins are in the Functions
                    // part, and user calls go through CallUser.
                    return call.IsBuiltin ? CallBuiltin(call) : CallUser(call);
                case KeywordExpr keyword:
                    return new ScriptKeyword(keyword.Word);
                case UnaryExpr unary:
                    {
                        object operand = Evaluate(unary.Operand);
                        // НЕ always returns a bool. Unary minus requires something that converts
                        // to a number, so "5" becomes -5 and a list is an error.
                        if (unary.Operator == UnaryOperator.Not) return !ValueOps.IsTruthy(operand);
                        return -Number(operand, unary.Operand, "„-“");
                    }
                case BinaryExpr binary:
                    return Binary(binary);
                case BetweenExpr between:
                    return Between(Evaluate(between.Value), Evaluate(between.Low), Evaluate(between.High), between);
                case AggregateExpr aggregate:
                    return Aggregate(aggregate);
                case SelectExpr select:
                    return Select(select);
                case DistinctExpr distinct:
                    return Distinct(distinct);
                case NetExpr net:
                    return Net(net);
                case RowRefExpr reference:
                    {
                        // Row references exist only when the environment supplies a resolver, as
                        // the quantity-estimate queries do.
                        if (_env.RowResolver == null) throw Error(reference, "РЕД „код“ се пише само в заявка от количествената сметка");
                        double value;
                        string error;
                        if (!_env.RowResolver.TryResolve(reference.Code, out value, out error))
                            throw Error(reference, error ?? "РЕД " + reference.Code + " няма количество");
                        return value;
                    }
                case WidgetExpr widget:
                    return Widget(widget);
            }
            throw Error(expr, "непознат израз");
        }

        private object List(ListExpr list)
        {
            // „[Ниво]“ в заявка е колоната на реда, когато редът я има или имената не са променливи.
            if (list.InRowContext && list.RawInner != null && _row != null)
            {
                object value;
                if (_row.TryGetColumn(list.RawInner, out value)) return value;
                // If the row lacks the column and every item is a plain name with no variable
                // behind it, this was meant as a missing column and gives null. Otherwise the
                // brackets build a real list.
                if (list.Items.All(x => x is NameExpr && !IsVariable(((NameExpr)x).Name))) return null;
            }
            ScriptList result = new ScriptList();
            foreach (Expr item in list.Items) result.Items.Add(Evaluate(item));
            return CheckSize(result, list);
        }

        private object Field(FieldExpr field)
        {
            object value;
            // Aliases come first here too, so ORDER BY can use output column names written as
            // fields.
            if (_aliases != null && _aliases.TryGet(field.Name, out value)) return value;
            if (_row == null)
                throw Error(field, "полето " + field.Name + " се чете в заявка (… ОТ таблица) или като ред.ПОЛЕ");
            if (_row.TryGet(field.Name, out value)) return value;
            // The error names the source table, or a generic owner, and suggests the closest
            // existing field.
            throw Error(field, Missing(_row, field.Name));
        }

        private static string Missing(ScriptRecord record, string name)
        {
            string closest = TextDistance.Closest(name, record.Keys);
            string owner = string.IsNullOrEmpty(record.SourceTable) ? "записът" : record.SourceTable;
            return owner + " няма поле „" + name + "“" + (closest == null ? string.Empty : " - може би „" + closest + "“?");
        }

        private object TableValue(string name, Node at)
        {
            if (_env.Tables == null) throw Error(at, "таблицата " + name + " не е достъпна тук");
            // The project table is served by GetProject, not by TryGetTable.
            if (name == TableCatalog.Project) return _env.Tables.GetProject();
            ScriptList table;
            string reason;
            // A successful lookup that returns a null table is treated as unavailable. The
            // provider's reason is used when it gives one.
            if (_env.Tables.TryGetTable(name, out table, out reason) && table != null) return table;
            throw Error(at, reason ?? "таблицата " + name + " не е достъпна тук");
        }

        private object Member(MemberExpr member)
        {
            object target = Evaluate(member.Target);
            ScriptRecord record = target as ScriptRecord;
            if (record == null)
                throw Error(member, (target == null ? "НИЩО" : ValueOps.TypeName(target)) + " няма поле „" + member.Name + "“");
            object value;
            // Bracketed column access on a record gives null for a missing column, while dotted
            // field access errors on a missing field.
            if (member.IsColumn) return record.TryGetColumn(member.Name, out value) ? value : null;
            if (record.TryGet(member.Name, out value)) return value;
            // Липсващо поле на ПАМЕТ е НИЩО.
            if (member.Target is MemoryExpr) return null;
            throw Error(member, Missing(record, member.Name));
        }

        private object Index(object container, object key, IndexExpr at)
        {
            ScriptList list = container as ScriptList;
            // Position validates and converts the 1-based key. A list lookup either returns an
            // element or throws; it never returns null for a bad index.
            if (list != null) return list.Items[Position(list.Count, key, at)];
            ScriptRecord record = container as ScriptRecord;
            if (record != null)
            {
                object value;
                // A record index tries the field first and then the column, and gives null if
                // neither exists, unlike dotted access. The key is used as text, so r[2] looks up
                // "2".
                return record.TryGet(ValueOps.ToText(key), out value) || record.TryGetColumn(ValueOps.ToText(key), out value) ? value : null;
            }
            string text = container as string;
            // A text index returns a one-character text. The bounds rules match those of lists.
            if (text != null) return text[Position(text.Length, key, at)].ToString();
            ScriptSheet sheet = container as ScriptSheet;
            if (sheet != null)
            {
                CellRange range = Range(key, at.Index);
                // Only the top-left cell of the parsed range is read. If there is no cell, the
                // result is null; otherwise it is the cell's Shown value.
                ScriptCell cell = sheet.GetCell(range.Top, range.Left);
                return cell == null ? null : cell.Shown;
            }
            throw Error(at.Target, "„[…]“ се пише след списък, запис, текст или лист, а това е " + ValueOps.TypeName(container));
        }

        // Индексите са от 1, отрицателните - от края (-1 е последният).
        private int Position(int count, object key, IndexExpr at)
        {
            // The key must be numeric and whole; 2.5 is rejected. Positive keys count from 1 and
            // negative keys from the end. With count 5: 1 → 0, 5 → 4, -1 → 4, -5 → 0. The keys 0,
            // 6 and -6 fall outside and throw.
            double number = Number(key, at.Index, "индексът");
            if (number != Math.Floor(number)) throw Error(at.Index, "индексът е цяло число");
            int position = number < 0 ? count + (int)number : (int)number - 1;
            if (number == 0 || position < 0 || position >= count)
                throw Error(at.Index, string.Format(ValueOps.Culture, "индекс {0} е извън списъка ({1} елемента; първият е 1, последният -1)", ValueOps.FormatNumber(number), count));
            return position;
        }

        private object Binary(BinaryExpr binary)
        {
            // И и ИЛИ смятат само колкото трябва и връщат операнда.
            if (binary.Operator == BinaryOperator.And)
            {
                // The right side is evaluated only when the left is truthy. The result is one of
                // the operands, not a converted bool.
                object left = Evaluate(binary.Left);
                return ValueOps.IsTruthy(left) ? Evaluate(binary.Right) : left;
            }
            if (binary.Operator == BinaryOperator.Or)
            {
                // The right side is evaluated only when the left is falsy, so a fallback such as x
                // ИЛИ "няма" returns x when x is truthy.
                object left = Evaluate(binary.Left);
                return ValueOps.IsTruthy(left) ? left : Evaluate(binary.Right);
            }
            object l = Evaluate(binary.Left);
            object r = Evaluate(binary.Right);
            switch (binary.Operator)
            {
                case BinaryOperator.Concat:
                    // & converts both sides to text, including null, so it never fails on a
                    // missing value. Only the length limit applies.
                    return CheckText(ValueOps.ToText(l) + ValueOps.ToText(r), binary);
                case BinaryOperator.Equal:
                    return ValueOps.AreEqual(l, r, true);
                case BinaryOperator.NotEqual:
                    return !ValueOps.AreEqual(l, r, true);
                case BinaryOperator.Less:
                case BinaryOperator.LessOrEqual:
                case BinaryOperator.Greater:
                case BinaryOperator.GreaterOrEqual:
                    return Compare(binary.Operator, l, r, binary);
                case BinaryOperator.In:
                    // For В the operands are swapped, so "a" В list asks whether list contains
                    // "a".
                    return ValueOps.Contains(r, l);
                case BinaryOperator.Contains:
                    return ValueOps.Contains(l, r);
                case BinaryOperator.StartsWith:
                    return ValueOps.StartsWith(l, r);
                default:
                    // All remaining operators are arithmetic, and the arithmetic operators that
                    // are not listed fall to the ^ branch.
                    return Arithmetic(binary.Operator, l, r, binary);
            }
        }

        private bool Compare(BinaryOperator op, object left, object right, Node at)
        {
            // Equality is handled here too, so Switch can pass = and ≠ from a case clause. Both
            // paths call AreEqual with the same flag as Binary.
            if (op == BinaryOperator.Equal) return ValueOps.AreEqual(left, right, true);
            if (op == BinaryOperator.NotEqual) return !ValueOps.AreEqual(left, right, true);
            int result;
            string error;
            // Values that cannot be ordered produce an error carrying ValueOps' message, at the
            // node given by the caller.
            if (!ValueOps.TryCompare(left, right, out result, out error)) throw Error(at, error);
            switch (op)
            {
                case BinaryOperator.Less: return result < 0;
                case BinaryOperator.LessOrEqual: return result <= 0;
                case BinaryOperator.Greater: return result > 0;
                default: return result >= 0;
            }
        }

        private bool Between(object value, object low, object high, Node at)
        {
            // Both bounds are inclusive. The value is compared with the low bound first, so a
            // failing low comparison throws before the high bound is tried.
            return Compare(BinaryOperator.GreaterOrEqual, value, low, at) && Compare(BinaryOperator.LessOrEqual, value, high, at);
        }

        private static string Symbol(BinaryOperator op)
        {
            switch (op)
            {
                case BinaryOperator.Add: return "+";
                case BinaryOperator.Subtract: return "-";
                case BinaryOperator.Multiply: return "*";
                case BinaryOperator.Divide: return "/";
                case BinaryOperator.Modulo: return "%";
                // The ^ symbol is the fallback, because Arithmetic sends every operator that is
                // not listed to Math.Pow.
                default: return "^";
            }
        }

        private object Arithmetic(BinaryOperator op, object left, object right, Node at)
        {
            // Every arithmetic operator rejects null on either side, including += on a variable
            // that holds null.
            if (left == null || right == null)
                throw Error(at, "„" + Symbol(op) + "“ с НИЩО - стойността липсва (НИЩО & x дава текста на x)");
            if (op == BinaryOperator.Add)
            {
                // Текст + текст слепва; число + текст слепва, освен ако текстът е число.
                if (left is string && right is string) return CheckText((string)left + (string)right, at);
                double number;
                if (left is string && right is double && !ValueOps.TryToNumber(left, out number)) return CheckText((string)left + ValueOps.ToText(right), at);
                if (left is double && right is string && !ValueOps.TryToNumber(right, out number)) return CheckText(ValueOps.ToText(left) + (string)right, at);
                if (left is ScriptList && right is ScriptList)
                    return CheckSize(new ScriptList(((ScriptList)left).Items.Concat(((ScriptList)right).Items)), at);
                // A date plus a number adds that many days, fractions included, in either order.
                if (left is ScriptDate && right is double) return new ScriptDate(((ScriptDate)left).Value.AddDays((double)right));
                if (left is double && right is ScriptDate) return new ScriptDate(((ScriptDate)right).Value.AddDays((double)left));
            }
            if (op == BinaryOperator.Subtract)
            {
                // A date minus a date gives the difference in days as a number. A date minus a
                // number moves back. A number minus a date falls through and fails in Number.
                if (left is ScriptDate && right is ScriptDate) return (((ScriptDate)left).Value - ((ScriptDate)right).Value).TotalDays;
                if (left is ScriptDate && right is double) return new ScriptDate(((ScriptDate)left).Value.AddDays(-(double)right));
            }
            string what = "„" + Symbol(op) + "“";
            // Both operands must convert to numbers. The error message names the operator symbol.
            double a = Number(left, at, what);
            double b = Number(right, at, what);
            switch (op)
            {
                case BinaryOperator.Add: return a + b;
                case BinaryOperator.Subtract: return a - b;
                case BinaryOperator.Multiply: return a * b;
                case BinaryOperator.Divide:
                    // Division by zero is an error rather than infinity.
                    if (b == 0) throw Error(at, "деление на нула");
                    return a / b;
                case BinaryOperator.Modulo:
                    if (b == 0) throw Error(at, "остатък при деление на нула");
                    // The remainder uses the floor of the quotient, so it takes the sign of the
                    // divisor: -7 % 3 = -7 - 3 × floor(-2.33…) = -7 - 3 × (-3) = 2, and 7 % -3 =
                    // -2.
                    return a - b * Math.Floor(a / b);
                default:
                    return Math.Pow(a, b);
            }
        }

        private double Number(object value, Node at, string what)
        {
            double number;
            // The conversion rules come from ValueOps. The message tells a non-numeric text apart
            // from a value of the wrong type.
            if (ValueOps.TryToNumber(value, out number)) return number;
            throw Error(at, what + " иска число, а " + (value is string ? "текстът „" + value + "“ не е число" : "стойността е " + ValueOps.TypeName(value)));
        }

        // == Функции на потребителя ==

        private object CallUser(CallExpr call)
        {
            FunctionDecl function;
            // An unknown name fails with the closest declared function name as a hint. When two
            // functions share a name, the first one declared is the one registered.
            if (!_functions.TryGetValue(call.Name, out function))
            {
                string closest = TextDistance.Closest(call.Name, _functions.Keys);
                throw Error(call, "няма функция „" + call.Name + "“" + (closest == null ? string.Empty : " - може би „" + closest + "“?"));
            }
            // Too many arguments is an error. Too few is allowed when the missing parameters have
            // defaults.
            if (call.Arguments.Count > function.Parameters.Count)
                throw Error(call, "„" + call.Name + "“ приема най-много " + function.Parameters.Count + " аргумента");
            // Arguments are evaluated in the caller's frame, before the depth check and the frame
            // switch.
            List<object> arguments = call.Arguments.Select(Evaluate).ToList();
            // The depth is checked before entering, so at most MaxDepth user calls can be active
            // at once.
            if (_depth >= _options.MaxDepth)
                throw Limit(call, "твърде дълбоки извиквания на функции (над " + _options.MaxDepth + ") - безкрайна рекурсия?");
            Frame saved = _frame;
            // _flowStatement is saved so that a Break or Continue escaping the callee does not
            // overwrite what the caller's outside-loop error would report.
            Stmt savedFlow = _flowStatement;
            Frame frame = new Frame();
            _frame = frame;
            _depth++;
            try
            {
                for (int i = 0; i < function.Parameters.Count; i++)
                {
                    Parameter parameter = function.Parameters[i];
                    if (i < arguments.Count) frame.Locals[parameter.Name] = arguments[i];
                    else if (parameter.Default != null) frame.Locals[parameter.Name] = Evaluate(parameter.Default);
                    else throw Error(call, "„" + call.Name + "“ иска и аргумента „" + parameter.Name + "“");
                }
                Flow flow = ExecuteBlock(function.Body);
                // A Break or Continue that leaves the function body had no loop inside the
                // function and is an error, not a signal to the caller's loop.
                if (flow == Flow.Break || flow == Flow.Continue) throw OutsideLoop();
                // A body that ends without ВЪРНИ returns null. _returnValue is cleared so a stale
                // value cannot leak into a later call.
                object value = flow == Flow.Return ? _returnValue : null;
                _returnValue = null;
                return value;
            }
            finally
            {
                // The finally block restores the caller's frame and counters even when the body
                // throws, so a caught error leaves the interpreter consistent.
                _frame = saved;
                _flowStatement = savedFlow;
                _depth--;
            }
        }

        // == Заявки ==

        // Редовете на източника, минали филтъра на средата и КЪДЕТО; хванатите се запомнят.
        private List<ScriptRecord> QueryRows(QuerySource source, Expr where, Node at)
        {
            List<object> items;
            if (source.IsSubjectShortcut)
            {
                // The subject shortcut evaluates each subject to text and keeps the rows of the
                // markups table whose ПРЕДМЕТ equals any of them.
                List<string> subjects = source.Subjects.Select(x => ValueOps.ToText(Evaluate(x))).ToList();
                ScriptList markups = (ScriptList)TableValue(TableCatalog.Markups, at);
                // Items that are not records are dropped here silently. The general source path
                // below reports them as an error.
                items = markups.Items.Where(x =>
                {
                    ScriptRecord record = x as ScriptRecord;
                    return record != null && subjects.Any(s => ValueOps.AreEqual(record.Get("ПРЕДМЕТ"), s, true));
                }).ToList();
            }
            else
            {
                object value = Evaluate(source.Table);
                // A single record as the source is treated as a one-row table. A list is iterated
                // directly.
                if (value is ScriptList) items = ((ScriptList)value).Items;
                else if (value is ScriptRecord) items = new List<object> { value };
                else throw Error(source.Table, "след ОТ стои таблица или списък от записи, а това е " + ValueOps.TypeName(value));
            }
            List<ScriptRecord> rows = new List<ScriptRecord>();
            ScriptRecord savedRow = _row;
            List<ScriptRecord> savedGroup = _group;
            ScriptRecord savedAliases = _aliases;
            try
            {
                _group = null;
                _aliases = null;
                foreach (object item in items)
                {
                    // Every source item costs a step, including the ones the filters drop, so a
                    // large table cannot run through a query uncounted.
                    Step(at);
                    ScriptRecord record = item as ScriptRecord;
                    if (record == null) throw Error(at, "заявката обхожда записи, а в източника има " + ValueOps.TypeName(item));
                    // The environment's filter runs before WHERE. A row it rejects is neither
                    // captured nor has WHERE evaluated on it.
                    if (_env.RowFilter != null && !_env.RowFilter(record)) continue;
                    if (where != null)
                    {
                        // The row is bound only when there is a WHERE, and the saved row is
                        // restored in finally, so the WHERE expression sees the candidate row and
                        // not an outer query's row.
                        _row = record;
                        if (!ValueOps.IsTruthy(Evaluate(where))) continue;
                    }
                    // Every row that passes is captured as well as returned, so the environment
                    // learns which rows this query used.
                    if (_env.CapturedRows != null) _env.CapturedRows.Add(record);
                    rows.Add(record);
                }
            }
            finally
            {
                _row = savedRow;
                _group = savedGroup;
                _aliases = savedAliases;
            }
            return rows;
        }

        private static string KindWord(AggregateKind kind)
        {
            switch (kind)
            {
                case AggregateKind.Sum: return "СУМА";
                case AggregateKind.Count: return "БРОЙ";
                case AggregateKind.Average: return "СРЕДНО";
                case AggregateKind.Min: return "НАЙ-МАЛКО";
                default: return "НАЙ-МНОГО";
            }
        }

        private object Aggregate(AggregateExpr aggregate)
        {
            List<ScriptRecord> rows;
            if (aggregate.IsGroupAggregate)
            {
                // An aggregate without ОТ is allowed only while a grouped ВЗЕМИ has set _group,
                // and it reads that group's rows.
                if (_group == null) throw Error(aggregate, KindWord(aggregate.Kind) + " без ОТ е само в ВЗЕМИ (върху групата)");
                rows = _group;
            }
            else
            {
                rows = QueryRows(aggregate.Source, aggregate.Where, aggregate);
            }
            // БРОЙ without an expression counts rows. With an expression, it counts only the rows
            // where the expression is not null.
            if (aggregate.Kind == AggregateKind.Count && aggregate.Head == null) return (double)rows.Count;
            List<object> values = new List<object>();
            ScriptRecord savedRow = _row;
            List<ScriptRecord> savedGroup = _group;
            try
            {
                _group = null;
                foreach (ScriptRecord row in rows)
                {
                    _row = row;
                    // The expression is evaluated per row with the group cleared, so a nested
                    // group aggregate inside it fails instead of reading the outer group.
                    object value = Evaluate(aggregate.Head);
                    // Null values are skipped by every aggregate. For example, the values 2, null,
                    // 4 give СУМА 6, БРОЙ 2 and СРЕДНО 3.
                    if (value != null) values.Add(value);
                }
            }
            finally
            {
                _row = savedRow;
                _group = savedGroup;
            }
            return Reduce(aggregate.Kind, values, aggregate);
        }

        private object Reduce(AggregateKind kind, List<object> values, Node at)
        {
            switch (kind)
            {
                case AggregateKind.Count:
                    return (double)values.Count;
                case AggregateKind.Sum:
                case AggregateKind.Average:
                    {
                        double sum = 0;
                        foreach (object value in values) sum += Number(value, at, KindWord(kind));
                        if (kind == AggregateKind.Sum) return sum;
                        // With no values, СУМА is 0 but СРЕДНО is null, so an empty set is not
                        // averaged as zero.
                        return values.Count == 0 ? null : (object)(sum / values.Count);
                    }
                default:
                    {
                        object best = null;
                        foreach (object value in values)
                        {
                            // For НАЙ-МАЛКО and НАЙ-МНОГО, the first value is the seed. A later
                            // value replaces it only when strictly smaller or larger, so on ties
                            // the earliest wins. With no values the result is null.
                            if (best == null) { best = value; continue; }
                            int order;
                            string error;
                            if (!ValueOps.TryCompare(value, best, out order, out error)) throw Error(at, error);
                            if (kind == AggregateKind.Min ? order < 0 : order > 0) best = value;
                        }
                        return best;
                    }
            }
        }

        // Групиращ ключ: равните по ValueOps стойности (текст без значение на главните букви) са една група.
        private static string GroupKey(object value)
        {
            // Null gets a key of its own that no prefixed number or text key produces.
            if (value == null) return "\u0000";
            // Numbers and texts get different prefixes, so the number 5 and the text "5" form
            // separate groups.
            if (value is double) return "ч" + ValueOps.FormatNumber((double)value);
            // Texts are trimmed and upper-cased, so " абв" and "АБВ" fall into one group.
            if (value is string) return "т" + ((string)value).Trim().ToUpper(ValueOps.Culture);
            return ValueOps.TypeName(value) + ":" + ValueOps.ToText(value);
        }

        private static bool HasGroupAggregate(Expr expr)
        {
            // The search does not enter nested ВЗЕМИ or РАЗЛИЧНИ queries, so their aggregates do
            // not make the outer query grouped.
            if (expr == null || expr is SelectExpr || expr is DistinctExpr) return false;
            AggregateExpr aggregate = expr as AggregateExpr;
            if (aggregate != null) return aggregate.IsGroupAggregate;
            // Any other expression is grouped if any child contains a group aggregate. For
            // example, СУМА [Цена] * 2 still counts.
            return expr.GetChildren().Any(HasGroupAggregate);
        }

        // Името на колона без КАТО: написаният израз.
        private string ColumnName(Expr expr, int position)
        {
            if (expr is FieldExpr) return ((FieldExpr)expr).Name;
            if (expr is ColumnExpr) return ((ColumnExpr)expr).Name;
            if (expr is MemberExpr) return ((MemberExpr)expr).Name;
            if (expr is NameExpr) return ((NameExpr)expr).Name;
            if (expr is ListExpr && ((ListExpr)expr).RawInner != null) return ((ListExpr)expr).RawInner;
            // Any other expression is named by its source text. For example, a projection written
            // as „Цена * 2“ gets that column name.
            if (_source != null && expr.Length > 0) return _source.Substring(expr.Offset, expr.Length).Trim();
            AggregateExpr aggregate = expr as AggregateExpr;
            // Without source text, an aggregate is named by its keyword followed by the name of
            // its expression.
            if (aggregate != null) return aggregate.Head == null ? KindWord(aggregate.Kind) : KindWord(aggregate.Kind) + " " + ColumnName(aggregate.Head, position);
            return "Колона " + position.ToString(CultureInfo.InvariantCulture);
        }

        private object Select(SelectExpr select)
        {
            List<ScriptRecord> rows = QueryRows(select.Source, select.Where, select);
            List<string> names = new List<string>();
            foreach (Projection projection in select.Projections)
            {
                // Names are resolved before any rows are projected. A repeated name gets a numeric
                // suffix: „Цена“, „Цена 2“, „Цена 3“.
                string name = projection.Alias ?? ColumnName(projection.Expression, names.Count + 1);
                string unique = name;
                for (int n = 2; names.Contains(unique); n++) unique = name + " " + n.ToString(CultureInfo.InvariantCulture);
                names.Add(unique);
            }
            // Всеки изходен ред помни реда или групата си - подреждането ги чете.
            List<ScriptRecord> outputs = new List<ScriptRecord>();
            List<ScriptRecord> firsts = new List<ScriptRecord>();
            List<List<ScriptRecord>> groups = new List<List<ScriptRecord>>();
            // A query is grouped when it has ГРУПИРАЙ or any projection uses a group aggregate. In
            // the second case all rows form a single group.
            bool grouped = select.GroupBy.Count > 0 || select.Projections.Any(x => HasGroupAggregate(x.Expression));
            ScriptRecord savedRow = _row;
            List<ScriptRecord> savedGroup = _group;
            ScriptRecord savedAliases = _aliases;
            try
            {
                _aliases = null;
                if (grouped)
                {
                    Dictionary<string, List<ScriptRecord>> byKey = new Dictionary<string, List<ScriptRecord>>(StringComparer.Ordinal);
                    // Without ГРУПИРАЙ there is exactly one group. It may be empty, and then its
                    // projections see no row.
                    if (select.GroupBy.Count == 0) groups.Add(rows);
                    else
                    {
                        _group = null;
                        foreach (ScriptRecord row in rows)
                        {
                            _row = row;
                            // Keys from several grouping expressions are joined with a separator
                            // character, so the combination of values decides the group.
                            string key = string.Join("\u0001", select.GroupBy.Select(x => GroupKey(Evaluate(x))));
                            List<ScriptRecord> members;
                            if (!byKey.TryGetValue(key, out members))
                            {
                                members = new List<ScriptRecord>();
                                byKey.Add(key, members);
                                // Groups are kept in the order their first row appears, not in key
                                // order.
                                groups.Add(members);
                            }
                            members.Add(row);
                        }
                    }
                    foreach (List<ScriptRecord> group in groups)
                    {
                        Step(select);
                        // Plain fields in a grouped projection read the group's first row, while
                        // group aggregates read the whole group through _group.
                        _row = group.Count > 0 ? group[0] : null;
                        _group = group;
                        ScriptRecord output = new ScriptRecord();
                        // Grouped output rows get no Source or table, so actions that need a table
                        // row cannot use them.
                        for (int i = 0; i < names.Count; i++) output.Set(names[i], Evaluate(select.Projections[i].Expression));
                        outputs.Add(output);
                        firsts.Add(_row);
                    }
                }
                else
                {
                    _group = null;
                    foreach (ScriptRecord row in rows)
                    {
                        Step(select);
                        _row = row;
                        // Ungrouped output rows carry over the source row's identity, so ПОКАЖИ
                        // and ПРОМЕНИ still work on the projected rows.
                        ScriptRecord output = new ScriptRecord { Source = row.Source, SourceTable = row.SourceTable, Item = row.Item, FromFile = row.FromFile };
                        for (int i = 0; i < names.Count; i++) output.Set(names[i], Evaluate(select.Projections[i].Expression));
                        outputs.Add(output);
                        firsts.Add(row);
                        // A null group keeps groups parallel to outputs and firsts, so sorting can
                        // index all three by position.
                        groups.Add(null);
                    }
                }
                if (select.OrderBy.Count > 0)
                {
                    List<object[]> keys = new List<object[]>();
                    for (int i = 0; i < outputs.Count; i++)
                    {
                        _row = firsts[i];
                        _group = groups[i];
                        // Each sort key is evaluated once per output row, with its original row,
                        // its group, and the output record as aliases. This lets ORDER BY refer to
                        // source fields and to output column names.
                        _aliases = outputs[i];
                        keys.Add(select.OrderBy.Select(x => Evaluate(x.Expression)).ToArray());
                    }
                    List<int> order = Enumerable.Range(0, outputs.Count).ToList();
                    // Enumerable.OrderBy is stable, so rows with equal keys keep their query
                    // order. Keys are compared left to right, and НИЗХОДЯЩО flips only its own
                    // key.
                    order = order.OrderBy(x => x, Comparer<int>.Create((a, b) =>
                    {
                        for (int k = 0; k < select.OrderBy.Count; k++)
                        {
                            int c = ValueOps.CompareForSort(keys[a][k], keys[b][k]);
                            if (c != 0) return select.OrderBy[k].Descending ? -c : c;
                        }
                        return 0;
                    })).ToList();
                    // The output records are reordered by the sorted indices. firsts and groups
                    // are not needed after this point.
                    outputs = order.Select(x => outputs[x]).ToList();
                }
            }
            finally
            {
                _row = savedRow;
                _group = savedGroup;
                _aliases = savedAliases;
            }
            // ПЪРВИТЕ is applied after sorting. Its value is floored: 2.7 keeps 2 rows, 0 keeps
            // none, and a number at or above the row count keeps all.
            if (select.Take != null)
            {
                double take = Number(Evaluate(select.Take), select.Take, "ПЪРВИТЕ");
                if (take < 0) throw Error(select.Take, "ПЪРВИТЕ е брой - 0 или повече");
                if (take < outputs.Count) outputs = outputs.Take((int)Math.Floor(take)).ToList();
            }
            // The result carries the column names, which marks it as a table for the page and for
            // export.
            ScriptList result = new ScriptList(outputs.Cast<object>()) { Columns = names };
            return CheckSize(result, select);
        }

        private object Distinct(DistinctExpr distinct)
        {
            List<ScriptRecord> rows = QueryRows(distinct.Source, distinct.Where, distinct);
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            List<object> values = new List<object>();
            ScriptRecord savedRow = _row;
            try
            {
                foreach (ScriptRecord row in rows)
                {
                    _row = row;
                    object value = Evaluate(distinct.Field);
                    // Null and blank texts are not listed as distinct values.
                    if (value == null || (value is string && ((string)value).Trim().Length == 0)) continue;
                    // Uniqueness uses the grouping key, so values differing only in case or
                    // surrounding spaces count once. The first value seen is the one kept.
                    if (seen.Add(GroupKey(value))) values.Add(value);
                }
            }
            finally
            {
                _row = savedRow;
            }
            // The distinct values are returned in natural order, not in the order they were met.
            return new ScriptList(ValueOps.SortNatural(values));
        }

        // НЕТО „Предмет“: количеството на предмета без отворите „Предмет — отвори“.
        private object Net(NetExpr net)
        {
            // The subject is converted to text and trimmed before any markup is compared against
            // it.
            string subject = ValueOps.ToText(Evaluate(net.Subject)).Trim();
            ScriptList markups = (ScriptList)TableValue(TableCatalog.Markups, net);
            double total = 0;
            foreach (object item in markups.Items)
            {
                // Every markup costs a step, including the ones that do not match.
                Step(net);
                ScriptRecord record = item as ScriptRecord;
                if (record == null) continue;
                string name = ValueOps.ToText(record.Get("ПРЕДМЕТ")).Trim();
                double sign;
                // A markup named exactly like the subject adds its quantity. One named like the
                // subject followed by „отвори“, with spaces and dashes stripped between them,
                // subtracts. For example, „Стена“ 100 and „Стена — отвори“ 12 give 88.
                if (ValueOps.AreEqual(name, subject, true)) sign = 1;
                else if (name.EndsWith("отвори", StringComparison.CurrentCultureIgnoreCase)
                    && ValueOps.AreEqual(name.Substring(0, name.Length - "отвори".Length).TrimEnd(' ', '—', '–', '-'), subject, true)) sign = -1;
                else continue;
                // The environment filter is applied only after the name matched. Matching rows
                // that pass it are captured like query rows.
                if (_env.RowFilter != null && !_env.RowFilter(record)) continue;
                if (_env.CapturedRows != null) _env.CapturedRows.Add(record);
                object quantity = record.Get("КОЛИЧЕСТВО");
                // A missing quantity is skipped. A non-numeric one is an error at the НЕТО
                // expression.
                if (quantity != null) total += sign * Number(quantity, net, "НЕТО");
            }
            return total;
        }

        // == Страницата ==

        private void Add(UiElement element, Node at)
        {
            // Every element is stamped with the source line of the node that produced it and
            // appended to the current container.
            element.Line = at.Line;
            _container.Add(element);
        }

        private Flow Inside(UiContainer container, Node at, Block body)
        {
            // The container is attached to its parent before the body runs, so it stays on the
            // page even when the body fails.
            Add(container, at);
            UiContainer saved = _container;
            _container = container;
            try
            {
                return ExecuteBlock(body);
            }
            finally
            {
                // The finally block restores the parent container on every exit, including Break,
                // Return and errors.
                _container = saved;
            }
        }

        private Flow Tabs(TabsStmt tabs)
        {
            UiTabs element = new UiTabs();
            Add(element, tabs);
            UiContainer saved = _container;
            try
            {
                for (int i = 0; i < tabs.Titles.Count; i++)
                {
                    // Each tab is added to the tabs element, and then its body writes into that
                    // tab. The current container is switched back to the tabs element before each
                    // title.
                    _container = element;
                    UiTab tab = new UiTab { Title = ValueOps.ToText(Evaluate(tabs.Titles[i])) };
                    Add(tab, tabs.Titles[i]);
                    _container = tab;
                    Flow flow = ExecuteBlock(tabs.Bodies[i]);
                    // Break, Continue or Return from a tab body stops the remaining tabs, which
                    // are then never created.
                    if (flow != Flow.Next) return flow;
                }
                return Flow.Next;
            }
            finally
            {
                _container = saved;
            }
        }

        // ПИШИ: текст или число - абзац; списък - с точки; запис - „име: стойност“; таблица - като ТАБЛИЦА.
        private void WriteElement(TextElementStmt statement)
        {
            object value = Evaluate(statement.Value);
            if (statement.Kind != TextElementKind.Write)
            {
                // Titles and headings always show the value as text.
                Add(new UiText { Kind = statement.Kind == TextElementKind.Title ? UiTextKind.Heading : UiTextKind.SectionHeading, Text = ValueOps.ToText(value) }, statement);
                return;
            }
            ScriptList list = value as ScriptList;
            ScriptRecord record = value as ScriptRecord;
            // A table value is rendered exactly as ТАБЛИЦА would render it.
            if (list != null && list.IsTable)
            {
                Add(Table(list, statement), statement);
            }
            else if (list != null)
            {
                UiBulletList bullets = new UiBulletList();
                // Each list item becomes one bullet through ToText, including nested lists and
                // records.
                bullets.Items.AddRange(list.Items.Select(ValueOps.ToText));
                Add(bullets, statement);
            }
            else if (record != null)
            {
                UiKeyValues pairs = new UiKeyValues();
                // A record becomes parallel key and text-value lists in the record's key order.
                foreach (string key in record.Keys)
                {
                    pairs.Keys.Add(key);
                    pairs.Values.Add(ValueOps.ToText(record.Get(key)));
                }
                Add(pairs, statement);
            }
            else
            {
                Add(new UiText { Kind = UiTextKind.Paragraph, Text = ValueOps.ToText(value) }, statement);
            }
        }

        // ПОКАЗАТЕЛ: до 2 знака, с разделител на хилядите.
        private void Metric(MetricStmt metric)
        {
            object value = Evaluate(metric.Value);
            UiMetric element = new UiMetric
            {
                Label = ValueOps.ToText(Evaluate(metric.Label)),
                Unit = metric.Unit == null ? null : ValueOps.ToText(Evaluate(metric.Unit))
            };
            if (value is double)
            {
                // Only numbers keep the raw value in Number. Their shown text has at most two
                // decimals and a group separator from ValueOps.Culture, so 1234.567 shows as
                // 1234.57 with the thousands separated.
                element.Number = (double)value;
                element.ValueText = ((double)value).ToString("#,##0.##", ValueOps.Culture);
            }
            else
            {
                element.ValueText = ValueOps.ToText(value);
            }
            Add(element, metric);
        }

        private static object Cell(object value)
        {
            // Cells keep only the plain value types. Anything else, such as a list or a record, is
            // stored as its text.
            return value == null || value is double || value is string || value is bool || value is ScriptDate ? value : ValueOps.ToText(value);
        }

        // Таблицата за страницата и за износа.
        private UiTable Table(object value, Node at)
        {
            UiTable table = new UiTable();
            ScriptList list = value as ScriptList;
            // A single record becomes a one-row table.
            if (value is ScriptRecord) list = new ScriptList(new[] { value });
            if (list == null) throw Error(at, "ТАБЛИЦА иска таблица, списък или запис, а това е " + ValueOps.TypeName(value));
            if (list.IsTable)
            {
                // A table keeps its declared columns in their order.
                table.Columns.AddRange(list.Columns);
            }
            else if (list.Items.Count > 0 && list.Items.All(x => x is ScriptRecord))
            {
                // For a list of records, the columns are the union of all keys in first-seen
                // order, so records with different fields share one table.
                foreach (ScriptRecord record in list.Items)
                    foreach (string key in record.Keys)
                        if (!table.Columns.Contains(key)) table.Columns.Add(key);
            }
            else
            {
                // For other lists, the width is that of the longest inner list, with an empty list
                // counting as width 1. Inner lists give the columns "1" to width. A list of plain
                // values gives one value column.
                int width = list.Items.Select(x => x is ScriptList ? ((ScriptList)x).Count : 1).DefaultIfEmpty(1).Max();
                if (list.Items.Any(x => x is ScriptList))
                    for (int i = 1; i <= width; i++) table.Columns.Add(i.ToString(CultureInfo.InvariantCulture));
                else
                    table.Columns.Add("Стойност");
            }
            foreach (object item in list.Items)
            {
                ScriptRecord record = item as ScriptRecord;
                ScriptList inner = item as ScriptList;
                object[] cells = new object[table.Columns.Count];
                for (int i = 0; i < cells.Length; i++)
                {
                    object cell = null;
                    if (record != null)
                    {
                        // Each record cell is tried as a field first and then as a column. A
                        // missing one stays null.
                        if (!record.TryGet(table.Columns[i], out cell)) record.TryGetColumn(table.Columns[i], out cell);
                    }
                    else if (inner != null) cell = i < inner.Count ? inner.Items[i] : null;
                    else cell = i == 0 ? item : null;
                    cells[i] = Cell(cell);
                }
                table.Rows.Add(cells);
                // Sources runs parallel to Rows, so each table row can be traced back to its
                // origin. Non-record rows get null.
                table.Sources.Add(record == null ? null : record.Source);
                // The table takes its source table from the first record only.
                if (table.SourceTable == null && record != null) table.SourceTable = record.SourceTable;
            }
            return table;
        }

        private void Svg(SvgStmt svg)
        {
            string text = ValueOps.ToText(Evaluate(svg.Value));
            try
            {
                // A parse failure of the SVG text is turned into a script error at this statement,
                // with the parser's message.
                Add(new UiSvg { Image = SvgImage.Parse(text) }, svg);
            }
            catch (FormatException exception)
            {
                throw Error(svg, "SVG: " + exception.Message);
            }
        }

        private void Chart(ChartStmt chart)
        {
            object value = Evaluate(chart.Table);
            ScriptList list = value as ScriptList;
            if (list == null) throw Error(chart.Table, "ГРАФИКА иска таблица, а това е " + ValueOps.TypeName(value));
            string axis = ValueOps.ToText(Evaluate(chart.Axis));
            string column = ValueOps.ToText(Evaluate(chart.Value));
            UiChart element = new UiChart { Kind = chart.Kind, AxisTitle = axis, ValueTitle = column };
            foreach (object item in list.Items)
            {
                ScriptRecord record = item as ScriptRecord;
                if (record == null) throw Error(chart.Table, "ГРАФИКА иска таблица (записи), а в нея има " + ValueOps.TypeName(item));
                object label;
                object number;
                // Axis and value are column names given as text. Each is looked up as a field and
                // then as a column, and a row missing either one is an error with a suggestion.
                if (!record.TryGet(axis, out label) && !record.TryGetColumn(axis, out label)) throw Error(chart.Axis, ColumnMissing(record, axis));
                if (!record.TryGet(column, out number) && !record.TryGetColumn(column, out number)) throw Error(chart.Value, ColumnMissing(record, column));
                element.Labels.Add(ValueOps.ToText(label));
                // A null value is plotted as 0. Any other value must convert to a number.
                element.Values.Add(number == null ? 0 : Number(number, chart.Value, "колоната на стойността"));
            }
            Add(element, chart);
        }

        private static string ColumnMissing(ScriptRecord record, string name)
        {
            string closest = TextDistance.Closest(name, record.Keys);
            return "таблицата няма колона „" + name + "“" + (closest == null ? string.Empty : " - може би „" + closest + "“?");
        }

        // == Полета за въвеждане ==

        private string Occurrence(string name)
        {
            int count;
            // Counts how many widgets with this name came before it in this run. The first keeps
            // the bare name, the second gets "#2", the third "#3", so repeated identical widgets
            // keep distinct keys.
            _occurrences.TryGetValue(name, out count);
            _occurrences[name] = count + 1;
            return count == 0 ? name : name + "#" + (count + 1).ToString(CultureInfo.InvariantCulture);
        }

        private object Widget(WidgetExpr expr)
        {
            string label = ValueOps.ToText(Evaluate(expr.Label));
            // Ключът е като този на страницата: изричният КЛЮЧ или „п:вид:етикет“ с „#n“ за повторенията.
            string key = expr.Key != null ? ValueOps.ToText(Evaluate(expr.Key)) : Occurrence("п:" + expr.Kind.ToString() + ":" + label);
            UiWidget widget = new UiWidget { Kind = expr.Kind, Key = key, Label = label, Multiple = expr.Multiple, SelectedIndex = -1 };
            object stored;
            // A value stored in the session under the key overrides the script's initial value.
            bool has = _env.Session.TryGetValue(key, out stored);
            object initial = expr.Initial == null ? null : Evaluate(expr.Initial);
            object value = null;
            switch (expr.Kind)
            {
                case WidgetKind.Choice:
                    {
                        object options = Evaluate(expr.Options);
                        ScriptList list = options as ScriptList;
                        if (list == null) throw Error(expr.Options, "ИЗБОР иска списък от възможности, а това е " + ValueOps.TypeName(options));
                        widget.OptionValues.AddRange(list.Items);
                        widget.OptionTexts.AddRange(list.Items.Select(ValueOps.ToText));
                        // A choice restores the stored option first, then the initial option, then
                        // the first option. An empty list leaves index -1 and a null value.
                        int index = has ? widget.OptionValues.FindIndex(x => ValueOps.AreEqual(x, stored, false)) : -1;
                        if (index < 0 && expr.Initial != null) index = widget.OptionValues.FindIndex(x => ValueOps.AreEqual(x, initial, false));
                        if (index < 0 && list.Count > 0) index = 0;
                        widget.SelectedIndex = index;
                        value = index < 0 ? null : widget.OptionValues[index];
                        break;
                    }
                case WidgetKind.NumberField:
                case WidgetKind.Slider:
                    {
                        if (expr.Minimum != null) widget.Minimum = Number(Evaluate(expr.Minimum), expr.Minimum, "ОТ");
                        if (expr.Maximum != null) widget.Maximum = Number(Evaluate(expr.Maximum), expr.Maximum, "ДО");
                        if (expr.Step != null) widget.Step = Number(Evaluate(expr.Step), expr.Step, "СТЪПКА");
                        double number;
                        // A number field uses the stored value when it converts to a number.
                        // Otherwise it uses the initial value, or the minimum, or 0 when there is
                        // no minimum.
                        if (!(has && ValueOps.TryToNumber(stored, out number)))
                            number = expr.Initial != null ? Number(initial, expr.Initial, "ПЪРВОНАЧАЛНО") : widget.Minimum.GetValueOrDefault();
                        // Стойността се държи в [ОТ; ДО].
                        if (widget.Maximum.HasValue) number = Math.Min(number, widget.Maximum.Value);
                        if (widget.Minimum.HasValue) number = Math.Max(number, widget.Minimum.Value);
                        value = number;
                        break;
                    }
                case WidgetKind.TextField:
                case WidgetKind.Folder:
                    // Text and folder fields always produce text. A missing initial value gives
                    // whatever ToText makes of null.
                    value = has ? ValueOps.ToText(stored) : ValueOps.ToText(initial);
                    break;
                case WidgetKind.CheckBox:
                    // A checkbox produces a bool from the truthiness of the stored or initial
                    // value.
                    value = has ? ValueOps.IsTruthy(stored) : ValueOps.IsTruthy(initial);
                    break;
                case WidgetKind.File:
                    {
                        if (expr.FileTypes != null) widget.FileTypes.AddRange(FileTypes(Evaluate(expr.FileTypes)));
                        object chosen = has ? stored : initial;
                        // Stored file choices may be a list or a single value. Each is trimmed,
                        // and empty entries are dropped.
                        List<string> paths = (chosen is ScriptList ? ((ScriptList)chosen).Items : new List<object> { chosen })
                            .Select(x => ValueOps.ToText(x).Trim()).Where(x => x.Length > 0).ToList();
                        // A multiple-file field returns a list. A single-file field returns the
                        // first path, or an empty text.
                        value = expr.Multiple ? (object)new ScriptList(paths.Cast<object>()) : (paths.Count > 0 ? paths[0] : string.Empty);
                        break;
                    }
                case WidgetKind.Button:
                    {
                        // Pressing is an exact ordinal match on the key. A button returns whether
                        // it was the pressed one and keeps no value.
                        bool pressed = _env.PressedButton != null && string.Equals(_env.PressedButton, key, StringComparison.Ordinal);
                        // This flag gates every action, so an action runs only if a pressed button
                        // was evaluated earlier in the same run.
                        if (pressed) _result.ButtonPressed = true;
                        Add(widget, expr);
                        return pressed;
                    }
            }
            widget.Value = value;
            Add(widget, expr);
            return value;
        }

        // ТИП „.pe5; .pe4“ - разширенията с точката, с малки.
        private static IEnumerable<string> FileTypes(object value)
        {
            // A single value is handled as a one-item list.
            IEnumerable<object> parts = value is ScriptList ? ((ScriptList)value).Items : new[] { value };
            foreach (object part in parts)
            {
                // Each entry may hold several types separated by semicolons, commas, bars or
                // spaces. Empty pieces are dropped.
                foreach (string piece in ValueOps.ToText(part).Split(new[] { ';', ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Leading stars are removed and the type is lower-cased, and a dot is added
                    // when missing: "*.PE5" and "pe5" both give ".pe5".
                    string type = piece.Trim().TrimStart('*').ToLowerInvariant();
                    if (type.Length == 0) continue;
                    yield return type[0] == '.' ? type : "." + type;
                }
            }
        }

        // == Действия ==

        // Действията са само след натискане на БУТОН и с правата от главата.
        private void Allow(Node at, string what, bool right, string rightName)
        {
            // With no pressed button seen yet in this run, every action fails here, before any
            // right is checked.
            if (!_result.ButtonPressed) throw Error(at, what + " се изпълнява само след натискане на БУТОН (АКО БУТОН „…“)");
            // A null right name means no header right is needed. ПОКАЖИ and ИЗНЕСИ pass true with
            // no name.
            if (rightName != null) AllowRight(at, what, right, rightName);
        }

        private void AllowRight(Node at, string what, bool right, string rightName)
        {
            // The right must be declared in the script header, and the user must not have denied
            // write rights. Both are checked on each action.
            if (!right) throw Error(at, what + " иска ПРАВА " + rightName + " в главата на скрипта");
            if (_env.WriteDenied) throw Error(at, what + ": правата на скрипта не са разрешени от потребителя");
        }

        private PluginHeader Header
        {
            // Without a program, the default header is used, so actions see its default rights.
            get { return _program == null ? new PluginHeader() : _program.Header; }
        }

        private void Show(ShowStmt show)
        {
            // The value is evaluated before the permission check, so an error in the expression is
            // reported before a missing button.
            object value = Evaluate(show.Value);
            Allow(show, "ПОКАЖИ", true, null);
            IEnumerable<object> items = value is ScriptList ? ((ScriptList)value).Items : new[] { value };
            foreach (object item in items)
            {
                ScriptRecord record = item as ScriptRecord;
                // Each item must be a record with a Source, that is, a row that came from a table
                // or a projection of one.
                if (record == null || record.Source == null) throw Error(show.Value, "ПОКАЖИ иска ред от таблица (маркировка, позиция, задача), а това е " + ValueOps.TypeName(item));
                _result.ShowRequests.Add(new ShowRequest { Source = record.Source, Table = record.SourceTable });
            }
        }

        private void AddEstimateRow(AddEstimateRowStmt row)
        {
            // All request fields are evaluated before the right is checked. The quantity must be
            // numeric, and the note is optional.
            EstimateRowRequest request = new EstimateRowRequest
            {
                Code = ValueOps.ToText(Evaluate(row.Code)),
                Name = ValueOps.ToText(Evaluate(row.Name)),
                Unit = ValueOps.ToText(Evaluate(row.Unit)),
                Quantity = Number(Evaluate(row.Quantity), row.Quantity, "количеството"),
                Note = row.Note == null ? null : ValueOps.ToText(Evaluate(row.Note)),
                Line = row.Line
            };
            // Adding an estimate row needs the estimate-write right from the header.
            Allow(row, "ДОБАВИ РЕД", Header.CanWriteEstimate, ScriptParser.RightWriteEstimate);
            _result.AddedRows.Add(request);
        }

        private void Export(ExportStmt export)
        {
            object value = Evaluate(export.Table);
            // The file name is trimmed here, and its contents are not checked.
            string fileName = ValueOps.ToText(Evaluate(export.FileName)).Trim();
            Allow(export, "ИЗНЕСИ", true, null);
            ScriptWorkbook workbook = value as ScriptWorkbook;
            if (workbook != null)
            {
                if (workbook.Sheets.Count == 0) throw Error(export.Table, "книгата няма листове - ЛИСТ(книга; „име“)");
                // An empty workbook is rejected. Otherwise the request stores workbook.Snapshot()
                // rather than the workbook itself.
                _result.Exports.Add(new ExportRequest { Workbook = workbook.Snapshot(), FileName = fileName });
                return;
            }
            // Anything that is not a workbook is turned into a table by the same rules as ТАБЛИЦА.
            _result.Exports.Add(new ExportRequest { Table = Table(value, export.Table), FileName = fileName });
        }

        private void MoveTask(MoveTaskStmt move)
        {
            object task = Evaluate(move.Task);
            // The day must be numeric and is passed on as it is.
            double day = Number(Evaluate(move.Day), move.Day, "денят");
            Allow(move, "ПРЕМЕСТИ", Header.CanWriteSchedule, ScriptParser.RightWriteSchedule);
            ScriptRecord record = task as ScriptRecord;
            ScheduleStartRequest request = new ScheduleStartRequest { Day = day, Line = move.Line };
            // A task record gives both its Source and its НОМЕР. A plain text or number gives only
            // the number.
            if (record != null)
            {
                request.Source = record.Source;
                request.Number = ValueOps.ToText(record.Get("НОМЕР"));
            }
            else if (task is string || task is double)
            {
                request.Number = ValueOps.ToText(task);
            }
            else throw Error(move.Task, "ПРЕМЕСТИ иска задача (ред от ЗАДАЧИ) или номера ѝ, а това е " + ValueOps.TypeName(task));
            _result.ScheduleStarts.Add(request);
        }

        private void Change(ChangeStmt change)
        {
            object row = Evaluate(change.Row);
            double value = Number(Evaluate(change.Value), change.Value, "новата стойност");
            Allow(change, "ПРОМЕНИ", Header.CanWriteEstimate, ScriptParser.RightWriteEstimate);
            ScriptRecord record = row as ScriptRecord;
            string table = record == null ? null : record.SourceTable;
            // The row must come from a table, and the field must be one that
            // EstimateChangeRequest.FieldsOf allows for that row's table. Otherwise the message
            // lists the accepted combinations.
            if (record == null || record.Source == null || !EstimateChangeRequest.FieldsOf(table).Contains(change.Field))
                throw Error(change.Target, "ПРОМЕНИ сменя ЦЕНА, НОРМА и К на ресурс (ред от РЕСУРСИ) или КОЛИЧЕСТВО на позиция (ред от РЕДОВЕ или ИЗБРАНО)");
            double old;
            // The old value is read through TryToNumber, and the result of the call is not
            // checked.
            ValueOps.TryToNumber(record.Get(change.Field), out old);
            // The label comes from ИМЕ for resource rows and from ПОЗИЦИЯ for all others.
            string label = ValueOps.ToText(record.Get(table == EstimateChangeRequest.ResourcesTable ? "ИМЕ" : "ПОЗИЦИЯ"));
            _result.EstimateChanges.Add(new EstimateChangeRequest
            {
                Source = record.Source,
                Item = record.Item,
                Table = table,
                Field = change.Field,
                Value = value,
                OldValue = old,
                Label = label,
                Line = change.Line
            });
        }

        private void Convert(ConvertFileStmt convert)
        {
            string source = ValueOps.ToText(Evaluate(convert.Source));
            string target = ValueOps.ToText(Evaluate(convert.Target));
            string kind = convert.Kind == null ? null : ValueOps.ToText(Evaluate(convert.Kind));
            Allow(convert, "ПРЕОБРАЗУВАЙ", Header.CanUseFiles, ScriptParser.RightFiles);
            string error;
            // FileConversions decides whether the pair is allowed. A null request means it
            // refused, and its message becomes the script error.
            FileConversionRequest request = FileConversions.Create(source, target, kind, out error);
            if (request == null) throw Error(convert, error);
            request.Line = convert.Line;
            _result.Conversions.Add(request);
        }
    }
}
