/*
 * One autosave snapshot. A secondary document hands over its Bytes; the estimate hands over Write,
 * which serializes the live model to the path it is given. Kind is the document's extension, or
 * "pe7" for the estimate, and chooses the loader on recovery.
 */
using System;

namespace PEFiles
{
    public class AutoSaveContent
    {
        public string Kind { get; set; }

        /// <summary>
        /// The path the document was opened from or saved to; empty for a document never saved.
        /// </summary>
        public string OriginalPath { get; set; }

        public string Title { get; set; }

        public byte[] Bytes { get; set; }

        /// <summary>
        /// Used when Bytes is null.
        /// </summary>
        public Action<string> Write { get; set; }
    }
}
