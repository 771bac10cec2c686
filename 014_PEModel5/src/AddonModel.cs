/*
 * Describes one surcharge of the estimate: code, name, description, level, a percentage and a flat
 * amount, each with a minimum and a maximum. The range setters keep the minimum from exceeding the
 * maximum by dragging the other bound along.
 */
using PECore;
using System;

namespace PEModel5
{
    [Serializable]
    public class AddonModel : ModelBase
    {
        private string code = string.Empty;
        public string Code { get => code; set => SetProperty(ref code, value, nameof(Code)); }

        private string name = string.Empty;
        public string Name { get => name; set => SetProperty(ref name, value, nameof(Name)); }

        private string description = string.Empty;
        public string Description { get => description; set => SetProperty(ref description, value, nameof(Description)); }

        private AddonLavelType addonLavel;
        public AddonLavelType AddonLavel { get => addonLavel; set => SetProperty(ref addonLavel, value, nameof(AddonLavel)); }

        private double percentege;
        public double Percentege { get => percentege; set => SetProperty(ref percentege, value, nameof(Percentege)); }

        private double percentegeMinimum;
        /// <summary>
        /// A minimum at or above the current maximum first raises the maximum to it: with maximum
        /// 10, a minimum of 15 leaves both bounds at 15.
        /// </summary>
        public double PercentegeMinimum
        {
            get => percentegeMinimum;
            set
            {
                if (value >= PercentegeMaximum)
                {
                    SetProperty(ref percentegeMaximum, value, nameof(PercentegeMaximum));
                }
                SetProperty(ref percentegeMinimum, value, nameof(PercentegeMinimum));
            }
        }

        private double percentegeMaximum;
        /// <summary>
        /// The mirror rule: a maximum at or below the minimum lowers the minimum first, so maximum
        /// 3 against minimum 5 leaves both bounds at 3.
        /// </summary>
        public double PercentegeMaximum
        {
            get => percentegeMaximum;
            set
            {
                if (value <= PercentegeMinimum)
                {
                    SetProperty(ref percentegeMinimum, value, nameof(PercentegeMinimum));
                }
                SetProperty(ref percentegeMaximum, value, nameof(PercentegeMaximum));
            }
        }

        private double flatAmount;
        public double FlatAmount { get => flatAmount; set => SetProperty(ref flatAmount, value, nameof(FlatAmount)); }

        private double flatAmountMinimum;
        /// <summary>
        /// The flat amount bounds follow the same two rules as the percentage bounds.
        /// </summary>
        public double FlatAmountMinimum
        {
            get => flatAmountMinimum;
            set
            {
                if (value >= FlatAmountMaximum)
                {
                    SetProperty(ref flatAmountMaximum, value, nameof(FlatAmountMaximum));
                }
                SetProperty(ref flatAmountMinimum, value, nameof(FlatAmountMinimum));
            }
        }

        private double flatAmountMaximum;
        public double FlatAmountMaximum
        {
            get => flatAmountMaximum;
            set
            {
                if (value <= FlatAmountMinimum)
                {
                    SetProperty(ref flatAmountMinimum, value, nameof(FlatAmountMinimum));
                }
                SetProperty(ref flatAmountMaximum, value, nameof(FlatAmountMaximum));
            }
        }
    }
}
