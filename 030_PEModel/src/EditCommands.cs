/*
 * Edits the row tree of an EstimatingModel: adding groups and rows, pasting rows, moving rows by
 * drop or one step up or down, deleting rows, and adding or removing resources of the selected
 * row. Rows live either in the model's root Rows collection or in a group's Items, and
 * RowTreeHelper finds the collection that owns a given row. Each insert first gives the new
 * subtree unique GUIDs and, where the row uses the model's settings, binds it to the model's
 * AdditionalValues and NumerationModel. The insert commands read the current selection to decide
 * where rows go, and every command leaves SelectedRow or SelectedResource on the affected item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PECore;

namespace PEModel
{
    public class EditCommands
    {
        #region Fields

        /// <summary>
        /// The model whose rows, selection and settings all commands read and change; set once in
        /// the constructor and never null afterwards.
        /// </summary>
        private EstimatingModel _estimatingModel;

        #endregion

        /// <summary>
        /// A null model is rejected here, so no command checks for it again.
        /// </summary>
        public EditCommands(EstimatingModel estimatingModel)
        {
            if (estimatingModel == null)
            {
                throw new ArgumentNullException("Онсовният изчислителен модел не може да бъде празен.");
            }

            _estimatingModel = estimatingModel;
        }

        /// <summary>
        /// Inserts a group according to the selection: into an empty model as the first root row,
        /// at the end of a selected group, or before a selected plain row in that row's own list.
        /// The conditions are read once into locals before any insert, so the selection changed by
        /// one branch does not drive the later checks. If none of them holds, nothing is inserted.
        /// </summary>
        public void AddGroup(CloneModel cloneModel)
        {
            #region Guid

            using (PerfTrace.Measure("EnsureUniqueGuids"))
            {
                GuidHelper.EnsureUniqueGuids(_estimatingModel, cloneModel);
            }

            #endregion

            // Groups always take the model's settings objects, whereas AddRow binds only analysis
            // rows without custom additional values.
            cloneModel.AdditionalValues = _estimatingModel.AdditionalValues;
            cloneModel.NumerationModel = _estimatingModel.NumerationModel;

            bool modelIsEmpty = _estimatingModel.ConditionsExtension.ModelIsEmpty;
            bool addToSelectedGroup = _estimatingModel.ConditionsExtension.SelectedRowIsCloneModel;
            bool addRowBeforeSelected = _estimatingModel.ConditionsExtension.SelectedRowIsRowModel;
            RowBase parentRow = _estimatingModel.ParentRow;

            if (modelIsEmpty)
            {
                _estimatingModel.Rows.Add(cloneModel);
                _estimatingModel.SelectedRow = cloneModel;
            }

            if (!modelIsEmpty & addToSelectedGroup)
            {
                ((CloneModel)_estimatingModel.SelectedRow).Items.Add(cloneModel);
                _estimatingModel.SelectedRow = cloneModel;

                if (_estimatingModel.ParentRow != null)
                {
                    _estimatingModel.ParentRow.IsExpanded = true;
                }
            }

            if (!modelIsEmpty & addRowBeforeSelected)
            {
                // The new group takes the selected row's index, pushing that row and everything
                // after it down one place: a selected row at 2 leaves the group at 2 and the row
                // at 3.
                int indexToInsert = 0;

                if (parentRow != null)
                {
                    indexToInsert = ((CloneModel)parentRow).Items.IndexOf(_estimatingModel.SelectedRow);
                    ((CloneModel)parentRow).Items.Insert(indexToInsert, cloneModel);
                }

                if (parentRow == null)
                {
                    indexToInsert = _estimatingModel.Rows.IndexOf(_estimatingModel.SelectedRow);
                    _estimatingModel.Rows.Insert(indexToInsert, cloneModel);
                }

                _estimatingModel.SelectedRow = cloneModel;
            }
        }

        /// <summary>
        /// Inserts one row with the same placement rules as AddGroup. A selected group receives the
        /// row at its end, and any other selection gets it inserted before the selected row. The
        /// new row always ends up selected.
        /// </summary>
        public void AddRow(RowBase rowModel)
        {
            #region Guid

            using (PerfTrace.Measure("EnsureUniqueGuids"))
            {
                GuidHelper.EnsureUniqueGuids(_estimatingModel, rowModel);
            }            

            #endregion

            // Clone, external source and all row models except template
            // do not have any relation to model and  -
            // do not have model's AdditionalValues and NumerationModel
            if ((rowModel.RowAnalisys != null) && !rowModel.RowAnalisys.HaveCustomAdditionalVales)
            {
                rowModel.AdditionalValues = _estimatingModel.AdditionalValues;
                rowModel.NumerationModel = _estimatingModel.NumerationModel;
            }

            bool addToSelectedGroup = false;
            bool addRowBeforeSelected = false;
            bool modelIsEmpty = _estimatingModel.ConditionsExtension.ModelIsEmpty;
            
            addToSelectedGroup = _estimatingModel.ConditionsExtension.SelectedRowIsCloneModel;
            // The two flags are opposites, so a non-empty model always takes either the group path
            // or the row path.
            addRowBeforeSelected = !_estimatingModel.ConditionsExtension.SelectedRowIsCloneModel;
            RowBase parentRow = _estimatingModel.ParentRow;

            #region Empty Model

            if (modelIsEmpty)
            {
                _estimatingModel.Rows.Add(rowModel);
            }

            #endregion

            #region Selected Group

            // The extra type test makes sure the cast below only runs on a CloneModel.
            if (!modelIsEmpty & addToSelectedGroup && _estimatingModel.SelectedRow is CloneModel)
            {
                ((CloneModel)_estimatingModel.SelectedRow).Items.Add(rowModel);
                
                if (parentRow != null)
                {
                    parentRow.IsExpanded = true;
                }
            }

            #endregion

            #region Selected Row

            if (!modelIsEmpty & addRowBeforeSelected)
            {
                if (parentRow == null)
                {
                    int indexToInsert = _estimatingModel.Rows.IndexOf(_estimatingModel.SelectedRow);
                    
                    // When the selected row is not in the root list (IndexOf gives -1), the row is
                    // appended at the end instead.
                    if (indexToInsert >= 0)
                    {
                        _estimatingModel.Rows.Insert(indexToInsert, rowModel);
                    }
                    else
                    {
                        _estimatingModel.Rows.Add(rowModel);
                    }
                }

                if (parentRow != null)
                {
                    int indexToInsert = 0;
                    indexToInsert = ((CloneModel)parentRow).Items.IndexOf(_estimatingModel.SelectedRow);

                    if (indexToInsert >= 0)
                    {
                        ((CloneModel)parentRow).Items.Insert(indexToInsert, rowModel);
                    }
                    else
                    {
                        ((CloneModel)parentRow).Items.Add(rowModel);
                    }

                    parentRow.IsExpanded = true;
                }
            }

            #endregion

            // Runs in every case, so the new row is selected even when it was appended rather than
            // placed next to the selection.
            _estimatingModel.SelectedRow = rowModel;
        }

        #region Copy

        /// <summary>
        /// Prepare a fresh deep-copied row so it can be inserted into a model:
        /// allocates unique GUIDs on the whole subtree and binds analysis
        /// rows to this model's settings (template rows keep their own).
        /// </summary>
        private void Adopt(RowBase row)
        {
            GuidHelper.EnsureUniqueGuids(_estimatingModel, row);

            // Unlike AddRow, groups are bound as well, so a pasted group uses the model's
            // settings; analysis rows with their own additional values keep them.
            if ((row is CloneModel) || ((row.RowAnalisys != null) && !row.RowAnalisys.HaveCustomAdditionalVales))
            {
                row.AdditionalValues = _estimatingModel.AdditionalValues;
                row.NumerationModel = _estimatingModel.NumerationModel;
            }
        }

        /// <summary>
        /// Inserts rows clipboard-style: at the selected row (before it),
        /// inside the selected group or at the end of the model. Every
        /// inserted row is adopted (new GUIDs, model bindings).
        /// </summary>
        public void AddRows(IList<RowBase> rows)
        {
            // Nothing to paste: the selection stays as it was.
            if (rows == null || rows.Count == 0) return;

            ObservableCollection<RowBase> list;
            int index;

            RowBase selected = _estimatingModel.SelectedRow;
            CloneModel group = selected as CloneModel;

            // No selection: append to the end of the root list.
            if (selected == null)
            {
                list = _estimatingModel.Rows;
                index = list.Count;
            }
            else if (group != null)
            {
                // Selected group: append inside it and expand it.
                list = group.Items;
                index = list.Count;
                group.IsExpanded = true;
            }
            else
            {
                // Plain row: insert before it in its own list. If the row is not found in the
                // tree, the root list is used, and if it is not in that list either, rows go to
                // the end.
                list = RowTreeHelper.OwnerOf(_estimatingModel, selected) ?? _estimatingModel.Rows;
                index = list.IndexOf(selected);
                if (index < 0) index = list.Count;
            }

            foreach (RowBase row in rows)
            {
                if (row == null) continue;

                Adopt(row);
                // index++ keeps pasted rows in their given order: pasting A and B before a row at
                // index 2 puts A at 2, B at 3 and the old row at 4. Each row is selected in turn,
                // so the last one pasted stays selected.
                list.Insert(index++, row);
                _estimatingModel.SelectedRow = row;
            }
        }

        #endregion

        #region Move

        /// <summary>
        /// Checks a drop without changing anything, with the same test MoveRows runs before moving.
        /// </summary>
        public bool CanMoveRows(IEnumerable<RowBase> rows, RowBase target, RowDropPlace place)
        {
            return CanMoveTops(RowTreeHelper.TopLevel(_estimatingModel, rows), target, place);
        }

        private bool CanMoveTops(IList<RowBase> tops, RowBase target, RowDropPlace place)
        {
            if (tops == null || tops.Count == 0 || target == null) return false;

            // A row can be dropped inside only a group
            if (place == RowDropPlace.Inside && !(target is CloneModel)) return false;

            // A target that is not anywhere in the model's tree cannot receive a drop.
            if (RowTreeHelper.OwnerOf(_estimatingModel, target) == null) return false;

            // The target must not be a dragged row or inside one
            foreach (RowBase top in tops)
            {
                // Dropping a group onto itself or into one of its own descendants would make it
                // its own ancestor, so that is refused.
                if (top == target || RowTreeHelper.IsDescendantOf(target, top)) return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the selection before/after a row or inside a group; the
        /// relative order of the rows is preserved.
        /// </summary>
        public bool MoveRows(IEnumerable<RowBase> rows, RowBase target, RowDropPlace place)
        {
            List<RowBase> tops = RowTreeHelper.TopLevel(_estimatingModel, rows);
            if (!CanMoveTops(tops, target, place)) return false;

            ObservableCollection<RowBase> dest;
            int index;

            // The destination list and position are worked out before any row is removed.
            if (place == RowDropPlace.Inside)
            {
                CloneModel group = (CloneModel)target;
                dest = group.Items;
                index = dest.Count;
                group.IsExpanded = true;
            }
            else
            {
                dest = RowTreeHelper.OwnerOf(_estimatingModel, target);
                // After the target means one past its index, before means at its index.
                index = dest.IndexOf(target) + (place == RowDropPlace.After ? 1 : 0);
            }

            // The selection is cleared while rows are out of the tree and set to the first moved
            // row at the end.
            _estimatingModel.SelectedRow = null;

            foreach (RowBase row in tops)
            {
                ObservableCollection<RowBase> owner = RowTreeHelper.OwnerOf(_estimatingModel, row);
                int from = owner.IndexOf(row);

                // Removing a row that sits before the insertion point in the same list shifts that
                // point left by one. Example: root A, B, C, D; moving A and B after D starts at
                // index 4, drops to 3 and then 2, and the inserts give C, D, A, B.
                if (ReferenceEquals(owner, dest) && from < index) index--;

                owner.RemoveAt(from);
            }

            // All rows are removed before any is inserted, so their order in tops becomes their
            // order at the destination.
            foreach (RowBase row in tops)
            {
                dest.Insert(index++, row);
            }

            _estimatingModel.SelectedRow = tops[0];
            return true;
        }

        /// <summary>
        /// True when at least one row has a previous sibling that is not itself being moved, the
        /// same per-row test MoveRowsUp applies.
        /// </summary>
        public bool CanMoveRowsUp(IEnumerable<RowBase> rows)
        {
            List<RowBase> tops = RowTreeHelper.TopLevel(_estimatingModel, rows);
            HashSet<RowBase> set = RowTreeHelper.ToSet(tops);

            foreach (RowBase row in tops)
            {
                ObservableCollection<RowBase> owner = RowTreeHelper.OwnerOf(_estimatingModel, row);
                int index = owner.IndexOf(row);
                // index > 0 also rules out a row its owner does not contain (-1).
                if (index > 0 && !set.Contains(owner[index - 1])) return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of CanMoveRowsUp for the next sibling.
        /// </summary>
        public bool CanMoveRowsDown(IEnumerable<RowBase> rows)
        {
            List<RowBase> tops = RowTreeHelper.TopLevel(_estimatingModel, rows);
            HashSet<RowBase> set = RowTreeHelper.ToSet(tops);

            foreach (RowBase row in tops)
            {
                ObservableCollection<RowBase> owner = RowTreeHelper.OwnerOf(_estimatingModel, row);
                int index = owner.IndexOf(row);
                if (index >= 0 && index < owner.Count - 1 && !set.Contains(owner[index + 1])) return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the selected rows up one position each (siblings keep
        /// their relative order); stays put next to the previous sibling.
        /// </summary>
        public bool MoveRowsUp(IEnumerable<RowBase> rows)
        {
            List<RowBase> tops = RowTreeHelper.TopLevel(_estimatingModel, rows);
            HashSet<RowBase> set = RowTreeHelper.ToSet(tops);
            bool moved = false;

            // Processing from first to last lets a block of adjacent selected rows move together.
            // In A, B, C with B and C selected, B swaps with A, then C's previous sibling is A and
            // C moves too, giving B, C, A. A block already at the top stays, because each of its
            // rows is either first or follows a selected row.
            foreach (RowBase row in tops)
            {
                ObservableCollection<RowBase> owner = RowTreeHelper.OwnerOf(_estimatingModel, row);
                int index = owner.IndexOf(row);

                if (index > 0 && !set.Contains(owner[index - 1]))
                {
                    owner.Move(index, index - 1);
                    moved = true;
                }
            }

            return moved;
        }

        public bool MoveRowsDown(IEnumerable<RowBase> rows)
        {
            List<RowBase> tops = RowTreeHelper.TopLevel(_estimatingModel, rows);
            HashSet<RowBase> set = RowTreeHelper.ToSet(tops);
            bool moved = false;

            // Walks from last to first, the mirror of MoveRowsUp: the lowest row moves first and
            // frees the place for the one above it. Walking front to back, B in A, B, C, D with B
            // and C selected would be blocked by C.
            for (int i = tops.Count - 1; i >= 0; i--)
            {
                RowBase row = tops[i];
                ObservableCollection<RowBase> owner = RowTreeHelper.OwnerOf(_estimatingModel, row);
                int index = owner.IndexOf(row);

                if (index >= 0 && index < owner.Count - 1 && !set.Contains(owner[index + 1]))
                {
                    owner.Move(index, index + 1);
                    moved = true;
                }
            }

            return moved;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the selected rows and returns the number actually deleted.
        /// </summary>
        public int DeleteRows(IEnumerable<RowBase> rows)
        {
            List<RowBase> tops = RowTreeHelper.TopLevel(_estimatingModel, rows);
            if (tops.Count == 0) return 0;

            // The first row's list and position are noted before deleting; they decide what
            // becomes selected afterwards.
            CloneModel parent;
            RowTreeHelper.TryFindParent(_estimatingModel, tops[0], out parent);
            ObservableCollection<RowBase> owner = parent != null ? parent.Items : _estimatingModel.Rows;
            int index = owner.IndexOf(tops[0]);

            _estimatingModel.SelectedRow = null;

            // Each row is removed from whatever list owns it, so rows from different groups can be
            // deleted together; rows not found in the tree are skipped.
            foreach (RowBase row in tops)
            {
                ObservableCollection<RowBase> from = RowTreeHelper.OwnerOf(_estimatingModel, row);
                if (from != null) from.Remove(row);
            }

            // Selects the row now at the first deleted row's position, or the last row if that
            // position is past the end. If the list became empty, the owning group is selected, or
            // nothing for the root. Example: A, B, C, D deleting B and C selects D; deleting C and
            // D selects B.
            if (index >= owner.Count) index = owner.Count - 1;
            _estimatingModel.SelectedRow = index >= 0 ? owner[index] : parent;

            return tops.Count;
        }

        #endregion

        /// <summary>
        /// Creates a resource of the given type, appends it to the selected row's analysis and
        /// selects it. Work resources come from the model's ResourceFactory instance and the others
        /// from static factory methods, with the five custom types built from customResourcesModel.
        /// SelectedRow must be a RowModel with an analysis.
        /// </summary>
        public void AddResource(ResourceType resourceType, CustomResourcesModel customResourcesModel)
        {
            ResourceModel resource = null;            

            switch (resourceType)
            {
                case ResourceType.Work:
                    resource = _estimatingModel.ResourceFactory.CreateWorkResource();
                    break;
                case ResourceType.Material:
                    resource = ResourceFactory.CreateMaterialResource();
                    break;
                case ResourceType.Mechanization:
                    resource = ResourceFactory.CreateMechanizationResource();
                    break;
                case ResourceType.Other:
                    resource = ResourceFactory.CreateOtherResource();
                    break;
                case ResourceType.CustomType01:
                    resource = ResourceFactory.CreateCustomType01Resource(customResourcesModel);
                    break;
                case ResourceType.CustomType02:
                    resource = ResourceFactory.CreateCustomType02Resource(customResourcesModel);
                    break;
                case ResourceType.CustomType03:
                    resource = ResourceFactory.CreateCustomType03Resource(customResourcesModel);
                    break;
                case ResourceType.CustomType04:
                    resource = ResourceFactory.CreateCustomType04Resource(customResourcesModel);
                    break;
                case ResourceType.CustomType05:
                    resource = ResourceFactory.CreateCustomType05Resource(customResourcesModel);
                    break;
            }

            // A type the switch does not handle leaves resource null and ends here with an
            // exception.
            if (resource == null)
            {
                throw new Exception("Грешка при създаването на ресурс.");
            }

            ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources.Add(resource);

            _estimatingModel.SelectedResource = resource;
        }

        /// <summary>
        /// Removes the selected resource from the selected row's analysis and selects the one
        /// before it; throws when no resource is selected.
        /// </summary>
        public void DeleteSelectedResource()
        {
            if (_estimatingModel.SelectedResource == null)
            {
                throw new NullReferenceException("Не е избран ресурс.");
            }

            // The index is taken before removal, so afterwards index - 1 is the resource that
            // stood just above the deleted one. When the first resource is deleted, the new
            // first resource, or null, is selected.
            int selectedIndex = ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources.IndexOf(_estimatingModel.SelectedResource);
            ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources.Remove(_estimatingModel.SelectedResource);     

            if (selectedIndex > 0)
            {
                ResourceModel item = ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources[selectedIndex - 1];
                _estimatingModel.SelectedResource = item;
            }
            else
            {
                var resources = ((RowModel)_estimatingModel.SelectedRow).RowAnalisys.Resources;
                _estimatingModel.SelectedResource = resources.Count > 0 ? resources[0] : null;
            }
        }        
    }
}
