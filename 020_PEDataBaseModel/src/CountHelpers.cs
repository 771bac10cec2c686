/*
 * Extension methods that walk CMPModel trees, where each node is either a leaf row or holds child
 * nodes in Rows. CountRows totals the nodes marked RowType.Row. GetModelsWithNoRows collects the
 * nodes whose Rows list is empty. Both return zero or an empty list for a null sequence and skip
 * null nodes.
 */
using System.Collections.Generic;

namespace PEDataBaseModel
{
    public static class CountHelpers
    {
        public static int CountRows(this IEnumerable<CMPModel> cmpModels)
        {
            if (cmpModels == null)
                return 0;

            int count = 0;

            foreach (var cmpModel in cmpModels)
            {
                count += RecursiveCountRows(cmpModel);
            }

            return count;
        }

        /// <summary>
        /// A node marked Row counts as one, and its own Rows are not examined. Any other node
        /// counts as the sum of its children. For example, a group holding two rows and a subgroup
        /// with three rows gives 5.
        /// </summary>
        private static int RecursiveCountRows(this CMPModel cmpModel)
        {
            if (cmpModel == null)
                return 0;

            if (cmpModel.RowType == PECore.RowType.Row)
                return 1;

            int count = 0;
            foreach (var model in cmpModel.Rows)
            {
                count = count + RecursiveCountRows(model);
            }
            return count;
        }

        public static List<CMPModel> GetModelsWithNoRows(this IEnumerable<CMPModel> cmpModels)
        {
            if (cmpModels == null)
                return new List<CMPModel>();

            List<CMPModel> models = new List<CMPModel>();
            foreach (var cmpModel in cmpModels)
            {
                models.AddRange(RecursiveGetModelsWithNoRows(cmpModel));
            }
            return models;
        }

        /// <summary>
        /// Selects by child count, not by RowType, so an empty group node is returned alongside
        /// leaf rows. Results keep depth-first order.
        /// </summary>
        private static List<CMPModel> RecursiveGetModelsWithNoRows(this CMPModel cmpModel)
        {
            if (cmpModel == null)
                return new List<CMPModel>();

            List<CMPModel> models = new List<CMPModel>();

            if (cmpModel.Rows.Count == 0)
            {
                models.Add(cmpModel);
            }
            else
            {
                foreach (var model in cmpModel.Rows)
                {
                    models.AddRange(RecursiveGetModelsWithNoRows(model) );
                }
            }
            return models;
        }

    }
}
