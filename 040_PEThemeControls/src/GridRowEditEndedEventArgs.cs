/*
 * Data of PEDataGrid.RowEditEnded: the row item whose edit ended and whether it was committed or
 * cancelled.
 */
using System;
using System.Windows.Controls;

namespace PETheme.Controls
{
    public class GridRowEditEndedEventArgs : EventArgs
    {
        public GridRowEditEndedEventArgs(object item, DataGridEditAction editAction)
        {
            Item = item;
            EditAction = editAction;
        }

        public object Item { get; private set; }

        public DataGridEditAction EditAction { get; private set; }
    }
}
