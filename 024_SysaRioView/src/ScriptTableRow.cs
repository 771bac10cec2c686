/*
 * A row of output table values with its source object: a null array becomes empty, and an
 * out-of-range index reads null instead of throwing.
 */
namespace SysaRioView;

/// <summary>Ред от изходна таблица.</summary>
public sealed class ScriptTableRow
{
    public ScriptTableRow(object?[] values, object source)
    {
        Values = values ?? System.Array.Empty<object?>();
        Source = source;
    }

    public object?[] Values { get; }

    public object Source { get; }

    public object? this[int index]
    {
        get
        {
            if (index < 0 || index >= Values.Length) return null;
            return Values[index];
        }
    }
}
