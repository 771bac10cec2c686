/*
 * Carries the estimate item and the column name of an edited estimate cell, both set once at
 * construction.
 */
using System;

namespace EldaDorView
{
    public sealed class EstimateEditEventArgs : EventArgs
    {
        public EstimateEditEventArgs(EstimateItem item, string column)
        {
            Item = item;
            Column = column;
        }

        public EstimateItem Item { get; private set; }
        public string Column { get; private set; }
    }
}
