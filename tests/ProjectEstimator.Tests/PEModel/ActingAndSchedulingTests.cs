/*
 * Builds two acts on the sample estimate and checks act totals, running and remaining contract
 * values, the executed-work report and the acting overview. The second test checks the schedule
 * DeepUpdate derives from the estimate: links, workers, critical path and undo, and its reopening
 * as a standalone .pegantt. Both start from SampleEstimate.Create, which gives a group holding an
 * analysed row and a flat row, plus a second top-level item.
 */
using System;
using System.Linq;
using PECore;
using PEModel;
using Xunit;

namespace ProjectEstimator.Tests.PEModel
{
    public class ActingAndSchedulingTests
    {
        [Fact]
        public void ActsAndOverviewFollowTheEstimate()
        {
            EstimatingModel model = SampleEstimate.Create(out CloneModel group, out RowModel analysed);
            RowBase flat = group.Items[1];

            // Act 1: one unit of each position of the group and a custom row of 2 x 20.
            ActModel first = ActingFactory.CreateAct(model.Acting, ActingCalculator.GetNextActNumber(model.Acting));
            first.Date = new DateTime(2024, 1, 10);
            first.Rows.Add(WithQuantity(ActingFactory.CreateRowFromEstimating(analysed), 1));
            first.Rows.Add(WithQuantity(ActingFactory.CreateRowFromEstimating(flat), 1));
            ActRowModel custom = ActingFactory.CreateCustomRow();
            custom.UnitPrice = 20;
            first.Rows.Add(WithQuantity(custom, 2));
            model.Acting.Acts.Add(first);

            // Act 2 carries the custom row forward and adds one more unit of the analysed row.
            ActModel second = ActingFactory.CreateAct(model.Acting, ActingCalculator.GetNextActNumber(model.Acting));
            second.Date = new DateTime(2024, 2, 10);
            second.Rows.Add(WithQuantity(ActingFactory.CreateRowFromEstimating(analysed), 1));
            model.Acting.Acts.Add(second);

            model.DeepUpdate();

            Assert.Equal(2, second.Number);
            // The carried custom row sits first in the second act, ahead of the analysed row added
            // to it.
            Assert.Equal(custom.RowGuid, second.Rows[0].RowGuid);
            // 195.66 is 155.66 for the group's positions plus the custom 2 × 20 = 40, which stays
            // outside the contract: 466.32 − 155.66 = 310.66 remains.
            Assert.Equal(195.66, first.TotalValue);
            Assert.Equal(40, first.OutsideContractValue);
            Assert.Equal(466.32, first.ContractValue);
            Assert.Equal(310.66, first.RemainingContractValue);
            // The cumulative value adds the second act's 55.66 to 195.66, while the remaining
            // value counts contract work only: 466.32 − 155.66 − 55.66 = 255.
            Assert.Equal(251.32, second.CumulativeValue);
            Assert.Equal(255, second.RemainingContractValue);
            ActRowModel again = second.FindRow(analysed.Guid);
            // The analysed row has quantity 2 in the sample, so one unit before and one now leave
            // none.
            Assert.Equal(1, again.PreviousQuantity);
            Assert.Equal(0, again.RemainingQuantity);
            // Executed work: 2 units of the analysed row x 2 h.
            Assert.Equal(4, ActingResourceReportCalculator.BuildReport(model, model.Acting, ResourceType.Work).Single().Quantity);

            ActingOverview overview = ActingOverviewCalculator.Build(model, model.Acting);
            ActingOverviewLine branch = overview.Lines[0];
            Assert.True(branch.IsBranch);
            Assert.Equal(new double?[] { 155.66, 55.66 }, branch.ActValues);
            ActingOverviewLine position = branch.Items[0];
            Assert.Equal(new double?[] { 1, 1 }, position.ActQuantities);
            Assert.Equal(0, position.Remaining);
            ActingOverviewLine customLine = overview.Lines.Single(line => line.IsCustom);
            Assert.Equal(new double?[] { 40, null }, customLine.ActValues);
            // The last overview line ends on the same remaining contract value as the second act.
            Assert.Equal(255, overview.Lines.Last().RemainingValue);
        }

        [Fact]
        public void ScheduleFollowsTheEstimateLinksAndWorkersAndSurvivesPegantt()
        {
            EstimatingModel model = SampleEstimate.Create(out CloneModel group, out RowModel analysed);
            // Labour 2 h x 10 = 20 h; machines 0.5 shifts x 10 = 5 days on one machine.
            analysed.Quantity = 10;
            model.DeepUpdate();

            SchedulingModel scheduling = model.Scheduling;
            ScheduleActivityModel work = scheduling.Activities[0].Items[0];
            ScheduleActivityModel flat = scheduling.Activities[0].Items[1];
            ScheduleActivityModel other = scheduling.Activities[1];
            Assert.Equal(analysed.Guid, work.RowGuid);
            Assert.Equal(20, work.TotalLaborHours);
            Assert.Equal(5, work.DurationDays);

            var undo = new ScheduleUndoStack();
            // Reset takes the schedule before the edits; Push then reports a change and Undo gives
            // back a model with the original 0 workers.
            undo.Reset(scheduling);
            work.Workers = 2;
            work.DurationSource = DurationSourceType.Labor;
            // Making the analysed activity the flat one's predecessor starts the flat activity on
            // day 3, right after the two days of work.
            flat.PredecessorsText = work.Number.ToString();
            model.DeepUpdate();

            Assert.Equal(2, work.DurationDays);
            Assert.Equal(3, flat.StartDayNumber);
            Assert.Equal(3, scheduling.TotalDurationDays);
            Assert.Equal(3, scheduling.Activities[0].FinishDayNumber);
            Assert.Equal(2, scheduling.PeakWorkers);
            // The linked pair fills all 3 days and is critical, while the other top-level activity
            // can slip 2 days and is not.
            Assert.True(flat.IsCritical);
            Assert.False(other.IsCritical);
            Assert.Equal(2, other.TotalFloat);
            Assert.True(undo.Push(scheduling));
            Assert.Equal(0, undo.Undo().Activities[0].Items[0].Workers);

            // Saved as .pegantt and reopened as a standalone schedule.
            SchedulingModel reopened = ScheduleDocumentSerializer.FromBytes(ScheduleDocumentSerializer.ToBytes(scheduling));
            // Given null in place of an estimate, the reopened activities are custom, yet the
            // linked dates come out the same.
            reopened.DeepUpdate(null);
            Assert.True(reopened.IsStandalone);
            Assert.True(reopened.Activities[0].Items[0].IsCustom);
            Assert.Equal(3, reopened.TotalDurationDays);
            Assert.Equal(3, reopened.Activities[0].Items[1].StartDayNumber);

            // The value follows a quantity typed over the estimate's: 4 x 100.
            flat.EditableQuantity = 4;
            // 400 / 4 makes the flat row's unit value 100.
            Assert.Equal(400, flat.TotalValue);
        }

        /// <summary>
        /// Sets the act quantity and returns the same row, so a row can be made and added in one
        /// expression.
        /// </summary>
        private static ActRowModel WithQuantity(ActRowModel row, double quantity)
        {
            row.CurrentQuantity = quantity;
            return row;
        }
    }
}
