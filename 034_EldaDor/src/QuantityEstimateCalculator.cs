/*
 * Computes a bill of quantities from a document's markups in two phases. First every row's query
 * text is parsed, so a parse failure stays on its own row. Then every row is evaluated in document
 * order. Row references call back through IEstimateRowResolver into Compute, which stores each
 * result so a row is computed once. Per-run state lives in fields (_result, _environment,
 * _evaluator, _stack), and Calculate runs the whole job on one large-stack thread that it joins
 * before returning. Grouped rows are evaluated unfiltered and then once per group to make numbered
 * child rows, after which sections get per-unit totals and AddChecks lists errors before warnings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SysaRio;

namespace EldaDor
{
    /// <summary>
    /// Изчислява количествена сметка: реди със заявки (на езика на количественика) и
    /// редове „по ВП“. Двуфазно: първо всяка заявка се разбира (а неразбраната заявка е
    /// грешка САМО на своя ред), после редовете се изчисляват - РЕД препраща към ред по
    /// код, а верига „ред препраща към ред“ не е цикъл, ако никъде не се върне при себе
    /// си. Целта на РЕД е всеки нейн ред - група или разгъване.
    /// </summary>
    public sealed class QuantityEstimateCalculator : IEstimateRowResolver
    {
        /// <summary>
        /// Limits how many rows may be in progress on _stack when TryResolve follows a reference.
        /// At 200, the reference fails with an error instead of recursing further.
        /// </summary>
        const int MaxReferenceDepth = 200;
        // Изчислението на вериги от РЕД е рекурсивно, затова върви в нишка с достатъчен стек.
        const int StackSize = 16 * 1024 * 1024;
        /// <summary>
        /// Text used in an expanded child name for the group whose value is empty; SortGroups
        /// always places that group last.
        /// </summary>
        const string NoValue = "(без стойност)";

        /// <summary>
        /// Script tables built once from the document in the constructor and shared by every
        /// evaluation of every run.
        /// </summary>
        readonly ScriptTableSet _tables;
        /// <summary>
        /// Markups of every type except Note and Space; AddChecks uses them only to find markups
        /// that no row captured.
        /// </summary>
        readonly List<MarkupModel> _measuredMarkups;
        /// <summary>
        /// Distinct trimmed subjects, compared case-insensitively, of all non-note markups (Space
        /// included, unlike _measuredMarkups); CheckSubjects and ClosestSubject match query
        /// subjects against this list.
        /// </summary>
        readonly List<string> _subjects;

        /// <summary>
        /// Passes the document's own estimate on. A null document still reaches the other
        /// constructor's argument check, because the estimate is then passed as null.
        /// </summary>
        public QuantityEstimateCalculator(QuantitiesDocumentModel document)
            : this(document, document != null ? document.Estimate : null)
        {
        }

        /// <summary>
        /// Handed to the script environment at the start of each run; when left null, CalculateCore
        /// uses a new default ScriptRunOptions.
        /// </summary>
        public ScriptRunOptions Options { get; set; }

        public static EstimateResult Calculate(QuantitiesDocumentModel document)
        {
            // Builds a calculator for the document's own estimate and runs it without
            // cancellation.
            return new QuantityEstimateCalculator(document).Calculate();
        }

        public EstimateResult Calculate()
        {
            return Calculate(CancellationToken.None);
        }

        /// <summary>Изключенията си тръгват от втора нишка и ще убият процеса.</summary>
        public EstimateResult Calculate(CancellationToken cancellation)
        {
            // The worker thread fills this result object. The unexpected variable is written by
            // the worker and read only after Join returns.
            EstimateResult result = new EstimateResult();
            Exception unexpected = null;
            // The worker handles every exception itself. Cancellation sets WasCancelled and keeps
            // only what was already added to the result. Any other exception is stored and
            // reported on the calling thread.
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    CalculateCore(result, cancellation);
                }
                catch (OperationCanceledException)
                {
                    result.WasCancelled = true;
                }
                catch (Exception error)
                {
                    unexpected = error;
                }
            }, StackSize);
            // The cultures are copied so that number formatting and culture-sensitive comparisons
            // on the worker match the caller. One example is the CurrentCultureIgnoreCase subject
            // test in FillContributions.
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.IsBackground = true;
            thread.Name = "Количествена сметка";
            thread.Start();
            // Join blocks the caller until the work ends, so Calculate stays synchronous; the
            // extra thread exists only to get StackSize.
            thread.Join();
            if (unexpected != null)
            {
                // Inserted at position 0 so the internal error comes before any checks that were
                // added before the failure.
                result.Checks.Insert(0, new EstimateCheck(EstimateCheckSeverity.Error,
                    "Вътрешна грешка при изчислението на сметката: " + unexpected.GetType().Name + ": " + unexpected.Message));
            }
            return result;
        }

        void CalculateCore(EstimateResult result, CancellationToken cancellation)
        {
            // Recreating the environment and evaluator on every call lets one calculator run more
            // than once. The environment's RowResolver is this object, so a row reference met
            // during evaluation calls TryResolve.
            _result = result;
            _environment = new ScriptEnvironment
            {
                Tables = _tables,
                Options = Options ?? new ScriptRunOptions(),
                Cancellation = cancellation,
                RowResolver = this
            };
            _evaluator = new ScriptEvaluator(_environment);
            // Every run starts with no row in progress.
            _stack.Clear();
            foreach (RowEntry entry in _entries)
            {
                // Clearing Result is needed for a second run, because Compute returns a stored
                // Result at once. Clearing InProgress and CycleMessage keeps a rerun from
                // reporting an old cycle.
                entry.Result = null;
                entry.InProgress = false;
                entry.CycleMessage = null;
                // All rows are parsed before any row is evaluated, because a reference can reach a
                // later row whose Query must already be set when Compute meets it.
                Parse(entry);
            }
            foreach (RowEntry entry in _entries)
            {
                // Checked between rows. Work inside a row can still be cancelled through the token
                // passed in the environment.
                cancellation.ThrowIfCancellationRequested();
                // Rows already computed as the target of an earlier reference return at once, so
                // each row is evaluated once per run.
                Compute(entry);
            }
            for (int i = 0; i < _sections.Count; i++)
            {
                // Sections are built only after the compute loop, so every entry.Result is set
                // here, and rows keep their document order.
                EstimateSectionResult section = new EstimateSectionResult { Section = _sections[i], Name = _sections[i].Name ?? string.Empty };
                foreach (RowEntry entry in _sectionRows[i])
                {
                    section.Rows.Add(entry.Result);
                }
                AddTotals(section);
                result.Sections.Add(section);
            }
            // AddChecks reads entry.Result for every row, which the compute loop has already set.
            AddChecks(result);
        }

        // =====================================================================
        //  Подготовка
        // =====================================================================

        readonly List<EstimateSectionModel> _sections = new List<EstimateSectionModel>();
        /// <summary>
        /// Parallel to _sections: item i holds the entries of section i, in row order.
        /// </summary>
        readonly List<List<RowEntry>> _sectionRows = new List<List<RowEntry>>();
        /// <summary>
        /// Every row of every section in document order; RowEntry.Index is the row's position in
        /// this list.
        /// </summary>
        readonly List<RowEntry> _entries = new List<RowEntry>();
        /// <summary>
        /// Maps a normalized code to all rows that carry it, case-insensitively. It holds a list
        /// because codes may repeat: TryResolve then refuses the code, and AddChecks warns about
        /// it.
        /// </summary>
        readonly Dictionary<string, List<RowEntry>> _byCode = new Dictionary<string, List<RowEntry>>(StringComparer.OrdinalIgnoreCase);

        public QuantityEstimateCalculator(QuantitiesDocumentModel document, QuantityEstimateModel estimate)
        {
            if (document == null) throw new ArgumentNullException("document");
            // With a null estimate, the tables and markup lists are still built but there are no
            // sections or rows. Calculate then returns an empty result, with no uncovered-markup
            // warnings because no row has a query.
            _tables = QuantitiesScriptTables.Create(document);
            // За сметката няма избрано количество; изразът „ИЗБРАНО“ не е синтактична
            // грешка, а липсваща стойност (за четящите и за балансите е същото).
            _tables.SetUnavailable("ИЗБРАНО", "в количествената сметка няма избрано");
            // Calibration and Space markups are left out of the set that must be covered by some row.
            _measuredMarkups = document.Markups.Where(x => x.Type != MarkupType.Calibration && x.Type != MarkupType.Space).ToList();
            // Blank subjects are skipped, and "Wall" and "wall " count as one subject.
            _subjects = document.Markups.Where(x => x.Type != MarkupType.Calibration && !string.IsNullOrWhiteSpace(x.Subject))
                .Select(x => x.Subject.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (estimate == null) return;
            foreach (EstimateSectionModel section in estimate.Sections)
            {
                List<RowEntry> sectionRows = new List<RowEntry>();
                foreach (EstimateRowModel row in section.Rows)
                {
                    RowEntry entry = new RowEntry
                    {
                        Model = row,
                        Index = _entries.Count,
                        Code = (row.Code ?? string.Empty).Trim(),
                        Name = (row.Name ?? string.Empty).Trim(),
                        Unit = (row.Unit ?? string.Empty).Trim(),
                        QueryText = (row.Query ?? string.Empty).Trim(),
                        Decimals = row.Decimals,
                        RoundUp = row.RoundUp
                    };
                    _entries.Add(entry);
                    sectionRows.Add(entry);
                    // Rows without a code are not added to _byCode, so a row reference can never
                    // target them.
                    if (entry.Code.Length > 0)
                    {
                        List<RowEntry> byCode;
                        // Commas become dots, so "1,2" and "1.2" share a key; entry.Code keeps the
                        // text as typed, and messages show it.
                        string key = NormalizeCode(entry.Code);
                        if (!_byCode.TryGetValue(key, out byCode)) { byCode = new List<RowEntry>(); _byCode.Add(key, byCode); }
                        byCode.Add(entry);
                    }
                }
                _sections.Add(section);
                _sectionRows.Add(sectionRows);
            }
        }

        /// <summary>Първа фаза: разбира заявката на един ред.</summary>
        static void Parse(RowEntry entry)
        {
            // Both fields are reset so a rerun keeps nothing from an earlier parse. An empty query
            // text leaves both null; AddChecks then tells a blank row from a row that lacks a
            // query.
            entry.Query = null;
            entry.ParseError = null;
            if (entry.QueryText.Length == 0) return;
            List<ScriptDiagnostic> diagnostics = new List<ScriptDiagnostic>();
            // Only the first error diagnostic is kept. If the parser returns null without
            // reporting an error, a generic error spanning the whole query text is used.
            entry.Query = ScriptParser.ParseEstimateQuery(entry.QueryText, diagnostics);
            if (entry.Query == null)
            {
                entry.ParseError = diagnostics.FirstOrDefault(x => x.Severity == DiagnosticSeverity.Error)
                    ?? new ScriptDiagnostic(DiagnosticSeverity.Error, "заявката не се разбира", 1, 1, 0, entry.QueryText.Length);
            }
        }

        // =====================================================================
        //  Изчисление на ред
        // =====================================================================

        readonly List<RowEntry> _stack = new List<RowEntry>();
        /// <summary>
        /// _stack holds the rows now being computed, innermost last. All evaluations share one
        /// environment, so TryEvaluate must save and restore its filter and capture target around
        /// nested evaluations.
        /// </summary>
        ScriptEnvironment _environment;
        ScriptEvaluator _evaluator;
        EstimateResult _result;

        EstimateRowResult Compute(RowEntry entry)
        {
            // A stored result is reused. A row that is in progress is never reached here, because
            // TryResolve checks InProgress first.
            if (entry.Result != null) return entry.Result;
            EstimateRowResult row = new EstimateRowResult { Row = entry.Model, Code = entry.Code, Name = entry.Name, Unit = entry.Unit };
            // InProgress and _stack mark the row while it evaluates, so a reference that returns
            // to it is reported as a cycle. The finally block pops even when evaluation throws,
            // including cancellation, so the stack stays balanced.
            entry.InProgress = true;
            _stack.Add(entry);
            try
            {
                Evaluate(entry, row);
            }
            finally
            {
                _stack.RemoveAt(_stack.Count - 1);
                entry.InProgress = false;
            }
            // If this row lies on a detected cycle, CycleMessage sets its message. Any other error
            // text, such as the generic "row has an error" coming from a reference, is replaced by
            // the cycle text at the same position. That way every row in the loop reports the same
            // cycle.
            if (row.HasError && entry.CycleMessage != null && row.Error.Message != entry.CycleMessage)
            {
                row.Error = new ScriptDiagnostic(DiagnosticSeverity.Error, entry.CycleMessage,
                    row.Error.Line, row.Error.Column, row.Error.Offset, row.Error.Length);
            }
            // Each row is stored and registered once per run, because later calls return the
            // stored result at the top.
            entry.Result = row;
            _result.Register(row);
            return row;
        }

        void Evaluate(RowEntry entry, EstimateRowResult row)
        {
            if (entry.ParseError != null)
            {
                // A parse error becomes the row's error without evaluating anything; the row keeps
                // its default kind.
                row.Error = entry.ParseError;
                return;
            }
            EstimateQuery query = entry.Query;
            if (query == null)
            {
                // Празен ред с код („0.0.0.1“) - няма какво да се изчисли.
                return;
            }
            // Decimals set in the query win, then the row's own setting, then the default for the
            // unit. For example, a query without decimals on a row with Decimals -1 uses
            // EstimateUnits.DefaultDecimals(unit). RoundUp follows the same source: the query
            // decides it only when the query sets decimals.
            row.Decimals = query.Decimals >= 0 ? query.Decimals : (entry.Decimals >= 0 ? entry.Decimals : EstimateUnits.DefaultDecimals(entry.Unit));
            row.RoundUp = query.Decimals >= 0 ? query.RoundUp : entry.RoundUp;

            switch (query.Kind)
            {
                case EstimateQueryKind.Manual:
                    row.Kind = EstimateRowKind.Manual;
                    // A manual row keeps the written value unrounded as RawQuantity beside the
                    // rounded Quantity, and it captures no markups.
                    row.RawQuantity = query.ManualValue;
                    row.Quantity = RoundQuantity(query.ManualValue, row);
                    row.ManualNote = query.ManualNote ?? string.Empty;
                    return;
                case EstimateQueryKind.ByExecution:
                    // The row gets no quantity, so a reference to it fails in TryResolve with a
                    // "по ВП" message.
                    row.Kind = EstimateRowKind.ByExecution;
                    return;
            }
            row.Kind = EstimateRowKind.Query;
            // Found from the syntax tree before evaluation. AddChecks uses it so a row that
            // captures no markups is not reported empty when its value comes from other rows.
            row.UsesRowReferences = Find<RowRefExpr>(query.Expression).Any();
            if (query.GroupField != null)
            {
                row.IsGrouped = true;
                // A grouped row may not reference other rows. The error points at the first
                // RowRefExpr found in post-order.
                if (row.UsesRowReferences)
                {
                    RowRefExpr rowReference = Find<RowRefExpr>(query.Expression).First();
                    row.Error = ErrorAt(rowReference, "ред с ПО не може да съдържа РЕД");
                    return;
                }
                EvaluateGrouped(entry, query, row);
                return;
            }

            // An ungrouped query runs once with no filter, and every record the evaluator reports
            // is collected into captured.
            CaptureSet captured = new CaptureSet();
            double value;
            ScriptDiagnostic error;
            if (!TryEvaluate(query.Expression, null, captured, out value, out error))
            {
                row.Error = error;
                return;
            }
            row.RawQuantity = value;
            row.Quantity = RoundQuantity(value, row);
            // Markups are taken from the captured records without duplicates, in capture order.
            row.Markups.AddRange(captured.Markups);
            FillContributions(row, query.Expression, captured);
        }

        void EvaluateGrouped(RowEntry entry, EstimateQuery query, EstimateRowResult row)
        {
            // Заявката без ПО дава множеството (за забележките и за приноса на маркировките).
            CaptureSet captured = new CaptureSet();
            double total;
            ScriptDiagnostic error;
            // The unfiltered run gives the full record set and the raw total. A failure here fails
            // the whole row before any child exists.
            if (!TryEvaluate(query.Expression, null, captured, out total, out error))
            {
                row.Error = error;
                return;
            }
            // RawQuantity is the unfiltered total. It can differ from Quantity, which is the sum
            // of rounded children.
            row.RawQuantity = total;
            row.Markups.AddRange(captured.Markups);

            List<object> groups = new List<object>();
            // groupOf maps each key to its first-seen position. groups holds one value per key, or
            // null for an empty value, so "abc" and "ABC" share a group shown with whichever
            // spelling came first.
            Dictionary<string, int> groupOf = new Dictionary<string, int>(StringComparer.Ordinal);
            // Caches each record's key so the filter below does not evaluate the group field again
            // for records from the unfiltered run.
            Dictionary<ScriptRecord, string> recordKeys = new Dictionary<ScriptRecord, string>();
            foreach (ScriptRecord record in captured.Records)
            {
                object value;
                // An error while evaluating the group field for any record fails the whole row.
                if (!TryGroupValue(query.GroupField, record, out value, out error))
                {
                    row.Error = error;
                    return;
                }
                string key = GroupKey(value);
                recordKeys[record] = key;
                if (!groupOf.ContainsKey(key))
                {
                    groupOf.Add(key, groups.Count);
                    groups.Add(IsEmpty(value) ? null : value);
                }
            }
            // index maps each key to its sorted position, so child i receives exactly the records
            // of sorted group i. The null group and any empty text share the key string.Empty.
            List<object> sorted = SortGroups(groups);
            Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < sorted.Count; i++) index[GroupKey(sorted[i])] = i;

            double sum = 0;
            for (int i = 0; i < sorted.Count; i++)
            {
                // The copy keeps the delegate tied to this iteration's group, because the for
                // variable is shared by all iterations.
                int current = i;
                CaptureSet bucket = new CaptureSet();
                double value;
                Func<ScriptRecord, bool> filter = delegate (ScriptRecord record)
                {
                    string key;
                    // A record not met in the unfiltered run gets its key computed here and
                    // cached.
                    if (!recordKeys.TryGetValue(record, out key))
                    {
                        key = GroupKey(_evaluator.EvaluateInRow(query.GroupField, record));
                        recordKeys[record] = key;
                    }
                    int found;
                    return index.TryGetValue(key, out found) && found == current;
                };
                // If any group fails, the children already built are cleared, so the row shows
                // only the error.
                if (!TryEvaluate(query.Expression, filter, bucket, out value, out error))
                {
                    row.Error = error;
                    row.Children.Clear();
                    return;
                }
                // Child codes number the sorted groups from 1: under parent code "3.1" the second
                // group is "3.1.2", and with no parent code it is just "2". TryResolveExpanded
                // resolves these same codes.
                EstimateRowResult child = new EstimateRowResult
                {
                    Row = entry.Model,
                    Parent = row,
                    Kind = EstimateRowKind.Query,
                    Code = entry.Code.Length == 0 ? (i + 1).ToString(CultureInfo.InvariantCulture) : entry.Code + "." + (i + 1).ToString(CultureInfo.InvariantCulture),
                    Name = ExpandName(entry.Name, sorted[i]),
                    Unit = entry.Unit,
                    Decimals = row.Decimals,
                    RoundUp = row.RoundUp,
                    RawQuantity = value,
                    GroupValue = sorted[i]
                };
                // Each child is rounded with the parent's decimals and rounding direction.
                child.Quantity = RoundQuantity(value, child);
                child.Markups.AddRange(bucket.Markups);
                FillContributions(child, query.Expression, bucket);
                row.Children.Add(child);
                // The rounded child values are added up, so the parent matches the sum of the
                // displayed children rather than the rounded raw total.
                sum += child.Quantity.Value;
            }
            // По-големият ред е закръглената сума от по-малките.
            row.Quantity = ValueOps.Round(sum, row.Decimals);
        }

        /// <summary>
        /// Изчислява заявката с филтър на записите и събира хванатите записи в captured.
        /// </summary>
        bool TryEvaluate(Expr expr, Func<ScriptRecord, bool> filter, CaptureSet captured, out double value, out ScriptDiagnostic error)
        {
            // TryEvaluate can be re-entered when a query resolves a row reference, which computes
            // another row. Restoring the saved filter and capture target in finally means the
            // inner row neither inherits the outer filter nor adds records to the outer capture
            // set.
            Func<ScriptRecord, bool> savedFilter = _environment.RowFilter;
            ICollection<ScriptRecord> savedCapture = _environment.CapturedRows;
            _environment.RowFilter = filter;
            _environment.CapturedRows = captured;
            value = 0;
            error = null;
            try
            {
                object answer = _evaluator.Evaluate(expr);
                if (answer == null)
                {
                    // Няма стойност - количеството е 0.
                    return true;
                }
                // Only a double, or a string that ValueOps.TryToNumber converts, is accepted. Any
                // other answer type is an error that names the type.
                if (!(answer is double) && !(answer is string) || !ValueOps.TryToNumber(answer, out value))
                {
                    error = ErrorAt(expr, "заявката дава " + ValueOps.TypeName(answer) + ", а трябва число");
                    return false;
                }
                // NaN and infinite results are rejected even though they are doubles.
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    error = ErrorAt(expr, "заявката не дава число");
                    return false;
                }
                return true;
            }
            catch (ScriptException exception)
            {
                // A script error keeps its own diagnostic and position when it has one; otherwise
                // the whole query is marked. Other exception types are not caught here and reach
                // Calculate's handlers.
                error = exception.Diagnostic ?? ErrorAt(expr, exception.Message);
                return false;
            }
            finally
            {
                _environment.RowFilter = savedFilter;
                _environment.CapturedRows = savedCapture;
            }
        }

        bool TryGroupValue(Expr field, ScriptRecord record, out object value, out ScriptDiagnostic error)
        {
            error = null;
            try
            {
                // Evaluates an expression against one record, for group values and for sum heads
                // in FillContributions, and turns script errors into a diagnostic.
                value = _evaluator.EvaluateInRow(field, record);
                return true;
            }
            catch (ScriptException exception)
            {
                value = null;
                error = exception.Diagnostic ?? ErrorAt(field, exception.Message);
                return false;
            }
        }

        void FillContributions(EstimateRowResult row, Expr expr, CaptureSet captured)
        {
            double factor;
            // Lists every captured record with what it adds, when SimpleQuery reduces the query to
            // a constant multiple of a count, a headed sum or a NetExpr. Other query shapes leave
            // each contribution null. Example: for a sum times 2, a record whose head gives 3.5
            // contributes 7.
            Expr simple = SimpleQuery(expr, out factor);
            AggregateExpr aggregate = simple as AggregateExpr;
            NetExpr net = simple as NetExpr;
            foreach (ScriptRecord record in captured.Records)
            {
                double? contribution = null;
                if (aggregate != null && aggregate.Kind == AggregateKind.Count)
                {
                    // Each counted record contributes the factor itself: 1 for a bare count, -1
                    // for a negated count.
                    contribution = factor;
                }
                else if (aggregate != null && aggregate.Kind == AggregateKind.Sum && aggregate.Head != null)
                {
                    object headValue;
                    ScriptDiagnostic error;
                    double number = 0;
                    // If the head fails or is not a number, the contribution stays null; the row
                    // itself does not fail.
                    if (TryGroupValue(aggregate.Head, record, out headValue, out error) && ValueOps.TryToNumber(headValue, out number))
                    {
                        contribution = number * factor;
                    }
                }
                else if (net != null)
                {
                    double number = 0;
                    // The record's КОЛИЧЕСТВО counts positive, or negative when its ПРЕДМЕТ ends
                    // with "отвори", and is then multiplied by the factor. For example, 2 with
                    // such a subject and factor 1 gives -2.
                    if (ValueOps.TryToNumber(record.Get("КОЛИЧЕСТВО"), out number))
                    {
                        string subject = ValueOps.ToText(record.Get("ПРЕДМЕТ")).Trim();
                        contribution = (subject.EndsWith("отвори", StringComparison.CurrentCultureIgnoreCase) ? -number : number) * factor;
                    }
                }
                // Markup is null when the record's source is not a MarkupModel; the label still
                // describes the record.
                row.Contributions.Add(new EstimateContribution { Markup = record.Source as MarkupModel, Label = RecordLabel(record), Value = contribution });
            }
        }

        /// <summary>Свежда заявката до сума, брой или НЕТО, умножени по число; иначе null.</summary>
        static Expr SimpleQuery(Expr expr, out double factor)
        {
            // Peels constant scaling off the top of the tree. Unary minus flips the factor;
            // multiplying by a numeric literal on either side, or dividing by a nonzero numeric
            // literal on the right, folds into the factor; any other binary node returns null.
            // Trace for -((X * 2) / 4): the minus gives -1, dividing by 4 gives -0.25, multiplying
            // by 2 gives -0.5, and X remains.
            factor = 1;
            while (expr != null)
            {
                BinaryExpr binary = expr as BinaryExpr;
                UnaryExpr unary = expr as UnaryExpr;
                if (unary != null && unary.Operator == UnaryOperator.Negate)
                {
                    factor = -factor;
                    expr = unary.Operand;
                    continue;
                }
                // The walk stops at the first node that is neither binary nor unary minus.
                if (binary == null) break;
                LiteralExpr right = binary.Right as LiteralExpr;
                LiteralExpr left = binary.Left as LiteralExpr;
                if (binary.Operator == BinaryOperator.Multiply && right != null && right.Value is double)
                {
                    factor *= (double)right.Value;
                    expr = binary.Left;
                }
                else if (binary.Operator == BinaryOperator.Multiply && left != null && left.Value is double)
                {
                    factor *= (double)left.Value;
                    expr = binary.Right;
                }
                else if (binary.Operator == BinaryOperator.Divide && right != null && right.Value is double && (double)right.Value != 0)
                {
                    factor /= (double)right.Value;
                    expr = binary.Left;
                }
                else
                {
                    return null;
                }
            }
            AggregateExpr aggregate = expr as AggregateExpr;
            // Only a sum or count with a Source qualifies; otherwise a NetExpr is returned as is,
            // and anything else gives null.
            if (aggregate != null && aggregate.Source != null && (aggregate.Kind == AggregateKind.Sum || aggregate.Kind == AggregateKind.Count))
            {
                return aggregate;
            }
            return expr as NetExpr;
        }

        static string RecordLabel(ScriptRecord record)
        {
            List<string> parts = new List<string>();
            // Records from АРМИРОВКА are labelled by position, record and element; all others by
            // page, drawing and subject.
            if (record.SourceTable == "АРМИРОВКА")
            {
                parts.Add("поз. " + ValueOps.ToText(record.Get("ПОЗИЦИЯ")));
                parts.Add(ValueOps.ToText(record.Get("ЗАПИС")));
                parts.Add(ValueOps.ToText(record.Get("ЕЛЕМЕНТ")));
            }
            else
            {
                parts.Add("стр. " + ValueOps.ToText(record.Get("СТРАНИЦА")));
                parts.Add(ValueOps.ToText(record.Get("ЧЕРТЕЖ")));
                parts.Add(ValueOps.ToText(record.Get("ПРЕДМЕТ")));
            }
            // Blank parts are dropped and the rest are trimmed and joined with " · ". The prefixed
            // parts are never blank, so an empty page still yields "стр.".
            return string.Join(" · ", parts.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
        }

        // =====================================================================
        //  Помощни
        // =====================================================================

        static double RoundQuantity(double value, EstimateRowResult row)
        {
            // Rounds to the row's decimals, using ValueOps.RoundUp instead when the row's RoundUp
            // flag is set.
            return row.RoundUp ? ValueOps.RoundUp(value, row.Decimals) : ValueOps.Round(value, row.Decimals);
        }

        static bool IsEmpty(object value)
        {
            // Only null or whitespace text counts as empty; numbers, including 0, never do.
            return value == null || (value is string && string.IsNullOrWhiteSpace((string)value));
        }

        static string GroupKey(object value)
        {
            // Keys are prefixed by kind, so the number 5 ("ч:5") and the text "5" ("т:5") form
            // separate groups. Numbers use the round-trip "R" format so close but different
            // doubles stay apart. Text is trimmed and upper-cased, so groups ignore case and
            // surrounding spaces.
            if (IsEmpty(value)) return string.Empty;
            if (value is double) return "ч:" + ((double)value).ToString("R", CultureInfo.InvariantCulture);
            return "т:" + ValueOps.ToText(value).Trim().ToUpperInvariant();
        }

        /// <summary>Природна сортировка; празното е винаги накрая.</summary>
        static List<object> SortGroups(List<object> values)
        {
            // Non-null values are ordered by ValueOps.SortNatural, and a single null is appended
            // when any was present.
            List<object> result = ValueOps.SortNatural(values.Where(x => x != null));
            if (values.Any(x => x == null)) result.Add(null);
            return result;
        }

        static string ExpandName(string name, object value)
        {
            // Every "{}" in the name is replaced by the group value; otherwise the value is
            // appended after " - ", and an empty name gives the value alone. For example, name
            // "Beam {}" with value "B2" gives "Beam B2", and name "Beam" gives "Beam - B2".
            string text = value == null ? NoValue : ValueOps.ToText(value).Trim();
            if (name.Contains("{}"))
            {
                return name.Replace("{}", text);
            }
            return name.Length == 0 ? text : name + " - " + text;
        }

        static string NormalizeCode(string code)
        {
            // Accepts null; this must match the normalization used when _byCode is filled, or
            // lookups miss.
            return (code ?? string.Empty).Trim().Replace(',', '.');
        }

        bool IEstimateRowResolver.TryResolve(string code, out double value, out string error)
        {
            // Called by the evaluator for a row reference. An exact code is tried first, then an
            // expanded child code. Duplicated codes, in-progress rows, chains at the depth limit,
            // rows with errors, "по ВП" rows and rows without a quantity all fail with a message.
            // Otherwise the target is computed on demand and its rounded Quantity is returned.
            value = 0;
            error = null;
            string key = NormalizeCode(code);
            List<RowEntry> exact;
            if (!_byCode.TryGetValue(key, out exact))
            {
                return TryResolveExpanded(key, out value, out error);
            }
            if (exact.Count > 1)
            {
                error = "кодът " + key + " е повторен (" + exact.Count + " реда) - РЕД не знае кой";
                return false;
            }
            RowEntry entry = exact[0];
            if (entry.InProgress)
            {
                error = CycleMessage(entry);
                return false;
            }
            // _stack holds every row in progress, so its size is the current reference depth.
            if (_stack.Count >= MaxReferenceDepth)
            {
                error = "твърде дълга верига от РЕД (над " + MaxReferenceDepth + ")";
                return false;
            }
            // This recurses through Compute, Evaluate, the evaluator and back into TryResolve,
            // which is why the thread has a large stack.
            EstimateRowResult computed = Compute(entry);
            // A cycle message takes precedence, so the reference reports the loop rather than a
            // generic error.
            if (entry.CycleMessage != null && computed.HasError)
            {
                error = entry.CycleMessage;
                return false;
            }
            if (computed.HasError)
            {
                error = "ред " + entry.Code + " е с грешка";
                return false;
            }
            if (computed.Kind == EstimateRowKind.ByExecution)
            {
                error = "ред " + entry.Code + " е „по ВП“ - няма количество";
                return false;
            }
            if (!computed.Quantity.HasValue)
            {
                error = "ред " + entry.Code + " няма заявка";
                return false;
            }
            // The rounded quantity is returned, so a reference sees the displayed value; for a
            // grouped target this is the sum of its children.
            value = computed.Quantity.Value;
            return true;
        }

        bool TryResolveExpanded(string key, out double value, out string error)
        {
            // Splits the key at its last dot, so "3.1.2" means child 2 of the single row coded
            // "3.1". The owner is computed and must be grouped and error-free, and the child
            // number must lie between 1 and Children.Count. When the code simply does not exist,
            // the closest known code is suggested.
            value = 0;
            error = "няма ред с код " + key;
            int dot = key.LastIndexOf('.');
            int childNumber;
            List<RowEntry> owners;
            // NumberStyles.None accepts only digits, so "2a", "-1" or " 2" fail. dot <= 0 rejects
            // keys without a dot and keys that start with one.
            if (dot <= 0 || !int.TryParse(key.Substring(dot + 1), NumberStyles.None, CultureInfo.InvariantCulture, out childNumber)
                || !_byCode.TryGetValue(key.Substring(0, dot), out owners) || owners.Count != 1)
            {
                return Suggest(key, ref error);
            }
            RowEntry entry = owners[0];
            if (entry.InProgress)
            {
                error = CycleMessage(entry);
                return false;
            }
            EstimateRowResult computed = Compute(entry);
            if (!computed.IsGrouped)
            {
                // Редът не е разгънат - такъв код просто няма.
                return Suggest(key, ref error);
            }
            // Checked after IsGrouped because a grouped row with an error has no children.
            if (computed.HasError)
            {
                error = "ред " + entry.Code + " е с грешка";
                return false;
            }
            if (childNumber < 1 || childNumber > computed.Children.Count)
            {
                error = "ред " + entry.Code + " има " + computed.Children.Count + " разгънати реда - няма " + key;
                return false;
            }
            EstimateRowResult child = computed.Children[childNumber - 1];
            // Every child gets a Quantity in EvaluateGrouped, so the default is never used for an
            // existing child.
            value = child.Quantity.GetValueOrDefault();
            return true;
        }

        bool Suggest(string key, ref string error)
        {
            // Always returns false and only adds the closest existing code, if
            // TextDistance.Closest finds one, to the message.
            string closest = TextDistance.Closest(key, _byCode.Keys);
            if (closest != null) error += " - може би " + closest + "?";
            return false;
        }

        /// <summary>Съобщение за цикъл; отбелязва всички редове от веригата.</summary>
        string CycleMessage(RowEntry target)
        {
            // The chain runs from the target's place on the stack to the top and closes with the
            // target again: stack A, B, C with target A gives "Цикъл: A → B → C → A". If the
            // target is missing, IndexOf gives -1 and Math.Max makes the whole stack the chain.
            int start = _stack.IndexOf(target);
            List<RowEntry> chain = _stack.Skip(Math.Max(0, start)).ToList();
            string message = "Цикъл: " + string.Join(" → ", chain.Select(x => x.Code).Concat(new[] { target.Code }));
            foreach (RowEntry entry in chain)
            {
                // The first cycle message found is kept for each row, so Compute can later replace
                // that row's other error with it.
                if (entry.CycleMessage == null) entry.CycleMessage = message;
            }
            return message;
        }

        static void AddTotals(EstimateSectionResult section)
        {
            // Sums the rounded quantities of the section's top-level rows per unit, trimmed and
            // case-insensitive. Rows with errors or no quantity are skipped. Child rows are not in
            // section.Rows, so a grouped row counts once through its parent. Totals are listed in
            // order of each unit's first appearance.
            Dictionary<string, EstimateUnitTotal> totals = new Dictionary<string, EstimateUnitTotal>(StringComparer.OrdinalIgnoreCase);
            foreach (EstimateRowResult row in section.Rows)
            {
                if (row == null || row.HasError || !row.Quantity.HasValue) continue;
                string unit = (row.Unit ?? string.Empty).Trim();
                EstimateUnitTotal total;
                if (!totals.TryGetValue(unit, out total))
                {
                    total = new EstimateUnitTotal { Unit = unit, Decimals = row.Decimals };
                    totals.Add(unit, total);
                    section.Totals.Add(total);
                }
                total.Quantity += row.Quantity.Value;
                // The total keeps the most decimals among its rows: 1.25 at 2 decimals plus 2.5 at
                // 1 decimal sums to 3.75, rounded to 2 decimals.
                total.Decimals = Math.Max(total.Decimals, row.Decimals);
            }
            foreach (EstimateUnitTotal total in section.Totals)
            {
                total.Quantity = ValueOps.Round(total.Quantity, total.Decimals);
            }
        }

        // =====================================================================
        //  Предупреждения
        // =====================================================================

        /// <summary>Грешки, редове без заявка, повторени кодове и маркировки извън сметката.</summary>
        void AddChecks(EstimateResult result)
        {
            // Checks are collected here and then added errors first, with order kept within each
            // severity.
            List<EstimateCheck> checks = new List<EstimateCheck>();
            foreach (RowEntry entry in _entries)
            {
                EstimateRowResult row = entry.Result;
                // A row with an error gets only the error check; its other checks are skipped.
                if (row.HasError)
                {
                    checks.Add(new EstimateCheck(EstimateCheckSeverity.Error, Label(entry) + ": " + row.Error.Message) { Row = entry.Model, Diagnostic = row.Error });
                    continue;
                }
                if (entry.Query == null)
                {
                    // Blank rows, with no code, name, unit or query text, act as silent
                    // separators; any row with some text but no query gets a warning.
                    if (!entry.IsBlank)
                    {
                        checks.Add(new EstimateCheck(EstimateCheckSeverity.Warning, Label(entry) + ": няма заявка") { Row = entry.Model });
                    }
                    continue;
                }
                // Only query rows are checked further; manual and "по ВП" rows are skipped.
                if (entry.Query.Kind == EstimateQueryKind.Expression)
                {
                    bool subjectProblem = CheckSubjects(entry, checks);
                    // The "captures no markups" warning is left out when a subject warning already
                    // explains it, or when the row takes its value from other rows.
                    if (!subjectProblem && !row.UsesRowReferences && row.Markups.Count == 0)
                    {
                        checks.Add(new EstimateCheck(EstimateCheckSeverity.Warning, Label(entry) + ": заявката не хваща нито една маркировка") { Row = entry.Model });
                    }
                    CheckUnit(entry, checks);
                }
            }
            foreach (KeyValuePair<string, List<RowEntry>> group in _byCode)
            {
                if (group.Value.Count > 1)
                {
                    // One warning per repeated code, attached to the second row that carries it.
                    checks.Add(new EstimateCheck(EstimateCheckSeverity.Warning, "Кодът " + group.Value[0].Code + " е повторен в " + group.Value.Count + " реда") { Row = group.Value[1].Model });
                }
            }
            // Uncovered markups are reported only when at least one row has a query, so an
            // estimate with no queries does not list every markup.
            if (_entries.Any(x => x.Query != null))
            {
                HashSet<MarkupModel> covered = new HashSet<MarkupModel>();
                foreach (RowEntry entry in _entries)
                {
                    covered.UnionWith(entry.Result.Markups);
                    // Markups captured by expanded child rows also count as covered.
                    foreach (EstimateRowResult child in entry.Result.Children) covered.UnionWith(child.Markups);
                }
                // Uncovered markups are grouped by trimmed subject, case-insensitively, into one
                // warning per subject that lists those markups.
                foreach (IGrouping<string, MarkupModel> group in _measuredMarkups.Where(x => !covered.Contains(x)).GroupBy(x => (x.Subject ?? string.Empty).Trim(), StringComparer.OrdinalIgnoreCase))
                {
                    int count = group.Count();
                    EstimateCheck check = new EstimateCheck(EstimateCheckSeverity.Warning,
                        "„" + (group.Key.Length == 0 ? "(без предмет)" : group.Key) + "“: " + (count == 1 ? "1 маркировка не е" : count.ToString(CultureInfo.InvariantCulture) + " маркировки не са") + " в нито един ред");
                    check.Markups.AddRange(group);
                    checks.Add(check);
                }
            }
            result.Checks.AddRange(checks.Where(x => x.Severity == EstimateCheckSeverity.Error));
            result.Checks.AddRange(checks.Where(x => x.Severity != EstimateCheckSeverity.Error));
        }

        /// <summary>Проверява дали предметите в заявката ги има сред маркировките.</summary>
        bool CheckSubjects(RowEntry entry, List<EstimateCheck> checks)
        {
            // Collects the subject arguments of aggregates that use the subject shortcut and of
            // every NetExpr. Only constant texts are tested against _subjects with
            // ValueOps.AreEqual, and computed subjects are skipped. Returns true when any subject
            // warning was added.
            bool found = false;
            List<KeyValuePair<Expr, string>> subjects = new List<KeyValuePair<Expr, string>>();
            foreach (AggregateExpr aggregate in Find<AggregateExpr>(entry.Query.Expression))
            {
                if (aggregate.Source != null && aggregate.Source.IsSubjectShortcut)
                {
                    foreach (Expr argument in aggregate.Source.Subjects)
                    {
                        subjects.Add(new KeyValuePair<Expr, string>(argument, ConstantText(argument)));
                    }
                }
            }
            foreach (NetExpr net in Find<NetExpr>(entry.Query.Expression))
            {
                subjects.Add(new KeyValuePair<Expr, string>(net.Subject, ConstantText(net.Subject)));
            }
            foreach (KeyValuePair<Expr, string> item in subjects)
            {
                string pattern = item.Value;
                if (string.IsNullOrWhiteSpace(pattern)) continue;
                pattern = pattern.Trim();
                bool hit = _subjects.Any(x => ValueOps.AreEqual(x, pattern, true));
                if (!hit)
                {
                    string closest = ClosestSubject(pattern);
                    string message = Label(entry) + ": няма маркировки с предмет „" + pattern + "“";
                    if (closest != null) message += " - може би „" + closest + "“?";
                    // The diagnostic is a warning placed on the subject argument itself, not on
                    // the whole query.
                    checks.Add(new EstimateCheck(EstimateCheckSeverity.Warning, message) { Row = entry.Model, Diagnostic = new ScriptDiagnostic(DiagnosticSeverity.Warning, message, item.Key.Line, item.Key.Column, item.Key.Offset, item.Key.Length) });
                    found = true;
                }
            }
            return found;
        }

        string ClosestSubject(string pattern)
        {
            // Without a wildcard, the nearest whole known subject is returned. With * or ?, only
            // the text before the first wildcard is compared with known-subject prefixes of one
            // fewer, equal and one more characters, and the rest of the pattern is then
            // re-appended. Example: for "Baem*" the head "Baem" is compared with prefixes of
            // lengths 3, 4 and 5, giving "Beam*" if "Beam" is closest.
            int wild = pattern.IndexOfAny(new[] { '*', '?' });
            if (wild < 0) return TextDistance.Closest(pattern, _subjects);
            string head = pattern.Substring(0, wild);
            // A pattern that starts with a wildcard gives no suggestion.
            if (head.Trim().Length == 0) return null;
            List<int> lengths = new[] { head.Length - 1, head.Length, head.Length + 1 }.Where(x => x > 0).ToList();
            List<string> prefixes = _subjects.SelectMany(x => lengths.Select(n => x.Length > n ? x.Substring(0, n) : x)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            string closest = TextDistance.Closest(head, prefixes);
            return closest == null ? null : closest + pattern.Substring(wild);
        }

        void CheckUnit(RowEntry entry, List<EstimateCheck> checks)
        {
            // Warns only when the unit's dimension is known, the query's is known and not a bare
            // scalar, and the two differ; the message names the field that set the query's
            // dimension.
            QuantityDimension unit = EstimateUnits.DimensionOf(entry.Unit);
            if (unit == QuantityDimension.Unknown) return;
            string field;
            QuantityDimension query = InferDimension(entry.Query.Expression, out field);
            if (query == QuantityDimension.Unknown || query == QuantityDimension.Scalar || query == unit) return;
            checks.Add(new EstimateCheck(EstimateCheckSeverity.Warning,
                Label(entry) + ": мярката „" + entry.Unit + "“ не отговаря на заявката - " + field + " дава " + EstimateUnits.UnitName(query)) { Row = entry.Model });
        }

        static QuantityDimension InferDimension(Expr expr, out string field)
        {
            // Works bottom-up. A numeric literal is Scalar, a field takes
            // EstimateUnits.DimensionOfField, and a count or headless aggregate is Count while a
            // sum follows its head. Unary minus keeps the dimension. For example, a field of
            // dimension D times 2 gives D with that field named, while a field of dimension D
            // times a field of dimension E gives Unknown, so no warning is raised.
            field = null;
            if (expr == null) return QuantityDimension.Unknown;
            LiteralExpr literal = expr as LiteralExpr;
            if (literal != null) return literal.Value is double ? QuantityDimension.Scalar : QuantityDimension.Unknown;
            FieldExpr fieldExpr = expr as FieldExpr;
            if (fieldExpr != null)
            {
                field = fieldExpr.Name;
                return EstimateUnits.DimensionOfField(fieldExpr.Name);
            }
            AggregateExpr aggregate = expr as AggregateExpr;
            if (aggregate != null)
            {
                if (aggregate.Kind == AggregateKind.Count || aggregate.Head == null) { field = "БРОЙ"; return QuantityDimension.Count; }
                return InferDimension(aggregate.Head, out field);
            }
            UnaryExpr unary = expr as UnaryExpr;
            if (unary != null)
            {
                return unary.Operator == UnaryOperator.Negate ? InferDimension(unary.Operand, out field) : QuantityDimension.Unknown;
            }
            BinaryExpr binary = expr as BinaryExpr;
            if (binary == null) return QuantityDimension.Unknown;
            string leftField, rightField;
            QuantityDimension left = InferDimension(binary.Left, out leftField);
            QuantityDimension right = InferDimension(binary.Right, out rightField);
            switch (binary.Operator)
            {
                case BinaryOperator.Add:
                case BinaryOperator.Subtract:
                    // Equal sides keep their dimension, so two scalars give Scalar and two
                    // unknowns give Unknown; a scalar side defers to the other side.
                    if (left == right || right == QuantityDimension.Scalar) { field = leftField ?? rightField; return left; }
                    if (left == QuantityDimension.Scalar) { field = rightField; return right; }
                    return QuantityDimension.Unknown;
                case BinaryOperator.Multiply:
                    if (right == QuantityDimension.Scalar) { field = leftField; return left; }
                    if (left == QuantityDimension.Scalar) { field = rightField; return right; }
                    return QuantityDimension.Unknown;
                case BinaryOperator.Divide:
                    // Only division by a scalar keeps the left dimension; a dimensioned divisor
                    // makes the result Unknown.
                    if (right == QuantityDimension.Scalar) { field = leftField; return left; }
                    return QuantityDimension.Unknown;
                default:
                    return QuantityDimension.Unknown;
            }
        }

        static string ConstantText(Expr expr)
        {
            // Returns constant text from a text expression or a string literal, and null
            // otherwise, so CheckSubjects skips computed subjects.
            TextExpr text = expr as TextExpr;
            if (text != null) return text.ConstantValue;
            LiteralExpr literal = expr as LiteralExpr;
            return literal == null ? null : literal.Value as string;
        }

        static string Label(RowEntry entry)
        {
            // Prefers the code, then the name cut to 40 characters plus an ellipsis, then a fixed
            // text.
            if (entry.Code.Length > 0) return "Ред " + entry.Code;
            if (entry.Name.Length > 0) return "Ред „" + (entry.Name.Length > 40 ? entry.Name.Substring(0, 40) + "…" : entry.Name) + "“";
            return "Ред без код";
        }

        // =====================================================================
        //  Обхождане на дървото
        // =====================================================================

        static IEnumerable<T> Find<T>(Expr expr) where T : Expr
        {
            // Walks the tree depth-first, children before the node and left before right. An
            // aggregate is searched only through its Head, so First() in Evaluate returns the
            // leftmost, deepest match.
            if (expr == null) yield break;
            if (expr is AggregateExpr)
            {
                if (((AggregateExpr)expr).Head != null)
                    foreach (T item in Find<T>(((AggregateExpr)expr).Head)) yield return item;
            }
            else
            {
                foreach (Expr child in expr.GetChildren())
                    foreach (T item in Find<T>(child)) yield return item;
            }
            if (expr is T)
            {
                yield return (T)expr;
            }
        }

        static ScriptDiagnostic ErrorAt(Node node, string message)
        {
            return node == null
                ? new ScriptDiagnostic(DiagnosticSeverity.Error, message, 1, 0, 0, 0)
                : new ScriptDiagnostic(DiagnosticSeverity.Error, message, node.Line, node.Column, node.Offset, node.Length);
        }

        /// <summary>
        /// Mutable per-row state. The model's text is trimmed once in the constructor, Query and
        /// ParseError come from the parse phase, and Result, InProgress and CycleMessage are reset
        /// on every run.
        /// </summary>
        sealed class RowEntry
        {
            public EstimateRowModel Model;
            public int Index;
            public string Code;
            public string Name;
            public string Unit;
            public string QueryText;
            public int Decimals;
            public bool RoundUp;
            public EstimateQuery Query;
            public ScriptDiagnostic ParseError;
            public EstimateRowResult Result;
            public bool InProgress;
            public string CycleMessage;

            /// <summary>
            /// A row is blank only when code, name, unit and query text are all empty after
            /// trimming.
            /// </summary>
            public bool IsBlank { get { return Code.Length == 0 && Name.Length == 0 && Unit.Length == 0 && QueryText.Length == 0; } }
        }

        sealed class CaptureSet : ICollection<ScriptRecord>
        {
            /// <summary>
            /// Keeps records in insertion order without duplicates; it is handed to the environment
            /// as CapturedRows. The HashSet answers membership and the List keeps the order, so a
            /// record captured twice in one evaluation appears once.
            /// </summary>
            readonly HashSet<ScriptRecord> _set = new HashSet<ScriptRecord>();
            readonly List<ScriptRecord> _records = new List<ScriptRecord>();

            public List<ScriptRecord> Records { get { return _records; } }
            public List<MarkupModel> Markups
            {
                get
                {
                    // Rebuilt on every read: the distinct MarkupModel sources in capture order,
                    // with other source kinds skipped.
                    HashSet<MarkupModel> set = new HashSet<MarkupModel>();
                    List<MarkupModel> result = new List<MarkupModel>();
                    foreach (ScriptRecord record in _records)
                    {
                        MarkupModel markup = record.Source as MarkupModel;
                        if (markup != null && set.Add(markup)) result.Add(markup);
                    }
                    return result;
                }
            }
            public int Count { get { return _records.Count; } }
            public bool IsReadOnly { get { return false; } }
            public void Add(ScriptRecord item)
            {
                // Null items and records already held are ignored, so both inner collections
                // always hold the same records.
                if (item != null && _set.Add(item)) _records.Add(item);
            }
            public void Clear() { _set.Clear(); _records.Clear(); }
            public bool Contains(ScriptRecord item) { return item != null && _set.Contains(item); }
            public void CopyTo(ScriptRecord[] array, int arrayIndex) { _records.CopyTo(array, arrayIndex); }
            public bool Remove(ScriptRecord item)
            {
                if (item == null || !_set.Remove(item)) return false;
                // Runs only after the HashSet confirms membership, keeping the two collections in
                // step.
                _records.Remove(item);
                return true;
            }
            public IEnumerator<ScriptRecord> GetEnumerator() { return _records.GetEnumerator(); }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
