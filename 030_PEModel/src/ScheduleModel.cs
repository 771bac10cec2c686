/*
 * Defines the schedule's stored pieces and its computed network. ScheduleSplitModel, the two
 * allocation models, the column state and the bar style derive from ModelBase, report edits
 * through SetProperty or SetPropertyIf, and copy themselves field by field in Clone.
 * ScheduleSegment is a plain value pair with a derived finish. ScheduleNetworkModel,
 * ScheduleEventModel and ScheduleArrowModel form an event-and-arrow graph: each arrow joins two
 * events and either carries an activity or is a dummy whose duration is its own lag. Those three
 * are neither marked Serializable nor derived from ModelBase.
 */
using PECore;
using System;
using System.Collections.Generic;

namespace PEModel
{
    [Serializable]
    public class ScheduleSplitModel : ModelBase
    {
        protected override bool InvalidatesCalculations => false;

        /// <summary>
        /// After is guarded by the condition value &gt;= 1 passed to SetPropertyIf, yet the field
        /// itself starts at 0 until a value that meets the condition is set.
        /// </summary>
        private int after;
        public int After
        {
            get => after;
            set => SetPropertyIf(value >= 1, ref after, value, nameof(After));
        }

        /// <summary>
        /// Gap starts at 1, so a new split already meets the same value &gt;= 1 condition its
        /// setter applies.
        /// </summary>
        private int gap = 1;
        public int Gap
        {
            get => gap;
            set => SetPropertyIf(value >= 1, ref gap, value, nameof(Gap));
        }

        public override object Clone()
        {
            return new ScheduleSplitModel { After = this.After, Gap = this.Gap };
        }
        public ScheduleSplitModel CloneThis()
        { return (ScheduleSplitModel)Clone(); }

        public bool ContentEquals(ScheduleSplitModel model)
        {
            return model != null && this.After == model.After && this.Gap == model.Gap;
        }
    }
    // ------------------------------------------------------- Сегменти
    public struct ScheduleSegment
    {
        public double Start, Length;
        /// <summary>
        /// Derived, not stored: Start 3 and Length 2 give Finish 5.
        /// </summary>
        public double Finish => Start + Length;
    }
    // ------------------------------------------------ Ресурсно разпределяне
    [Serializable]
    public class MachineAllocationModel : ModelBase
    {
        protected override bool InvalidatesCalculations => false;

        private string name;
        public string Name { get => name; set => SetProperty(ref name, value, nameof(Name)); }

        /// <summary>
        /// Norm, like Count below, is guarded by the condition value &gt;= 0.
        /// </summary>
        private double norm;
        public double Norm
        {
            get => norm;
            set => SetPropertyIf(value >= 0, ref norm, value, nameof(Norm));
        }

        private int count;
        public int Count
        {
            get => count;
            set => SetPropertyIf(value >= 0, ref count, value, nameof(Count));
        }

        public override object Clone()
        {
            return new MachineAllocationModel { Name = this.Name, Norm = this.Norm, Count = this.Count };
        }
        public MachineAllocationModel CloneThis()
        { return (MachineAllocationModel)Clone(); }

        public bool ContentEquals(MachineAllocationModel model)
        {
            if (model == null) return false;
            return this.Name == model.Name && this.Norm == model.Norm && this.Count == model.Count;
        }
    }

    [Serializable]
    public class MaterialAllocationModel : ModelBase
    {
        protected override bool InvalidatesCalculations => false;

        private string name;
        public string Name { get => name; set => SetProperty(ref name, value, nameof(Name)); }

        private string dimension;
        public string Dimension { get => dimension; set => SetProperty(ref dimension, value, nameof(Dimension)); }

        private double norm;
        public double Norm
        {
            get => norm;
            set => SetPropertyIf(value >= 0, ref norm, value, nameof(Norm));
        }

        public override object Clone()
        {
            return new MaterialAllocationModel { Name = this.Name, Dimension = this.Dimension, Norm = this.Norm };
        }
        public MaterialAllocationModel CloneThis()
        { return (MaterialAllocationModel)Clone(); }

        public bool ContentEquals(MaterialAllocationModel model)
        {
            if (model == null) return false;
            // Dimension takes part in the comparison, so the same material with a different
            // Dimension counts as different content.
            return this.Name == model.Name && this.Dimension == model.Dimension && this.Norm == model.Norm;
        }
    }

    // ---------------------------------------- Мрежов модел (изчислен, не се запазва)
    public class ScheduleNetworkModel
    {
        /// <summary>
        /// Events and Arrows have private setters that are assigned only in the constructor, so
        /// they are never null; callers fill the lists in place.
        /// </summary>
        public List<ScheduleEventModel> Events { get; private set; }
        public List<ScheduleArrowModel> Arrows { get; private set; }
        public double TotalDuration { get; set; }

        public ScheduleNetworkModel()
        {
            Events = new List<ScheduleEventModel>();
            Arrows = new List<ScheduleArrowModel>();
        }
    }

    public class ScheduleEventModel
    {
        public int Number { get; set; }
        public double EarlyTime { get; set; }
        public double LateTime { get; set; }
        /// <summary>
        /// Reserve is derived from the two times: EarlyTime 4 and LateTime 7 give 3.
        /// </summary>
        public double Reserve => LateTime - EarlyTime;
        public int Rank { get; set; }
        public bool IsCritical { get; set; }
    }

    public class ScheduleArrowModel
    {
        public ScheduleEventModel From { get; set; }
        public ScheduleEventModel To { get; set; }
        public ScheduleActivityModel Activity { get; set; }   // null = фиктивна
        public double Lag { get; set; }                       // дни (за фиктивни)
        public ScheduleLinkType? LinkType { get; set; }       // само за фиктивни (служебни)
        public double LinkLag { get; set; }                   // lag на връзката (дни), само за фиктивни
        public bool IsDummy => Activity == null;
        /// <summary>
        /// A real activity takes its length from Activity.SpanDays and ignores Lag, so SpanDays 5
        /// with Lag 2 yields 5; a dummy uses Lag.
        /// </summary>
        public double Duration => Activity != null ? Activity.SpanDays : Lag;
        /// <summary>
        /// IsCritical is set from outside; neither arrows nor events derive it from Reserve.
        /// </summary>
        public bool IsCritical { get; set; }
    }

    // ---------------------------------------------- Запазване в документ
    [Serializable]
    public class ScheduleColumnStateModel : ModelBase
    {
        protected override bool InvalidatesCalculations => false;

        private string uniqueName;
        public string UniqueName { get => uniqueName; set => SetProperty(ref uniqueName, value, nameof(UniqueName)); }

        /// <summary>
        /// Columns default to visible, so a state entry created without setting IsVisible shows its
        /// column.
        /// </summary>
        private bool isVisible = true;
        public bool IsVisible { get => isVisible; set => SetProperty(ref isVisible, value, nameof(IsVisible)); }

        private int displayIndex;
        /// <summary>
        /// DisplayIndex and Width are stored without the range conditions used by the split and
        /// allocation values.
        /// </summary>
        public int DisplayIndex { get => displayIndex; set => SetProperty(ref displayIndex, value, nameof(DisplayIndex)); }

        private double width;
        public double Width { get => width; set => SetProperty(ref width, value, nameof(Width)); }

        public override object Clone()
        {
            return new ScheduleColumnStateModel
            {
                UniqueName = this.UniqueName, IsVisible = this.IsVisible,
                DisplayIndex = this.DisplayIndex, Width = this.Width
            };
        }

        public ScheduleColumnStateModel CloneThis()
        { return (ScheduleColumnStateModel)Clone(); }
    }
    [Serializable]
    public class ScheduleBarStyleModel : ModelBase
    {
        protected override bool InvalidatesCalculations => false;

        private ScheduleBarKind kind;
        public ScheduleBarKind Kind { get => kind; set => SetProperty(ref kind, value, nameof(Kind)); }

        private string fillColor;
        public string FillColor { get => fillColor; set => SetProperty(ref fillColor, value, nameof(FillColor)); }

        private ScheduleBarTextType leftText;
        public ScheduleBarTextType LeftText { get => leftText; set => SetProperty(ref leftText, value, nameof(LeftText)); }

        private ScheduleBarTextType rightText;
        public ScheduleBarTextType RightText { get => rightText; set => SetProperty(ref rightText, value, nameof(RightText)); }

        public override object Clone()
        {
            return new ScheduleBarStyleModel
            {
                Kind = this.Kind, FillColor = this.FillColor,
                LeftText = this.LeftText, RightText = this.RightText
            };
        }

        public ScheduleBarStyleModel CloneThis()
        { return (ScheduleBarStyleModel)Clone(); }
    }


}
