/*
 * An autosaved copy left behind by a session that did not end normally: where the copy is, what
 * kind of document it holds, the file it came from, its title and when it was written. The
 * session keeps it next to the copy, written with XMLSerializingService.
 */
using System;

namespace PEFiles
{
    public class RecoveryModel
    {
        public string AutoSavePath { get; set; }

        public string Kind { get; set; }

        public string OriginalPath { get; set; }

        public string Title { get; set; }

        public DateTime SavedAt { get; set; }
    }
}
