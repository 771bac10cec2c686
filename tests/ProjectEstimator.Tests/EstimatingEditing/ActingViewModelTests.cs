/*
 * Drives ActingViewModel over a new estimate with one group of two rows. It opens an act, enters
 * quantities through the overview lines, and checks that the act gets a branch mirroring the
 * group, in estimate order, that shrinks and disappears as quantities are cleared. It runs in the
 * ProcessWideState collection because it touches the static UndoRedoExtension.UndoStack.
 */
using System.Linq;
using PEActingView;
using PECore;
using PEDimesionService;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.EstimatingEditing
{
    [Collection("ProcessWideState")]
    public class ActingViewModelTests
    {
        [Fact]
        public void OverviewQuantitiesBuildTheActUnderTheEstimateBranches()
        {
            // Without Init the history has no stack; an empty one with the history off records nothing.
            if (UndoRedoExtension.UndoStack == null)
                UndoRedoExtension.UndoStack = new StackList<EstimatingModel>();
            EstimatingModel model = EstimatingFactory.CreateEstimatingModel();
            CloneModel group = RowFactory.CreateClone();
            model.EditCommands.AddGroup(group);
            foreach (int quantity in new[] { 2, 4 })
            {
                RowModel row = RowFactory.CreateRow();
                row.Quantity = quantity;
                // The group is selected before each AddRow, and both rows are then read back from
                // group.Items.
                model.SelectedRow = group;
                model.EditCommands.AddRow(row);
            }
            model.DeepUpdate();
            RowBase first = group.Items[0];
            RowBase second = group.Items[1];

            var viewModel = new ActingViewModel(model, new DimensionService());
            viewModel.NewActCommand.Execute();
            ActModel act = viewModel.SelectedAct;
            Assert.Equal(1, act.Number);

            // Column 0 is the first act; the second row is entered before the first to show that
            // the act still orders them as the estimate does.
            viewModel.SetOverviewQuantity(Line(viewModel, second), 0, 5);
            viewModel.SetOverviewQuantity(Line(viewModel, first), 0, 1.5);

            // One branch for the group, its rows in estimate order although entered the other way.
            ActRowModel branch = Assert.Single(act.Rows);
            Assert.True(branch.IsBranch);
            Assert.Equal(group.Guid, branch.RowGuid);
            Assert.Equal(new[] { first.Guid, second.Guid }, branch.Items.Select(row => row.RowGuid));
            Assert.Equal(5, branch.Items[1].CurrentQuantity);
            Assert.Equal(new double?[] { 1.5 }, Line(viewModel, first).ActQuantities);

            // Clearing a quantity takes the row out, and the last one takes its branch along.
            viewModel.SetOverviewQuantity(Line(viewModel, second), 0, null);
            Assert.Equal(first.Guid, Assert.Single(branch.Items).RowGuid);
            // Zero clears like null: the last row leaves, its empty branch goes with it, and the
            // act has no rows.
            viewModel.SetOverviewQuantity(Line(viewModel, first), 0, 0);
            Assert.Empty(act.Rows);
            Assert.True(model.IsModelChanged);
        }

        /// <summary>
        /// Searches the top lines and their direct items by Guid, so a row inside the group is
        /// found; Single throws if a Guid is missing or appears twice.
        /// </summary>
        private static ActingOverviewLine Line(ActingViewModel viewModel, RowBase row)
        {
            return viewModel.OverviewRows.SelectMany(line => line.Items.Concat(new[] { line })).Single(line => line.RowGuid == row.Guid);
        }
    }
}
