/*
 * Holds the calculation rounding preferences and forwards each change into static MathHelper
 * properties through the callback given to SetProperty, so these values steer rounding across the
 * program and not only in this object. Each callback also raises the matching
 * "DontHaveDefaultValue" flag, whose getter compares against hard-coded defaults of Lavel3, 2 and
 * 2. Clone builds its copy through the public setters, so the same callbacks apply to the copy.
 */
namespace PESettings
{
    using PECore;

    public class CalculationSettingsModel : ModelBase
    {
        /// <summary>
        /// The initial values of these three fields must stay equal to the constants in the three
        /// default flags below, or a fresh model would report non-default values.
        /// </summary>
        private CalculationRoundingLavelType _calculationRoundingLavel = CalculationRoundingLavelType.Lavel3;

        private int _calculationRoindingIndex = 2;

        private int _quantityRoundingIndex = 2;

        public CalculationRoundingLavelType CalculationRoundingLavel
        {
            get
            {
                return _calculationRoundingLavel;
            }
            set
            {
                SetProperty(ref _calculationRoundingLavel, value, () =>
                {
                    MathHelper.RoundingLavel = value;
                    // The flag has no setter, so it is raised by name here; the string must match
                    // the property name exactly, since it is not written with nameof.
                    OnPropertyChanged("IsCalculationRoundingLavelDontHaveDefaultValue");
                }, nameof(CalculationRoundingLavel));
            }
        }

        public bool IsCalculationRoundingLavelDontHaveDefaultValue
        {
            get
            {
                return this.CalculationRoundingLavel != CalculationRoundingLavelType.Lavel3;
            }
        }

        public int CalculationRoindingIndex
        {
            get
            {
                return _calculationRoindingIndex;
            }
            set
            {
                // Clamped before SetProperty, so the stored field, MathHelper.RoundingIndex and
                // the default flag all see the same bounded value.
                value = MathHelper.ClampRoundingIndex(value);

                SetProperty(ref _calculationRoindingIndex, value, () =>
                {
                    MathHelper.RoundingIndex = value;
                    OnPropertyChanged("IsCalculationRoindingIndexDontHaveDefaultValue");
                }, nameof(CalculationRoindingIndex));
            }
        }

        public int QuantityRoundingIndex
        {
            get
            {
                return _quantityRoundingIndex;
            }
            set
            {
                // This value is not clamped; it reaches MathHelper.QuantityRoundingIndex as given.
                SetProperty(ref _quantityRoundingIndex, value, () =>
                {
                    MathHelper.QuantityRoundingIndex = value;
                    // The notified name keeps the "Roinding" spelling of the flag property it
                    // refers to.
                    OnPropertyChanged("IsQuantityRoindingIndexDontHaveDefaultValue");
                }, nameof(QuantityRoundingIndex));
            }
        }

        public bool IsCalculationRoindingIndexDontHaveDefaultValue
        {
            get
            {
                return this.CalculationRoindingIndex != 2;
            }
        }

        public bool IsQuantityRoindingIndexDontHaveDefaultValue
        {
            get
            {
                return this.QuantityRoundingIndex != 2;
            }
        }

        public void RaiseAll()
        {

        }

        public override object Clone()
        {
            return new CalculationSettingsModel()
            {
                CalculationRoundingLavel = this.CalculationRoundingLavel,
                CalculationRoindingIndex = this.CalculationRoindingIndex,
                QuantityRoundingIndex = this.QuantityRoundingIndex
            };
        }
    }
}
