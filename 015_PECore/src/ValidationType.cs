namespace PECore
{
    /// <summary>
    /// Four validation levels, None 0 to FatalError 3, rising with severity.
    /// </summary>
    public enum ValidationType
    {
        None = 0,
        Warning = 1,
        Error = 2,
        FatalError = 3
    }
}
