/*
 * Holds one choice of data for a trial run of a script: a file path, a display title and a place,
 * where None stands for running without data.
 */
namespace SysaRioView
{
    /// <summary>
    /// <para>Избор на данни за пробно пускане на скрипт: файл, заглавие и място.</para>
    /// </summary>
    public sealed class PreviewChoice
    {
        /// <summary>Без данни.</summary>
        public static readonly PreviewChoice None = new PreviewChoice(null, "Без данни", null);

        public PreviewChoice(string filePath, string title, string place)
        {
            FilePath = filePath;
            Title = title ?? string.Empty;
            Place = place;
        }

        public string FilePath { get; private set; }
        public string Title { get; private set; }
        public string Place { get; private set; }

        /// <summary>
        /// None and any other instance with a null path count as having no data.
        /// </summary>
        public bool IsNone { get { return FilePath == null; } }

        /// <summary>
        /// Equality uses only the file path and ignores case, so two choices for the same file with
        /// different titles are equal, and all null-path choices equal each other.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as PreviewChoice;
            return other != null && string.Equals(FilePath, other.FilePath, System.StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Upper-casing before hashing gives paths that differ only in case the same hash,
            // matching Equals.
            return FilePath == null ? 0 : FilePath.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            // WPF lists show this title for items without a template.
            return Title;
        }
    }
}
