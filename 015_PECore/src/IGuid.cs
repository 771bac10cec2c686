/*
 * Requires a string Guid property that can be both read and written.
 */
using System;

namespace PECore
{
    public interface IGuid
    {
        string Guid { get; set; }
    }
}
