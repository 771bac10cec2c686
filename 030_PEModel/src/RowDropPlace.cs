/*
 * Gives where a dragged row is placed relative to its target row.
 */
using PECore;

namespace PEModel
{
    public enum RowDropPlace
    {
        Before,
        Inside,
        After
    }
}
