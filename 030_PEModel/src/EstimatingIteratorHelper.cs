/*
 * Walks an estimate's row tree depth-first through extension methods in two flavours: one hands
 * every row to the action, the other hands every resource of each row's analysis. Only CloneModel
 * rows are descended into through Items, and a parent is visited before its children. A null
 * model, row or action makes a call return without doing anything.
 */
using PECore;
using System;

namespace PEModel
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
        public static void Iterate(this EstimatingModel estimatingModel, Action<ResourceModel> applyAction)
        {
            if (estimatingModel == null) { return; }
            if (applyAction == null) { return; }

            foreach (var item in estimatingModel.Rows)
            {
                item.Iterate(applyAction);
            }
        }
        public static void Iterate(this RowBase row, Action<ResourceModel> applyAction)
        {
            if (row == null) { return; }
            if (applyAction == null) { return; }

            // Resources come only from a RowModel that has a RowAnalisys; other rows contribute
            // nothing, but a CloneModel still passes the action on to its children.
            if (row is RowModel && (row as RowModel).RowAnalisys != null)
            {
                if ((row as RowModel).RowAnalisys.Resources != null && (row as RowModel).RowAnalisys.Resources.Count > 0)
                {
                    foreach (var item in (row as RowModel).RowAnalisys.Resources)
                    {
                        applyAction.Invoke(item);
                    }
                }
            }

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
