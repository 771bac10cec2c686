/*
 * Defines the syntax tree. Every node stores an offset, length, line and column copied from tokens
 * or from an earlier node. Expression nodes expose their subexpressions through GetChildren, so a
 * walker can visit the whole tree without knowing each node type. Query parts (QuerySource,
 * AggregateExpr) reuse the same base classes, while Projection and OrderKey are plain holders
 * pairing an expression with an alias or a direction. Name-like nodes store only a string and have
 * no children.
 */
using System;
using System.Collections.Generic;

namespace SysaRio
{
    /// <summary>Базов възел на синтактичното дърво с позиция в изходния текст.</summary>
    public abstract class Node
    {
        /// <summary>Отместване и брой знаци в изходния текст (0 базирани).</summary>
        public int Offset { get; set; }
        public int Length { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }

        /// <summary>
        /// Exclusive end offset, one past the last character covered.
        /// </summary>
        public int End
        {
            get { return Offset + Length; }
        }

        /// <summary>
        /// The span of exactly one token.
        /// </summary>
        internal void SetSpan(Token token)
        {
            Offset = token.Offset;
            Length = token.Length;
            Line = token.Line;
            Column = token.Column;
        }

        /// <summary>
        /// Covers the text from the start of first up to an exclusive end offset and takes its
        /// position from first; an end before the start gives length 0 rather than a negative
        /// length.
        /// </summary>
        internal void SetSpan(Node first, int end)
        {
            Offset = first.Offset;
            Line = first.Line;
            Column = first.Column;
            Length = Math.Max(0, end - first.Offset);
        }

        /// <summary>
        /// Same as the node overload, but starting at a token.
        /// </summary>
        internal void SetSpan(Token first, int end)
        {
            Offset = first.Offset;
            Line = first.Line;
            Column = first.Column;
            Length = Math.Max(0, end - first.Offset);
        }
    }

    /// <summary>Базов израз; помни дали е бил в скоби.</summary>
    public abstract class Expr : Node
    {
        /// <summary>
        /// Parentheses leave no node of their own, so this flag records them on the inner
        /// expression.
        /// </summary>
        public bool IsParenthesized { get; set; }

        /// <summary>Вложените изрази.</summary>
        public virtual IEnumerable<Expr> GetChildren()
        {
            // Leaf expressions have no children; each call returns a new empty array.
            return new Expr[0];
        }
    }

    /// <summary>Константа с изходния ѝ запис.</summary>
    public sealed class LiteralExpr : Expr
    {
        public object Value { get; set; }
        public string Raw { get; set; }
    }

    /// <summary>Част от съставен текст: литерал или израз.</summary>
    public sealed class TextSegment
    {
        /// <summary>
        /// GetChildren and ConstantValue tell segment kinds apart only by whether Expression is
        /// null.
        /// </summary>
        public string Literal { get; set; }
        public Expr Expression { get; set; }
    }

    /// <summary>Съставен текст от сегменти.</summary>
    public sealed class TextExpr : Expr
    {
        public TextExpr()
        {
            Segments = new List<TextSegment>();
        }

        public List<TextSegment> Segments { get; private set; }

        /// <summary>Текстът, ако няма вмъкнати изрази; иначе null.</summary>
        public string ConstantValue
        {
            get
            {
                // No segments give empty text, and a single segment without an expression gives
                // its literal. An embedded expression, or several literal segments, makes the
                // value non-constant (null).
                if (Segments.Count == 0)
                {
                    return string.Empty;
                }

                return Segments.Count == 1 && Segments[0].Expression == null
                    ? Segments[0].Literal
                    : null;
            }
        }

        public override IEnumerable<Expr> GetChildren()
        {
            // Only expression segments become children; literal text is skipped.
            List<Expr> children = new List<Expr>();
            foreach (TextSegment segment in Segments)
            {
                if (segment.Expression != null)
                {
                    children.Add(segment.Expression);
                }
            }

            return children;
        }
    }

    /// <summary>
    /// Литерал на списък („[1; 2; 3]“).
    /// </summary>
    public sealed class ListExpr : Expr
    {
        public ListExpr()
        {
            Items = new List<Expr>();
        }

        public List<Expr> Items { get; private set; }

        /// <summary>Суровият вътрешен текст.</summary>
        public string RawInner { get; set; }

        /// <summary>Дали е в контекст на ред.</summary>
        public bool InRowContext { get; set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // Returns the Items list itself, not a copy.
            return Items;
        }
    }

    /// <summary>Литерал на запис с ключове и стойности.</summary>
    public sealed class RecordExpr : Expr
    {
        public RecordExpr()
        {
            Keys = new List<string>();
            Values = new List<Expr>();
        }

        public List<string> Keys { get; private set; }
        public List<Expr> Values { get; private set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // Only Values are children; the keys are plain strings.
            return Values;
        }
    }

    /// <summary>Име.</summary>
    public sealed class NameExpr : Expr
    {
        public string Name { get; set; }
    }

    /// <summary>Поле.</summary>
    public sealed class FieldExpr : Expr
    {
        public string Name { get; set; }
    }

    /// <summary>Колона на текущия ред.</summary>
    public sealed class ColumnExpr : Expr
    {
        public string Name { get; set; }
    }

    /// <summary>Име на таблица.</summary>
    public sealed class TableExpr : Expr
    {
        public string Name { get; set; }
    }

    public sealed class MemoryExpr : Expr
    {
    }

    /// <summary>Достъп до член или колона на израз.</summary>
    public sealed class MemberExpr : Expr
    {
        public Expr Target { get; set; }
        public string Name { get; set; }
        public bool IsColumn { get; set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // Target is the only child; the member name is not an expression.
            return new[] { Target };
        }
    }

    /// <summary>Индексен достъп.</summary>
    public sealed class IndexExpr : Expr
    {
        public Expr Target { get; set; }
        public Expr Index { get; set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // Target comes first, then Index, in source order.
            return new[] { Target, Index };
        }
    }

    /// <summary>Извикване на функция.</summary>
    public sealed class CallExpr : Expr
    {
        public CallExpr()
        {
            Arguments = new List<Expr>();
        }

        public string Name { get; set; }

        /// <summary>Дали е вградена функция.</summary>
        public bool IsBuiltin { get; set; }
        public List<Expr> Arguments { get; private set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // Returns the Arguments list itself; the function name is not a child.
            return Arguments;
        }
    }

    /// <summary>Ключова дума.</summary>
    public sealed class KeywordExpr : Expr
    {
        public string Word { get; set; }
    }

    /// <summary>Унарен израз.</summary>
    public sealed class UnaryExpr : Expr
    {
        public UnaryOperator Operator { get; set; }
        public Expr Operand { get; set; }

        public override IEnumerable<Expr> GetChildren()
        {
            return new[] { Operand };
        }
    }

    /// <summary>Бинарен израз.</summary>
    public sealed class BinaryExpr : Expr
    {
        public BinaryOperator Operator { get; set; }
        public Expr Left { get; set; }
        public Expr Right { get; set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // Left comes before Right, so a walk visits operands in source order.
            return new[] { Left, Right };
        }
    }

    /// <summary>Проверка за диапазон „X МЕЖДУ A И B“.</summary>
    public sealed class BetweenExpr : Expr
    {
        public Expr Value { get; set; }
        public Expr Low { get; set; }
        public Expr High { get; set; }

        public override IEnumerable<Expr> GetChildren()
        {
            // The order Value, Low, High follows the written form "X МЕЖДУ A И B".
            return new[] { Value, Low, High };
        }
    }

    /// <summary>Източник на заявка: таблица и/или субекти.</summary>
    public sealed class QuerySource : Node
    {
        public QuerySource()
        {
            // Starts empty, so the subject list is never null even when only a table is given.
            Subjects = new List<Expr>();
        }

        /// <summary>Таблицата; null при съкратен запис само със субекти.</summary>
        public Expr Table { get; set; }

        /// <summary>Субектите.</summary>
        public List<Expr> Subjects { get; private set; }

        /// <summary>Съкратен ли е записът (без таблица).</summary>
        public bool IsSubjectShortcut
        {
            // Derived from Table, so clearing Table switches the source to the subject-only form.
            get { return Table == null; }
        }
    }

    /// <summary>Агрегатен израз.</summary>
    public sealed class AggregateExpr : Expr
    {
        public AggregateKind Kind { get; set; }

        /// <summary>Главният израз.</summary>
        public Expr Head { get; set; }

        /// <summary>Източникът; null за агрегат без източник.</summary>
        public QuerySource Source { get; set; }

        /// <summary>Условието.</summary>
        public Expr Where { get; set; }

        /// <summary>Съкратена форма ли е.</summary>
        public bool IsShortcut { get; set; }

        /// <summary>Брой без израз.</summary>
        public bool IsBareCount { get; set; }

        /// <summary>Агрегат без източник.</summary>
        public bool IsGroupAggregate
        {
            // Derived from Source: any aggregate without a source counts as a group aggregate.
            get { return Source == null; }
        }

        public override IEnumerable<Expr> GetChildren()
        {
            // Children follow the written order: head, table, subjects, then the filter. Missing
            // parts are skipped rather than added as null.
            List<Expr> children = new List<Expr>();
            if (Head != null)
            {
                children.Add(Head);
            }

            if (Source != null)
            {
                if (Source.Table != null)
                {
                    children.Add(Source.Table);
                }

                children.AddRange(Source.Subjects);
            }

            if (Where != null)
            {
                children.Add(Where);
            }

            return children;
        }
    }

    /// <summary>Колона в резултата.</summary>
    public sealed class Projection
    {
        public Expr Expression { get; set; }

        /// <summary>Псевдонимът.</summary>
        public string Alias { get; set; }
    }

    /// <summary>Ключ за подреждане.</summary>
    public sealed class OrderKey
    {
        /// <summary>
        /// Descending set to false means ascending order by this expression.
        /// </summary>
        public Expr Expression { get; set; }

        /// <summary>В низходящ ред.</summary>
        public bool Descending { get; set; }
    }
}
