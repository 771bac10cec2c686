/*
 * Sets the unit price of every Work resource in an estimate to one rate, either a given one or the
 * model's RecommendedHourPrice. It walks the top-level rows and recurses into the items of
 * CloneModel rows.
 */
using System;
using PECore;
using PEModel;

namespace PECommon.Helpers
{
    public static class ReplaceWorkRateHelper
    {
        public static void SetDefaultWorkRateToModel(this EstimatingModel estimatingModel)
        {
            if (estimatingModel == null)
            {
                throw new ArgumentNullException(nameof(estimatingModel));
            }

            estimatingModel.ReplaceWorkRate(estimatingModel.RecommendedHourPrice);
        }

        public static void ReplaceWorkRate(this EstimatingModel estimatingModel, double newRate)
        {
            if (estimatingModel == null)
            {
                throw new ArgumentNullException(nameof(estimatingModel));
            }

            // Null top-level rows are skipped, but a null item inside a CloneModel reaches the
            // per-row overload and throws ArgumentNullException.
            for (int i = 0; i < estimatingModel.Rows.Count; i++)
            {
                if (estimatingModel.Rows[i] == null)
                {
                    continue;
                }

                ReplaceWorkRate(estimatingModel, newRate, estimatingModel.Rows[i]);
            }
        }

        /// <summary>
        /// A RowModel has its Work resources repriced: with newRate 18, a work resource at 12
        /// becomes 18 and materials keep their price. A CloneModel has each item processed the same
        /// way, to any depth. Rows of other types are left alone.
        /// </summary>
        public static void ReplaceWorkRate(EstimatingModel estimatingModel, double newRate, RowBase rowBase)
        {
            if (estimatingModel == null)
            {
                throw new ArgumentNullException(nameof(estimatingModel));
            }

            if (rowBase == null)
            {
                throw new ArgumentNullException(nameof(rowBase));
            }

            if (rowBase is RowModel)
            {
                var row = (RowModel)rowBase;
                if (row.RowAnalisys.Resources.Count > 0)
                {
                    for (int i = 0; i < row.RowAnalisys.Resources.Count; i++)
                    {
                        if(row.RowAnalisys.Resources[i].ResourceType == ResourceType.Work)
                        {
                            row.RowAnalisys.Resources[i].UnitPrice = newRate;
                        }
                    }
                }
            }

            if (rowBase is CloneModel)
            {
                var clone = (CloneModel)rowBase;
                // A CloneModel with null or empty Items ends the call without changes.
                if (clone.Items == null)
                {
                    return;
                }

                if (clone.Items.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < clone.Items.Count; i++)
                {
                    ReplaceWorkRate(estimatingModel, newRate, clone.Items[i]);
                }
            }
        }
    }
}
