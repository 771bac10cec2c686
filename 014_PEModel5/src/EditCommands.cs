/*
 * Edits the estimate tree held by the EstimatingModel given to the constructor. It inserts groups
 * and rows relative to the current selection, and adds or deletes resources in the selected row's
 * analysis. Placement decisions read ConditionsExtension flags and ParentRow, then write either to
 * the top-level Rows or to a CloneModel's Items. The add methods finish by selecting the new item,
 * so each following call builds on the latest change.
 */
using System;
using System.Collections.Generic;

namespace PEModel5
{
    /// <summary>
    /// Указва възможните E4_ команди и редакции.
    /// </summary>
    public class EditCommands
    {
        /// <summary>
        /// This is the model that every edit acts on; it is set once and is never null after
        /// construction.
        /// </summary>
        private EstimatingModel _estimatingModel;

        public EditCommands(EstimatingModel estimatingModel)
        {
            if (estimatingModel == null)
            {
                throw new ArgumentNullException("Онсовният изчислителен модел не може да бъде празен.");
            }
            _estimatingModel = estimatingModel;
        }

        /// <summary>
        /// Добавя група проекции към моделната структура.
        /// </summary>
        /// <param name="cloneModel">Група проекции</param>
        public void AddGroup(CloneModel cloneModel)
        {
            // The new group takes the estimate's AdditionalValues and NumerationModel, so its
            // markups and numbering follow the estimate's settings.
            cloneModel.AdditionalValues = _estimatingModel.AdditionalValues;
            cloneModel.NumerationModel = _estimatingModel.NumerationModel;

            // The flags are read once, before any insertion, so changing SelectedRow inside one
            // branch cannot trigger another branch. If the model has rows but the selection is
            // neither a group nor a RowModel, no branch runs and nothing is added.
            bool modelIsEmpty = _estimatingModel.ConditionsExtension.ModelIsEmpty;
            bool selectedRowIsGroup = _estimatingModel.ConditionsExtension.SelectedRowIsCloneModel;
            bool selectedRowIsRow = _estimatingModel.ConditionsExtension.SelectedRowIsRowModel;

            RowBase parentRow = _estimatingModel.ParentRow;

            if (modelIsEmpty)
            {
                _estimatingModel.Rows.Add(cloneModel);
                _estimatingModel.SelectedRow = cloneModel;
            }

            // With a group selected, the new group is appended as its last child, and ParentRow,
            // if set, is expanded.
            if (!modelIsEmpty && selectedRowIsGroup)
            {
                ((CloneModel)_estimatingModel.SelectedRow).Items.Add(cloneModel);
                _estimatingModel.SelectedRow = cloneModel;
                if (_estimatingModel.ParentRow != null)
                {
                    _estimatingModel.ParentRow.IsExpanded = true;
                }
            }

            // With a row selected, the group takes the row's index, so it lands just before the
            // row. This happens in the parent group's Items, or in the top-level Rows when there
            // is no parent. Example: a selected row at index 3 puts the group at 3 and moves the
            // row to 4.
            if (!modelIsEmpty && selectedRowIsRow)
            {
                int selectedRowIndex = 0;
                if (parentRow != null)
                {
                    selectedRowIndex = ((CloneModel)parentRow).Items.IndexOf(_estimatingModel.SelectedRow);
                    ((CloneModel)parentRow).Items.Insert(selectedRowIndex, cloneModel);
                }

                if (parentRow == null)
                {
                    selectedRowIndex = _estimatingModel.Rows.IndexOf(_estimatingModel.SelectedRow);
                    _estimatingModel.Rows.Insert(selectedRowIndex, cloneModel);
                }
                _estimatingModel.SelectedRow = cloneModel;
            }
        }

        /// <summary>
        /// Добавя стандартен ред в моделна структура.
        /// </summary>
        /// <param name="rowModel">стандартен ред</param>
        public void AddRow(RowBase rowModel)
        {
            // Shared values are assigned only when the row has an analysis that does not declare
            // its own values. Rows with custom values, or with no analysis, keep what they had.
            if (rowModel.RowAnalisys != null)
            {
                if (rowModel.RowAnalisys.HaveCustomAdditionalVales == false)
                {
                    rowModel.AdditionalValues = _estimatingModel.AdditionalValues;
                    rowModel.NumerationModel = _estimatingModel.NumerationModel;
                }
            }
            
            bool selectedRowIsGroup = false;
            bool selectedRowIsRow = false;

            bool isEmptyModel = _estimatingModel.ConditionsExtension.ModelIsEmpty;
            selectedRowIsGroup = _estimatingModel.ConditionsExtension.SelectedRowIsCloneModel;
            // Anything that is not a group counts as a row here, including a null selection, so
            // that case also takes the insertion branch below.
            selectedRowIsRow = !_estimatingModel.ConditionsExtension.SelectedRowIsCloneModel;

            if (isEmptyModel)
            {
                _estimatingModel.Rows.Add(rowModel);
            }

            if (!isEmptyModel && selectedRowIsGroup && _estimatingModel.SelectedRow is CloneModel)
            {
                ((CloneModel)_estimatingModel.SelectedRow).Items.Add(rowModel);
                if (_estimatingModel.ParentRow != null)
                {
                    _estimatingModel.ParentRow.IsExpanded = true;
                }
            }

            if (!isEmptyModel && selectedRowIsRow)
            {
                if (_estimatingModel.ParentRow == null)
                {
                    // The new row goes just before the selected one. If the selection is not found
                    // at this level, IndexOf returns -1 and the row is appended at the end
                    // instead.
                    int selectedRowIndex = _estimatingModel.Rows.IndexOf(_estimatingModel.SelectedRow);
                    if (selectedRowIndex >= 0)
                    {
                        _estimatingModel.Rows.Insert(selectedRowIndex, rowModel);
                    }
                    else
                    {
                        _estimatingModel.Rows.Add(rowModel);
                    }
                }

                if (_estimatingModel.ParentRow != null)
                {
                    int selectedRowIndex = 0;
                    // Applies the same placement and the same append fallback inside the parent
                    // group's Items.
                    selectedRowIndex = ((CloneModel)_estimatingModel.ParentRow).Items.IndexOf(_estimatingModel.SelectedRow);
                    if (selectedRowIndex >= 0)
                    {
                        ((CloneModel)_estimatingModel.ParentRow).Items.Insert(selectedRowIndex, rowModel);
                    }
                    else
                    {
                        ((CloneModel)_estimatingModel.ParentRow).Items.Add(rowModel);
                    }
                    if (_estimatingModel.ParentRow != null)
                    {
                        _estimatingModel.ParentRow.IsExpanded = true;
                    }
                }
            }

            // The new row is always selected afterwards, whichever branch placed it.
            _estimatingModel.SelectedRow = rowModel;
        }

        /// <summary>
        /// Builds a resource of the given type, appends it to the selected row's analysis and
        /// selects it. customResourcesModel is passed only to the five custom-type creators. The
        /// selected row must be a RowModel, or the cast throws InvalidCastException.
        /// </summary>
        public void AddResource(PECore.ResourceType resourceType, CustomResourcesModel customResourcesModel)
        {
            ResourceModel resourceModel = null;
            switch (resourceType)
            {
                case PECore.ResourceType.Work:
                    resourceModel = _estimatingModel.ResourceFactory.CreateWorkResource();
                    break;
                case PECore.ResourceType.Material:
                    resourceModel = ResourceFactory.CreateMaterialResource();
                    break;
                case PECore.ResourceType.Mechanization:
                    resourceModel = ResourceFactory.CreateMechanizationResource();
                    break;
                case PECore.ResourceType.Other:
                    resourceModel = ResourceFactory.CreateOtherResource();
                    break;
                case PECore.ResourceType.CustomType01:
                    resourceModel = ResourceFactory.CreateCustomType01Resource(customResourcesModel);
                    break;
                case PECore.ResourceType.CustomType02:
                    resourceModel = ResourceFactory.CreateCustomType02Resource(customResourcesModel);
                    break;
                case PECore.ResourceType.CustomType03:
                    resourceModel = ResourceFactory.CreateCustomType03Resource(customResourcesModel);
                    break;
                case PECore.ResourceType.CustomType04:
                    resourceModel = ResourceFactory.CreateCustomType04Resource(customResourcesModel);
                    break;
                case PECore.ResourceType.CustomType05:
                    resourceModel = ResourceFactory.CreateCustomType05Resource(customResourcesModel);
                    break;
                default:
                    break;
            }
            // A type missing from the switch leaves resourceModel null and ends in an exception
            // instead of adding nothing.
            if (resourceModel == null)
            {
                throw new Exception("Грешка при създаването на ресурс.");
            }
            ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources.Add(resourceModel);
            _estimatingModel.SelectedResource = resourceModel;
        }

        public void DeleteSelectedResource()
        {
            if (_estimatingModel.SelectedResource == null)
            {
                throw new NullReferenceException("Не е избран ресурс.");
            }
            // The index must be captured before removal, because afterwards the resource is no
            // longer in the list.
            int resourceIndex = ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources.IndexOf(_estimatingModel.SelectedResource);
            ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources.Remove(_estimatingModel.SelectedResource);
            // The resource that was just before the deleted one becomes selected. Example:
            // deleting index 2 of [A, B, C] selects B.
            if (resourceIndex > 0)
            {
                ResourceModel selectedResource = ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources[resourceIndex - 1];
                _estimatingModel.SelectedResource = selectedResource;
            }
            else
            {
                var resources = ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources;
                _estimatingModel.SelectedResource = resources.Count > 0 ? resources[0] : null;
            }
        }
    }
}
