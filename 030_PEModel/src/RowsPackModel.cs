/*
 * Holds a serializable list of estimate rows, of any RowBase subtype, as one unit.
 */
using System.Collections.Generic;

namespace PEModel
{
    [System.Serializable]
    public class RowsPackModel
    {
        public RowsPackModel()
        {
            Rows = new List<RowBase>();
        }

        public List<RowBase> Rows { get; set; }
    }
}
