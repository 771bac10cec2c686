/*
 * Drives the rows tab and resources tab view models against the sample estimate and checks the
 * effect on the model. Each command is run through Execute or CanExecute as the UI would. The
 * constructor prepares the process-wide undo stack and builds a fresh estimate, so each test
 * starts from group [analysed, flat] followed by other.
 */
using System.Collections.Generic;
using System.Linq;
using PECore;
using PEModel;
using PEResourceEditing.ResourcesTab;
using PERowEditing;
using ProjectEstimator.Tests.PEModel;
using Xunit;

namespace ProjectEstimator.Tests.RowEditing
{
    /// <summary>
    /// The rows and resources tab commands on the sample estimate: group [analysed, flat], other.
    /// Paths that reach the clipboard or open a window need WPF and are not run here.
    /// </summary>
    [Collection("ProcessWideState")]
    public class RowsAndResourcesTabTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so these fields never carry edits from one
        /// test to the next.
        /// </summary>
        private readonly EstimatingModel model;
        private readonly CloneModel group;
        private readonly RowModel analysed;
        private readonly RowsTabViewModel rows;

        public RowsAndResourcesTabTests()
        {
            // Without UndoRedoExtension.Init the history has no stack and AddChange would throw; an
            // empty stack with the history off makes it record nothing.
            if (UndoRedoExtension.UndoStack == null)
                UndoRedoExtension.UndoStack = new StackList<EstimatingModel>();

            model = SampleEstimate.Create(out group, out analysed);
            // IsActive starts true because, as the drop test shows, the tab refuses drops while it
            // is false.
            rows = new RowsTabViewModel(model, null) { IsActive = true };
        }

        [Fact]
        public void RowsTabAddsRowsAndGroupsAndWrapsTheEstimateInAGroup()
        {
            model.SelectedRow = group;
            rows.AddFlatRowCommand.Execute();
            // Adding moves the selection onto the new row, so the group is selected again to put
            // the empty row inside it as well.
            model.SelectedRow = group;
            rows.AddEmptyRowCommand.Execute();
            Assert.IsType<FlatRowModel>(group.Items[2]);
            Assert.IsType<EmptyRowModel>(group.Items[3]);

            // A row or group added on top goes to the end of the top level and becomes the
            // selection.
            rows.AddRowOnTopCommand.Execute();
            Assert.Same(model.SelectedRow, model.Rows.Last());
            rows.AddGroupOnTopCommand.Execute();
            Assert.IsType<CloneModel>(model.Rows.Last());

            // The four top-level rows (group, other and the two just added) end up inside one new
            // group, in their order.
            rows.GroupToCloneCommand.Execute();
            CloneModel wrapper = Assert.IsType<CloneModel>(Assert.Single(model.Rows));
            Assert.Equal(4, wrapper.Items.Count);
            Assert.Same(group, wrapper.Items[0]);
            model.DeepUpdate();
            // The rows added here carry no prices, so the total stays at the sample's 615.54.
            Assert.Equal(615.54, model.TotalPriceWithProfit);
        }

        [Fact]
        public void DeleteMoveAndDropActOnTheSelectedRows()
        {
            RowBase flat = group.Items[1];
            RowBase other = model.Rows[1];

            model.SelectedRow = other;
            Assert.True(rows.MoveUpCommand.CanExecute());
            rows.MoveUpCommand.Execute();
            Assert.Same(other, model.Rows[0]);
            // Once at index 0 the row has nothing above it, so moving up is disabled.
            Assert.False(rows.MoveUpCommand.CanExecute());

            // Dragging refuses a drop into a plain row and does nothing while unlicensed.
            Assert.False(rows.DropRows(new[] { group }, other, RowDropPlace.Inside));
            rows.IsActive = false;
            Assert.False(rows.DropRows(new[] { other }, group, RowDropPlace.Inside));
            rows.IsActive = true;
            Assert.True(rows.DropRows(new[] { other }, group, RowDropPlace.Inside));
            Assert.Same(other, group.Items.Last());
            // Dropped inside the group, other is appended to its items and leaves the top level
            // holding only the group.
            Assert.Single(model.Rows);

            // Two selected rows are deleted together and the totals follow.
            rows.SelectedRows = new List<RowBase> { analysed, other };
            rows.DeleteCommand.Execute();
            Assert.Same(flat, Assert.Single(group.Items));
            // Only the flat row remains: 100 × 3 = 300 before add-ons.
            Assert.Equal(300, model.TotalPriceWithProfitWithoutAddons);
        }

        [Fact]
        public void GeneratorCommandsRebuildTheSelectedRowsAnalysis()
        {
            model.SelectedRow = analysed;
            Assert.False(rows.DirectMultiplyCommand.CanExecute(null));
            // Not available here: the row already has an analysis, and the multiply command has no
            // factor.
            Assert.False(rows.WorkOnlyCommand.CanExecute());

            // The ×10 menu item scales every quantity, so the unit price 50.6 becomes 506.
            rows.DirectMultiplyCommand.Execute(10.0);
            Assert.Equal(20, analysed.RowAnalisys.Resources[0].Quantity);
            // Compared to six decimal places, as the scaled price is a computed double.
            Assert.Equal(506, analysed.UnitPrice.Value, 6);

            rows.DeleteAnalysisCommand.Execute();
            Assert.Empty(analysed.RowAnalisys.Resources);
            Assert.False(rows.DeleteAnalysisCommand.CanExecute());

            // A row without an analysis gets one work resource at the estimate's hour price.
            model.RecommendedHourPrice = 12.5;
            // Becomes available now that the analysis is empty.
            Assert.True(rows.WorkOnlyCommand.CanExecute());
            rows.WorkOnlyCommand.Execute();
            ResourceModel work = Assert.Single(analysed.RowAnalisys.Resources);
            Assert.Equal(ResourceType.Work, work.ResourceType);
            Assert.Equal(12.5, work.UnitPrice);
        }

        [Fact]
        public void ResourcesTabAddsMovesSortsRenamesAndDeletesResources()
        {
            var resources = new ResourcesTabViewModel(model, null);
            model.SelectedRow = group;
            // A group has no analysis, so no resource can be added while it is selected.
            Assert.False(resources.AddWorkCommand.CanExecute());

            RowModel row = RowFactory.CreateRow();
            model.EditCommands.AddRow(row);
            resources.AddMaterialCommand.Execute();
            resources.AddCustomResource01Command.Execute();
            resources.AddWorkCommand.Execute();
            // Resources are appended in the order added, so work is third and becomes the
            // selection.
            ResourceModel work = row.RowAnalisys.Resources[2];
            Assert.Same(work, model.SelectedResource);

            resources.MoveUpCommand.Execute();
            resources.MoveUpCommand.Execute();
            Assert.Same(work, row.RowAnalisys.Resources[0]);
            Assert.False(resources.MoveUpCommand.CanExecute());

            // The first comparer orders by type, giving the asserted Work, Material, CustomType01.
            resources.SortCommand.Execute(resources.Comparers[0]);
            Assert.Equal(new[] { ResourceType.Work, ResourceType.Material, ResourceType.CustomType01 },
                row.RowAnalisys.Resources.Select(r => r.ResourceType));

            work.ResourceName = "работник";
            resources.ChangeCharCaseCommand.Execute();
            Assert.Equal("Работник", work.ResourceName);

            model.SelectedResource = row.RowAnalisys.Resources[1];
            resources.DeleteCommand.Execute();
            Assert.Equal(2, row.RowAnalisys.Resources.Count);
            // After the material is deleted the selection moves to work, the resource before it.
            Assert.Same(work, model.SelectedResource);
        }
    }
}
