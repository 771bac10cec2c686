/*
 * Flattens nested estimate rows into a list in depth-first order, with each row placed before its
 * children. Only CloneModel rows are opened; the items of any other kind of row are not visited.
 * Example: top rows C1 (holding R1 and C2, where C2 holds R2) and R3 give [C1, R1, C2, R2, R3].
 */
using System;
using System.Collections.Generic;
using PECore;

namespace PEModel
{
    /// <summary>
    /// Статичен помощен клас за модели.
    /// </summary>
    public static class EstimatingModelSimplifyHelper
    {
        /// <summary>
        /// Превръща EstimatingModel в плосък лист от типа RowBase.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static List<RowBase> SimplifyEstimatingModelToList(this EstimatingModel model)
        {
            if (model == null)
            {
                // A null model is rejected with ArgumentNullException instead of returning an
                // empty list.
                throw new ArgumentNullException(nameof(model));
            }

            // One list is shared by all recursive calls, which append to it in the order they
            // visit rows.
            var list = new List<RowBase>();

            foreach (var row in model.Rows)
            {
                SimplifyRowToList(list, row);
            }

            return list;
        }

        /// <summary>
        /// Превръща RowBase в плосък лист от RowBase.
        /// </summary>
        /// <param name="rowBaseModel"></param>
        /// <returns></returns>
        public static List<RowBase> SimplifyRowToList(this RowBase rowBaseModel)
        {
            if (rowBaseModel == null)
            {
                throw new ArgumentNullException(nameof(rowBaseModel));
            }

            var list = new List<RowBase>();

            // The given row itself is the first entry of the result.
            SimplifyRowToList(list, rowBaseModel);

            return list;
        }

        /// <summary>
        /// рекурсивен метод за иземване на компоненти за RowBase.
        /// </summary>
        private static void SimplifyRowToList(List<RowBase> list, RowBase row)
        {
            if (row == null && list == null)
            {
                return;
            }

            list.Add(row);

            // Only CloneModel rows with at least one item go further down.
            if (row is CloneModel && row.Items.Count > 0)
            {
                foreach (var item in row.Items)
                {
                    SimplifyRowToList(list, item);
                }
            }
        }
    }
}
