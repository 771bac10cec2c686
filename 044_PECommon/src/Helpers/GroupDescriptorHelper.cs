/*
 * Keeps a DataGrid's grouping in step with the estimate. On every selected-row change the model
 * raises, the grid's items are grouped by ResourceTypeDescription when
 * IsResorcesOfSelectedRowAreGrouped is true, and ungrouped otherwise.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using PEModel;

namespace PECommon.Helpers
{
    public class GroupDescriptorHelper
    {
        private readonly EstimatingModel _estimatingModel;
        private DataGrid _analysisGrid;

        public EstimatingModel EstimatingModel => _estimatingModel;
        public DataGrid AnalysisGrid
        {
            get => _analysisGrid;
            set => _analysisGrid = value;
        }

        public GroupDescriptorHelper(DataGrid analysisGrid, EstimatingModel estimatingModel)
        {
            _estimatingModel = estimatingModel;
            _analysisGrid = analysisGrid;
            // Subscribes in the constructor, so grouping first changes on the next selection
            // event, not at construction.
            estimatingModel.OnSelectedRowChangedEvent += OnSelectedRowChangedEvent;
        }

        private void OnSelectedRowChangedEvent(object sender, EventArgs e)
        {
            SetGroupDescriptor();
        }

        private void SetGroupDescriptor()
        {
            if (AnalysisGrid == null)
            {
                return;
            }

            var itemsGroup = AnalysisGrid.Items.GroupDescriptions;

            if (EstimatingModel.IsResorcesOfSelectedRowAreGrouped)
            {
                // Adds a description only when none exists, so repeated events do not stack
                // duplicates; any existing description, even a different one, is left in place.
                if (itemsGroup.Count == 0)
                {
                    itemsGroup.Add(new PropertyGroupDescription(nameof(ResourceModel.ResourceTypeDescription)));
                }
            }
            else
            {
                if (itemsGroup.Count > 0)
                {
                    itemsGroup.Clear();
                }
            }
        }
    }
}
