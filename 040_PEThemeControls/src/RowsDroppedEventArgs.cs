/*
 * Data of a row drag and drop inside a PEDataGrid: the dragged rows in display order, the row they
 * were dropped on and where relative to it. RowsDropping handlers set Cancel to refuse the drop.
 */
using System;
using System.Collections.Generic;

namespace PETheme.Controls
{
    public class RowsDroppedEventArgs : EventArgs
    {
        public RowsDroppedEventArgs(IList<object> items, object target, RowDropPosition position)
        {
            Items = items;
            Target = target;
            Position = position;
        }

        public IList<object> Items { get; private set; }

        public object Target { get; private set; }

        public RowDropPosition Position { get; private set; }

        public bool Cancel { get; set; }
    }
}
