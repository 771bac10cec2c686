/*
 * Enumerations naming the binary operators, aggregate functions, assignment forms and case kinds
 * of script expressions.
 */
namespace SysaRio
{
    public enum BinaryOperator
    {
        Add, Subtract, Multiply, Divide, Modulo, Power, Concat,
        Equal, NotEqual, Less, LessOrEqual, Greater, GreaterOrEqual,
        In, Contains, StartsWith, And, Or
    }
    public enum AggregateKind { Sum, Count, Average, Min, Max }
    public enum AssignOperator { Set, Add, Subtract }
    public enum CaseKind { Values, Compare, Between }
}
