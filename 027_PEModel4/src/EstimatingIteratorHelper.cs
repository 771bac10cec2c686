/*
 * Walks the tree of estimate rows depth-first, visiting each row before its children, and descends
 * only into CloneModel rows. One pair of overloads applies an action to every row; the other
 * applies it to every resource in the analysis of RowModel rows. A null model, row or action makes
 * the call return without doing anything.
 */
using System;

namespace PEModel4
{
    public static class EstimatingIteratorHelper
    {
        public static void Iterate(this EstimatingModel estimatingModel, Action<RowBase> applyAction)
        {
            if (estimatingModel == null || applyAction == null)
                return;
            foreach (RowBase rowModel in estimatingModel.Rows)
                Iterate(rowModel, applyAction);
        }

        public static void Iterate(this RowBase row, Action<RowBase> applyAction)
        {
            if (row == null || applyAction == null)
                return;
            applyAction(row);
            if (row is CloneModel)
                foreach (RowBase inRow in row.Items)
                    Iterate(inRow, applyAction);
        }

        public static void Iterate(this EstimatingModel estimatingModel, Action<ResourceModel> applyAction)
        {
            if (estimatingModel == null || applyAction == null)
                return;
            foreach (RowBase rowModel in estimatingModel.Rows)
                Iterate(rowModel, applyAction);
        }

        public static void Iterate(this RowBase row, Action<ResourceModel> applyAction)
        {
            if (row == null || applyAction == null)
                return;
            // Resources are taken only from RowModel rows whose analysis has a non-empty resource
            // list; clone rows contribute resources only through their children.
            if (row is RowModel && row.RowAnalisys != null && row.RowAnalisys.Resources != null && row.RowAnalisys.Resources.Count > 0)
                foreach (ResourceModel resource in row.RowAnalisys.Resources)
                    applyAction(resource);
            if (row is CloneModel)
                foreach (RowBase inRow in row.Items)
                    Iterate(inRow, applyAction);
        }
    }
}
