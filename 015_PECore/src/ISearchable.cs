/*
 * Requires a title, a short description and a list of hint strings, all through getters.
 */
using System.Collections.Generic;

namespace PECore
{
    public interface ISearchable
    {
        string Title { get; }

        string ShortDescription { get; }

        List<string> Hints { get; }
    }
}
