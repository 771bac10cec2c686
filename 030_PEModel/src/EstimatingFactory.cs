/*
 * Creates a new estimate with starting defaults and copies one estimate into another, which undo
 * and redo use to take and restore snapshots. CopyTo fills an existing target instead of returning
 * a new model, so anything that holds the target keeps the same instance.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace PEModel
{
    /// <summary>
    /// Статичен класс, съдържащ всички методи, свързани с резрешаване зависимостта с други класове от същото пространство на имена.
    /// </summary>
    public static class EstimatingFactory
    {
        /// <summary>
        /// Заделяне на памет за клас EstimatingModel, с предефинирани стойности
        /// </summary>
        /// <returns></returns>
        public static EstimatingModel CreateEstimatingModel()
        {
            // RecommendedHourPrice is the value that ResourceFactory.CreateWorkResource() uses as
            // the unit price of new work resources. The model starts marked as unchanged.
            return new EstimatingModel
            {
                RecommendedHourPrice = 4.50,
                IsModelChanged = false
            };
        }

        /// <summary>
        /// Метод за клониране. Създава нова инстанция от модела. 
        /// Подходящ е за възтановяване на модела от Redo-Undo стековете.
        /// </summary>
        /// <param name="secondModel">Източника на данни.</param>
        /// <param name="firstModel">Обекта в който бива копирана информацията.</param>
        public static void CopyTo(this EstimatingModel secondModel, EstimatingModel firstModel)
        {
            // The rows are cleared first and refilled from the source, and every other part is
            // replaced by a clone, so the target's old rows are not reused.
            firstModel.Rows.Clear();

            firstModel.AdditionalValues = (AdditionalValuesModel)secondModel.AdditionalValues.Clone();
            firstModel.InfoModel = (InfoModel)secondModel.InfoModel.Clone();
            firstModel.NumerationModel = (NumerationModel)secondModel.NumerationModel.Clone();
            firstModel.ToDoList = (ToDoModel)secondModel.ToDoList.Clone();
            firstModel.RecommendedHourPrice = secondModel.RecommendedHourPrice;
            firstModel.CustomResourcesModel = (CustomResourcesModel)secondModel.CustomResourcesModel.Clone();
            firstModel.Formulas = (FormulasDefinitionsModel)secondModel.Formulas.Clone();
            firstModel.Acting = (ActingModel)secondModel.Acting.Clone();
            // Add-ons are cloned one by one into a new collection.
            firstModel.AddOns = new ObservableCollection<AddonModel>(secondModel.AddOns.Select(addon => addon.CloneThis()));
            // A source without scheduling gets a fresh default from SchedulingFactory.Create
            // instead of null.
            firstModel.Scheduling = secondModel.Scheduling != null ? (SchedulingModel)secondModel.Scheduling.Clone() : SchedulingFactory.Create();
            // Only the list is new; both models hold the same VariantModel objects.
            firstModel.Variants = new System.Collections.Generic.List<VariantModel>(secondModel.Variants);

            // Each row is cloned through its own type, and a row that matches none of the four
            // types is not copied.
            foreach (RowBase row in secondModel.Rows)
            {
                if (row is CloneModel)
                {
                    firstModel.Rows.Add((CloneModel)row.Clone());
                }

                if (row is RowModel)
                {
                    firstModel.Rows.Add((RowModel)row.Clone());
                }

                if (row is FlatRowModel)
                {
                    firstModel.Rows.Add((FlatRowModel)row.Clone());
                }

                if (row is EmptyRowModel)
                {
                    firstModel.Rows.Add((EmptyRowModel)row.Clone());
                }
            }

            if (secondModel.SelectedRow != null)
            {
                // The selected row and the selected resource are cloned separately, so they are
                // not the same objects as the copied rows. A caller that needs the selection
                // inside Rows must look it up again, as UndoRedoExtension does by path. A null
                // selection in the source leaves the target's selection as it was.
                firstModel.SelectedRow = (RowBase)secondModel.SelectedRow.Clone();
            }

            if (secondModel.SelectedResource != null)
            {
                firstModel.SelectedResource = (ResourceModel)secondModel.SelectedResource.Clone();
            }
        }
    }
}
