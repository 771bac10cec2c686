/*
 * Holds the three editable calculation settings for the dialog together with the values it was
 * opened with. The Apply command is enabled only while at least one value differs from that
 * baseline, and each setter asks the command to re-evaluate. Apply and Cancel do nothing
 * themselves and forward to the actions the window supplies.
 */
using PECore;
using System;

namespace PESettingsView
{
    public class CalculationViewModel : ViewModelBase
    {
        #region Fields
        private CalculationRoundingLavelType _calculationRoundingLavel;
        /// <summary>
        /// The _old fields are set once in the constructor and serve as the baseline for
        /// ApplyCanExecute.
        /// </summary>
        private CalculationRoundingLavelType _oldCalculationRoundingLavel;
        private int _calculationIndex;
        private int _oldCalculationIndex;
        private int _quantityIndex;
        private int _oldQuantityIndex;
        #endregion Fields

        #region Properties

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
                    // This null check is needed because the constructor assigns these properties
                    // before ApplyCommand is created.
                    if (ApplyCommand != null)
                    {
                        ApplyCommand.RaiseCanExecuteChanged();
                    }
                });
            }
        }

        /// <summary>
        /// This is the selected position among the dialog's five precision entries, 0 to 4; for
        /// example, index 2 is the entry shown as "0,00".
        /// </summary>
        public int CalculationIndex
        {
            get
            {
                return _calculationIndex;
            }
            set
            {
                SetProperty(ref _calculationIndex, value, () =>
                {
                    if (ApplyCommand != null)
                    {
                        ApplyCommand.RaiseCanExecuteChanged();
                    }
                });
            }
        }

        public int QuantityIndex
        {
            get
            {
                return _quantityIndex;
            }
            set
            {
                SetProperty(ref _quantityIndex, value, () =>
                {
                    if (ApplyCommand != null)
                    {
                        ApplyCommand.RaiseCanExecuteChanged();
                    }
                });
            }
        }
        public HomeCommand ApplyCommand { get; set; }

        public HomeCommand CancelCommand { get; set; }
        public Action ApplyAction
        {
            get;
            set;
        }
        public Action CancelAction
        {
            get;
            set;
        }

        #endregion Properties


        #region Methods

        public CalculationViewModel(CalculationRoundingLavelType calculationRoundingLavel, int calculationIndex, int quantotyIndex, Action applyAction, Action cancelAction)
        {
            // Properties are set before the commands exist, so their setters skip
            // RaiseCanExecuteChanged during construction.
            CalculationRoundingLavel = calculationRoundingLavel;
            _oldCalculationRoundingLavel = calculationRoundingLavel;
            CalculationIndex = calculationIndex;
            _oldCalculationIndex = calculationIndex;
            QuantityIndex = quantotyIndex;
            _oldQuantityIndex = quantotyIndex;
            ApplyAction = applyAction;
            CancelAction = cancelAction;
            ApplyCommand = new HomeCommand(ApplyExecute, ApplyCanExecute);
            CancelCommand = new HomeCommand(CancelExecute);
        }
        private void ApplyExecute()
        {
            // When a null action is passed in, Apply and Cancel have no effect.
            if (ApplyAction != null)
            {
                ApplyAction();
            }
        }
        private bool ApplyCanExecute()
        {
            // For example, opened with indexes 2 and 3: changing the calculation index to 4
            // enables Apply, and changing it back to 2 disables it again.
            return (_calculationRoundingLavel != _oldCalculationRoundingLavel) || (_calculationIndex != _oldCalculationIndex) || (_quantityIndex != _oldQuantityIndex);
        }
        private void CancelExecute()
        {
            if (CancelAction != null)
            {
                CancelAction();
            }
        }
        #endregion Methods

    }
}
