/*
 * Describes one surcharge of the estimate: code, name, description, level, a percentage and a flat
 * amount, each with a minimum and a maximum. The range setters keep the minimum from exceeding the
 * maximum by dragging the other bound along. IsVat recognises a value-added-tax entry from its
 * code or name. Clone copies every stored value through the public setters.
 */
using PECore;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace PEModel
{
    [Serializable]
    public class AddonModel : ModelBase
    {
        private string code = string.Empty;
        /// <summary>
        /// The extra callback raises a change notification for IsVat, since that flag is derived
        /// from Code.
        /// </summary>
        public string Code { get => code; set => SetProperty(ref code, value, () => OnPropertyChanged(nameof(IsVat)), nameof(Code)); }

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

        /// <summary>
        /// XmlIgnore keeps this computed flag out of the saved XML.
        /// </summary>
        [XmlIgnore]
        public bool IsVat
        {
            get
            {
                // The code is trimmed, stripped of trailing dots and upper-cased, so 'vat.' and '
                // ддс. ' both match.
                var c = (code ?? string.Empty).Trim().TrimEnd('.').ToUpperInvariant();
                if (c == "ДДС" || c == "VAT") return true;
                // If the code test fails, the lower-cased name matches when it contains either
                // phrase anywhere, so longer names still count.
                var n = (name ?? string.Empty).ToLowerInvariant();
                // (вкл. старата грешна версия "добаавена стойност" — от PE)
                return n.Contains("добавена стойност") || n.Contains("добаавена стойност");
            }
        }

        public override object Clone()
        {
            // The minimum is set before the maximum; a source pair of 5 and 10 arrives unchanged,
            // because minimum 5 first raises the new object's maximum from 0 to 5, and the maximum
            // then moves it to 10.
            return new AddonModel()
            {
                Code = this.Code,
                Name = this.Name,
                Description = this.Description,
                AddonLavel = this.AddonLavel,
                Percentege = this.Percentege,
                PercentegeMinimum = this.PercentegeMinimum,
                PercentegeMaximum = this.PercentegeMaximum,
                FlatAmount = this.FlatAmount,
                FlatAmountMinimum = this.FlatAmountMinimum,
                FlatAmountMaximum = this.FlatAmountMaximum
            };
        }
        public AddonModel CloneThis()
        { return (AddonModel)Clone(); }
    }
}
