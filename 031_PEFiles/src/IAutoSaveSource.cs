/*
 * What AutoSaveService needs from the document it protects: the content to write now, or null when
 * nothing is unsaved, and a notice when an autosaved copy no longer matters.
 */
using System;

namespace PEFiles
{
    public interface IAutoSaveSource
    {
        AutoSaveContent GetAutoSaveContent();

        /// <summary>
        /// Raised when the document has been saved, opened or otherwise reads as unchanged, so the
        /// copy of the running session can be dropped.
        /// </summary>
        event EventHandler AutoSaveObsolete;
    }
}
