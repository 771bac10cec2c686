/*
 * Creates a new estimate with a recommended hour price of 4.50 and no pending changes, and copies
 * one estimate's whole content into another. The undo/redo history uses CopyTo both to take
 * snapshots and to restore them, so any part of the model that undo must bring back has to be
 * copied there.
 */
using PECore;

namespace PEModel5
{
    /// <summary>
    /// Фабрика за основния моден на числителния модел е PEModel5.
    /// </summary>
    public static class EstimatingFactory
    {
        public static EstimatingModel CreateEstimatingModel()
        {
            return new EstimatingModel()
            {
                RecommendedHourPrice = 4.50,
                IsModelChanged = false
            };
        }
        
        /// <summary>
        /// Копира всички стойности от първия аргумент в подадения ООП модел.
        /// </summary>
        /// <param name="secondModel">Първият аргумент - изчислителен молел от същия тип.</param>
        /// <param name="firstModel">Изчислителен молел, в който се копират стойностите.</param>
        public static void CopyTo(this EstimatingModel secondModel, EstimatingModel firstModel)
        {
            // Despite the parameter names, secondModel is the source and firstModel the target.
            // The target's rows are cleared first, so the copy replaces them instead of merging.
            // Each settings object is taken through its Clone method.
            firstModel.Rows.Clear();
            firstModel.AdditionalValues = (AdditionalValuesModel)secondModel.AdditionalValues.Clone();
            firstModel.InfoModel = (InfoModel)secondModel.InfoModel.Clone();
            firstModel.NumerationModel = (NumerationModel)secondModel.NumerationModel.Clone();
            firstModel.ToDoList = (ToDoModel)secondModel.ToDoList.Clone();
            firstModel.RecommendedHourPrice = secondModel.RecommendedHourPrice;
            firstModel.CustomResourcesModel = (CustomResourcesModel)secondModel.CustomResourcesModel.Clone();
            firstModel.Formulas = (FormulasDefinitionsModel)secondModel.Formulas.Clone();
            // Each top-level row is cloned according to its runtime type. A row that matches none
            // of the four checks is not copied.
            foreach (RowBase item in secondModel.Rows)
            {
                if (item is CloneModel)
                {
                    firstModel.Rows.Add((CloneModel)item.Clone());
                }
                if (item is RowModel)
                {
                    firstModel.Rows.Add((RowModel)item.Clone());
                }
                if (item is FlatRowModel)
                {
                    firstModel.Rows.Add((FlatRowModel)item.Clone());
                }
                if (item is EmptyRowModel)
                {
                    firstModel.Rows.Add((EmptyRowModel)item.Clone());
                }
            }
            // When the source has no selection, the target keeps the SelectedRow and
            // SelectedResource it already had.
            if (secondModel.SelectedRow != null)
            {
                firstModel.SelectedRow = (RowBase)secondModel.SelectedRow.Clone();
            }
            if (secondModel.SelectedResource != null)
            {
                firstModel.SelectedResource = (ResourceModel)secondModel.SelectedResource.Clone();
            }
        }
    }
}
