/*
 * Defines the syntax tree the parser builds: query and widget expressions, function declarations,
 * the plugin header with its rights, estimate templates, and one statement class per control-flow,
 * output, estimate, schedule or file command. ScriptProgram is the root and owns the header,
 * functions, top-level body, templates and diagnostics. Every collection property is created in a
 * constructor and has a private setter, so it is never null and is filled by adding to it. Query
 * and widget nodes list their subexpressions through GetChildren, while statement nodes only hold
 * fields.
 */
using System;
using System.Collections.Generic;

namespace SysaRio
{
    // ---- Изрази и узли ----------------------------------------------------

    public sealed class SelectExpr : Expr
    {
        public SelectExpr() {
            Projections = new List<Projection>();
            GroupBy = new List<Expr>();
            OrderBy = new List<OrderKey>();
        }
        public List<Projection> Projections { get; private set; }
        public QuerySource Source { get; set; }
        public Expr Where { get; set; }
        public List<Expr> GroupBy { get; private set; }
        public List<OrderKey> OrderBy { get; private set; }
        public Expr Take { get; set; }

        /// <summary>
        /// Lists subexpressions in clause order: projections, source table, source subjects,
        /// filter, grouping keys, order keys, then the row limit. Optional clauses that are null
        /// are skipped, so a query with only projections yields just their expressions.
        /// </summary>
        public override IEnumerable<Expr> GetChildren()
        {
            var list = new List<Expr>();
            foreach (var p in Projections) { list.Add(p.Expression); }
            if (Source != null) {
                if (Source.Table != null) { list.Add(Source.Table); }
                // AddRange throws on a null collection, so a non-null Source must carry a non-null
                // Subjects list here.
                list.AddRange(Source.Subjects);
            }
            if (Where != null) { list.Add(Where); }
            list.AddRange(GroupBy);
            foreach (var o in OrderBy) { list.Add(o.Expression); }
            if (Take != null) { list.Add(Take); }
            return list;
        }
    }

    /// <summary>
    /// Holds a single field with an optional source and filter; unlike SelectExpr it has no
    /// projection, grouping, ordering or limit clauses.
    /// </summary>
    public sealed class DistinctExpr : Expr
    {
        public Expr Field { get; set; }
        public QuerySource Source { get; set; }
        public Expr Where { get; set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // Field is always listed first, even when null, and only the table of Source is
            // listed, not its subjects.
            var list = new List<Expr> { Field };
            if (Source != null && Source.Table != null) { list.Add(Source.Table); }
            if (Where != null) { list.Add(Where); }
            return list;
        }
    }

    public sealed class NetExpr : Expr
    {
        public Expr Subject { get; set; }
        /// <summary>
        /// Always returns a one-element array, so a null Subject shows up as a null child.
        /// </summary>
        public override IEnumerable<Expr> GetChildren() { return new[] { Subject }; }
    }

    /// <summary>Препратка към ред по кода му.</summary>
    public sealed class RowRefExpr : Expr
    {
        public string Code { get; set; }
    }

    public sealed class WidgetExpr : Expr
    {
        public WidgetKind Kind { get; set; }
        public Expr Label { get; set; }
        public Expr Options { get; set; }
        public Expr Minimum { get; set; }
        public Expr Maximum { get; set; }
        public Expr Step { get; set; }
        public Expr Initial { get; set; }
        public Expr Key { get; set; }
        public Expr FileTypes { get; set; }
        public bool Multiple { get; set; }
        /// <summary>
        /// Collects only the expression-valued settings that are set, in the fixed order Label to
        /// FileTypes; Kind and Multiple are plain values and never appear as children.
        /// </summary>
        public override IEnumerable<Expr> GetChildren() {
            var list = new List<Expr>();
            foreach (var e in new[] { Label, Options, Minimum, Maximum, Step, Initial, Key, FileTypes }) {
                if (e != null) { list.Add(e); }
            }
            return list;
        }
    }

    public sealed class Parameter
    {
        public string Name { get; set; }
        public Expr Default { get; set; }
    }

    /// <summary>
    /// Derives from Node rather than Stmt, so a declaration cannot sit inside a Block; declarations
    /// are kept in ScriptProgram.Functions instead.
    /// </summary>
    public sealed class FunctionDecl : Node
    {
        public FunctionDecl() { Parameters = new List<Parameter>(); }
        public string Name { get; set; }
        public List<Parameter> Parameters { get; private set; }
        public Block Body { get; set; }
    }

    /// <summary>
    /// Where and Rights start as empty lists, so the rights checks below work on a header that
    /// declared none and simply return false.
    /// </summary>
    public sealed class PluginHeader
    {
        public PluginHeader() { Where = new List<string>(); Rights = new List<string>(); }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public List<string> Where { get; private set; }
        public List<string> Rights { get; private set; }
        public int? TimeLimit { get; set; }
        /// <summary>
        /// A header counts as a plugin only when Name is neither null nor empty; the other fields
        /// play no part.
        /// </summary>
        public bool IsPlugin { get { return !String.IsNullOrEmpty(Name); } }
        /// <summary>
        /// Rights are matched by exact, case-sensitive string equality against the list entries, so
        /// a right spelled any other way grants nothing.
        /// </summary>
        public bool CanWriteEstimate { get { return Rights.Contains("ЗАПИС В СМЕТКА"); } }
        public bool CanUseFiles { get { return Rights.Contains("ФАЙЛОВЕ"); } }
        public bool CanWriteSchedule { get { return Rights.Contains("ЗАПИС В ГРАФИК"); } }
        /// <summary>
        /// Any one of the three rights above makes this true; a header with no rights, or only
        /// other rights, gives false.
        /// </summary>
        public bool NeedsApproval { get { return CanWriteEstimate || CanWriteSchedule || CanUseFiles; } }
    }

    public sealed class EstimateQuery
    {
        public EstimateQueryKind Kind { get; set; }
        public Expr Expression { get; set; }
        public Expr GroupField { get; set; }
        public int Decimals { get; set; }
        public bool RoundUp { get; set; }
        public double ManualValue { get; set; }
        public string ManualNote { get; set; }
    }

    public sealed class EstimateTemplateRow : Node
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public EstimateQuery Query { get; set; }
        public string QueryText { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Templates nest as template, then sections, then rows; each level creates its child list
    /// empty in its constructor.
    /// </summary>
    public sealed class EstimateTemplateSection
    {
        public EstimateTemplateSection() { Rows = new List<EstimateTemplateRow>(); }
        public string Name { get; set; }
        public List<EstimateTemplateRow> Rows { get; private set; }
    }

    public sealed class EstimateTemplate : Node
    {
        public EstimateTemplate() { Sections = new List<EstimateTemplateSection>(); }
        public string Name { get; set; }
        public List<EstimateTemplateSection> Sections { get; private set; }
    }

    /// <summary>
    /// Header, Body and every list are created in the constructor, so a consumer can read them
    /// without null checks even when the script was empty.
    /// </summary>
    public sealed class ScriptProgram
    {
        public ScriptProgram() {
            Header = new PluginHeader();
            Functions = new List<FunctionDecl>();
            Body = new Block();
            Templates = new List<EstimateTemplate>();
            Diagnostics = new List<ScriptDiagnostic>();
        }
        public SourceText Source { get; set; }
        public PluginHeader Header { get; private set; }
        public List<FunctionDecl> Functions { get; private set; }
        public Block Body { get; private set; }
        public List<EstimateTemplate> Templates { get; private set; }
        public List<ScriptDiagnostic> Diagnostics { get; private set; }
        /// <summary>
        /// True as soon as one diagnostic has Error severity; an empty list or one holding only
        /// other severities gives false.
        /// </summary>
        public bool HasErrors { get { return Diagnostics.Exists(delegate(ScriptDiagnostic x) { return x.Severity == DiagnosticSeverity.Error; }); } }
    }

    // ---- Оператори --------------------------------------------------------

    public abstract class Stmt : Node { }

    /// <summary>
    /// Not a Stmt itself, so blocks nest only through statement fields such as Body, Blocks or
    /// Else.
    /// </summary>
    public sealed class Block
    {
        public Block() { Statements = new List<Stmt>(); }
        public List<Stmt> Statements { get; private set; }
    }

    /// <summary>
    /// The lexer emits separate PlusAssign and MinusAssign tokens for "+=" and "-=", and the
    /// assignment kind is held in Operator.
    /// </summary>
    public sealed class AssignStmt : Stmt
    {
        public Expr Target { get; set; }
        public AssignOperator Operator { get; set; }
        public Expr Value { get; set; }
    }

    public sealed class ExprStmt : Stmt
    {
        public Expr Expression { get; set; }
    }

    public sealed class IfStmt : Stmt
    {
        /// <summary>
        /// Conditions and Blocks are separate lists, so a condition and its block must be added
        /// together to keep their indexes matching.
        /// </summary>
        public IfStmt() { Conditions = new List<Expr>(); Blocks = new List<Block>(); }
        public List<Expr> Conditions { get; private set; }
        public List<Block> Blocks { get; private set; }
        public Block Else { get; set; }
    }

    public sealed class ForEachStmt : Stmt
    {
        public string Variable { get; set; }
        public Expr Source { get; set; }
        public Block Body { get; set; }
    }

    public sealed class ForRangeStmt : Stmt
    {
        public string Variable { get; set; }
        public Expr From { get; set; }
        public Expr To { get; set; }
        public Expr Step { get; set; }
        public Block Body { get; set; }
    }

    public sealed class WhileStmt : Stmt
    {
        public Expr Condition { get; set; }
        public Block Body { get; set; }
    }

    public sealed class BreakStmt : Stmt { }

    public sealed class ContinueStmt : Stmt { }

    /// <summary>
    /// A clause can hold a list of values, a comparison Operator, or a Low and High pair; Values is
    /// created empty, so it is non-null even for clause kinds that leave it unused.
    /// </summary>
    public sealed class CaseClause : Node
    {
        public CaseClause() { Values = new List<Expr>(); }
        public CaseKind Kind { get; set; }
        public List<Expr> Values { get; private set; }
        public BinaryOperator Operator { get; set; }
        public Expr Low { get; set; }
        public Expr High { get; set; }
        public Block Body { get; set; }
    }

    public sealed class SwitchStmt : Stmt
    {
        public SwitchStmt() { Cases = new List<CaseClause>(); }
        public Expr Value { get; set; }
        public List<CaseClause> Cases { get; private set; }
        public Block Else { get; set; }
    }

    /// <summary>
    /// Names are plain strings rather than expressions.
    /// </summary>
    public sealed class GlobalStmt : Stmt
    {
        public GlobalStmt() { Names = new List<string>(); }
        public List<string> Names { get; private set; }
    }

    public sealed class ReturnStmt : Stmt
    {
        public Expr Value { get; set; }
    }

    public sealed class TryStmt : Stmt
    {
        public Block Body { get; set; }
        /// <summary>
        /// The error variable is stored as a plain name, not an expression.
        /// </summary>
        public string ErrorVariable { get; set; }
        public Block Handler { get; set; }
    }

    public sealed class StopStmt : Stmt
    {
        public Expr Message { get; set; }
    }

    public sealed class LogStmt : Stmt
    {
        public LogStmt() { Values = new List<Expr>(); }
        public List<Expr> Values { get; private set; }
    }

    public sealed class TextElementStmt : Stmt
    {
        public TextElementKind Kind { get; set; }
        public Expr Value { get; set; }
    }

    public sealed class MetricStmt : Stmt
    {
        public Expr Label { get; set; }
        public Expr Value { get; set; }
        public Expr Unit { get; set; }
    }

    public sealed class TableStmt : Stmt
    {
        public Expr Value { get; set; }
    }

    public sealed class SvgStmt : Stmt
    {
        public Expr Value { get; set; }
    }

    public sealed class ChartStmt : Stmt
    {
        public ChartKind Kind { get; set; }
        public Expr Table { get; set; }
        public Expr Axis { get; set; }
        public Expr Value { get; set; }
    }

    public sealed class MessageStmt : Stmt
    {
        public MessageKind Kind { get; set; }
        public Expr Text { get; set; }
    }

    public sealed class DividerStmt : Stmt { }

    public sealed class ColumnsStmt : Stmt
    {
        public Expr Count { get; set; }
        public Block Body { get; set; }
    }

    public sealed class SectionStmt : Stmt
    {
        public Expr Title { get; set; }
        public bool IsOpen { get; set; }
        public Block Body { get; set; }
    }

    public sealed class TabsStmt : Stmt
    {
        /// <summary>
        /// Titles and Bodies are separate lists, so each tab title must be added together with its
        /// body to keep their indexes matching.
        /// </summary>
        public TabsStmt() { Titles = new List<Expr>(); Bodies = new List<Block>(); }
        public List<Expr> Titles { get; private set; }
        public List<Block> Bodies { get; private set; }
    }

    public sealed class ShowStmt : Stmt
    {
        public Expr Value { get; set; }
    }

    public sealed class AddEstimateRowStmt : Stmt
    {
        public Expr Code { get; set; }
        public Expr Name { get; set; }
        public Expr Unit { get; set; }
        public Expr Quantity { get; set; }
        public Expr Note { get; set; }
    }

    public sealed class ExportStmt : Stmt
    {
        public Expr Table { get; set; }
        public Expr FileName { get; set; }
    }

    public sealed class ProgressStmt : Stmt
    {
        public Expr Percent { get; set; }
        public Expr Text { get; set; }
    }

    public sealed class MoveTaskStmt : Stmt
    {
        public Expr Task { get; set; }
        public Expr Day { get; set; }
    }

    public sealed class ChangeStmt : Stmt
    {
        public Expr Row { get; set; }
        /// <summary>
        /// Field is a plain name, while Row, Target and Value are expressions.
        /// </summary>
        public string Field { get; set; }
        public Expr Target { get; set; }
        public Expr Value { get; set; }
    }

    public sealed class ConvertFileStmt : Stmt
    {
        public Expr Source { get; set; }
        public Expr Target { get; set; }
        public Expr Kind { get; set; }
    }
}
