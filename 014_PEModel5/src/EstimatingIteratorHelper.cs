/*
 * Walks an estimate's row tree depth-first through extension methods that hand every row to the
 * action. Only CloneModel rows are descended into through Items, and a parent is visited before
 * its children. A null model, row or action makes a call return without doing anything.
 */
using System;

namespace PEModel5
{
    public static class EstimatingIteratorHelper
    {
        public static void Iterate(this EstimatingModel estimatingModel, Action<RowBase> applyAction)
        {
            if (estimatingModel == null) { return; }
            if (applyAction == null) { return; }

            foreach (var item in estimatingModel.Rows)
            {
                item.Iterate(applyAction);
            }
        }
        public static void Iterate(this RowBase row, Action<RowBase> applyAction)
        {
            if (row == null) { return; }
            if (applyAction == null) { return; }

            applyAction.Invoke(row);

            // Children are reached only through CloneModel; any other row type is treated as a
            // leaf here.
            if (row is CloneModel)
            {
                foreach (var item in row.Items)
                {
                    item.Iterate(applyAction);
                }
            }
        }
    }
}
