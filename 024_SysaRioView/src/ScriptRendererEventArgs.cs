/*
 * Event arguments: a key with an entered value, a pressed button's key, and a source object with a
 * table name.
 */
using System;

namespace SysaRioView;

public sealed class ScriptValueEventArgs : EventArgs
{
    public ScriptValueEventArgs(string key, object? value) { Key = key; Value = value; }
    public string Key { get; }
    public object? Value { get; }
}

public sealed class ScriptButtonEventArgs : EventArgs
{
    public ScriptButtonEventArgs(string key) { Key = key; }
    public string Key { get; }
}

public sealed class ScriptSourceEventArgs : EventArgs
{
    public ScriptSourceEventArgs(object? source, string table) { Source = source; Table = table; }
    public object? Source { get; }
    public string Table { get; }
}
