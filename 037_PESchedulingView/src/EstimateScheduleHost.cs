/*
 * Adapts an EstimatingModel to IScheduleHost, so the schedule lives inside the estimate. Change
 * notifications mark the estimate dirty. The estimate's own PropertyChanged is relayed as
 * SchedulingReplaced when its Scheduling property changes and as SourceChanged when its Rows
 * change.
 */
using PEModel;
using System;
using System.ComponentModel;

namespace PESchedulingView
{
    /// <summary>
    /// Хост за сметка + график.
    /// </summary>
    public sealed class EstimateScheduleHost : IScheduleHost
    {
        private readonly EstimatingModel _estimatingModel;

        public EstimateScheduleHost(EstimatingModel estimatingModel)
        {
            _estimatingModel = estimatingModel;
            _estimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;
        }

        public SchedulingModel Scheduling => _estimatingModel.Scheduling;
        public EstimatingModel Estimate => _estimatingModel;

        public event EventHandler SchedulingReplaced;
        public event EventHandler SourceChanged;

        public void NotifyChanged()
        {
            _estimatingModel.IsModelChanged = true;
            // Only edits are recorded on the shared undo stack; NotifyViewChanged marks the
            // estimate dirty without an undo entry.
            UndoRedoExtension.AddChange();
        }

        public void NotifyViewChanged()
        {
            _estimatingModel.IsModelChanged = true;
        }

        private void OnEstimatingModelPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            if (eventArgs.PropertyName == nameof(EstimatingModel.Scheduling))
            {
                SchedulingReplaced?.Invoke(this, EventArgs.Empty);
            }
            if (eventArgs.PropertyName == nameof(EstimatingModel.Rows))
            {
                SourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
