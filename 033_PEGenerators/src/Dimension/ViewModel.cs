/*
 * Drives the unit-conversion dialog. It lists the dimensions the row's unit can convert to and
 * reruns the conversion whenever a new one is selected. On Accept it applies the working copy to
 * the original row using the two checkbox flags, then closes through the window's delegate.
 */
using PECore;
using PEDimesionService;
using PEModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEGenerators.Dimension
{
    public class ViewModel : ViewModelBase
    {
        private DimensionConvertModel _dimensionCovertModel;
        private DimensionService _dimensionService;
        private ObservableCollection<DimensionModel> _avalibaleDimensions;
        private DimensionModel _selectedDimensionModel;
        private RowModel _selectedRow;
        private bool _hasConversion;
        /// <summary>
        /// Both flags start true, so an unchanged Accept replaces the dimension and converts the
        /// quantity.
        /// </summary>
        private bool _replaceOriginalDimension = true;
        private bool _convertOriginalQuantity = true;

        public DimensionConvertModel DimensionConvertModel
        {
            get => _dimensionCovertModel;
            set => SetProperty(ref _dimensionCovertModel, value);
        }

        public ObservableCollection<DimensionModel> AvalibaleDimensions
        {
            get => _avalibaleDimensions;
            set => SetProperty(ref _avalibaleDimensions, value, 
                () => OnPropertyChanged(nameof(AvalibaleDimensionsDescriptions)));
        }

        public string[] AvalibaleDimensionsDescriptions => _avalibaleDimensions?.Select(d => d.Description).ToArray();

        public DimensionModel SelectedDimensionModel
        {
            get => _selectedDimensionModel;
            set
            {
                // SetProperty returns true only when the value changed, so reselecting the same
                // item does not rerun the conversion.
                if(SetProperty(ref _selectedDimensionModel, value))
                {
                    // Any exception from the code lookup or the conversion is discarded, leaving
                    // the working copy as the last successful conversion left it.
                    try
                    {
                        string convertToCode = _dimensionService.GetDimensionCode(_selectedDimensionModel);
                        DimensionConvertModel converted = new DimensionConvertModel(_dimensionService, _selectedRow);
                        converted.ConvertToDimension(convertToCode);
                        DimensionConvertModel = converted;
                        _hasConversion = true;
                    }
                    catch { }
                }
            }
        }

        public bool ReplaceOriginalDimension
        {
            get => _replaceOriginalDimension;
            set => SetProperty(ref _replaceOriginalDimension, value);
        }

        public bool ConvertOriginalQuantity
        {
            get => _convertOriginalQuantity;
            set => SetProperty(ref _convertOriginalQuantity, value);
        }

        public HomeCommand ApplayCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }
        public Action CloseAction { get; set; }

        public ViewModel(DimensionService dimensionService, RowModel selectedRow, Action closeAction)
        {
            _dimensionService = dimensionService;
            _selectedRow = selectedRow;
            CloseAction = closeAction;

            // Created before SelectedDimensionModel is set below, so a working copy exists even
            // when no conversion succeeds.
            DimensionConvertModel = new DimensionConvertModel(_dimensionService, selectedRow);
            AvalibaleDimensions = new ObservableCollection<DimensionModel>();
            try
            {
                foreach(DimensionModel avalibaleDim in _dimensionService.GetAvailableDimensions(selectedRow.RowDimension)) 
                    AvalibaleDimensions.Add(avalibaleDim);
                // Selecting the row's own dimension runs a first conversion, so NewRow normally
                // exists before the user picks anything.
                SelectedDimensionModel = _dimensionService.FindDimensionByKey(selectedRow.RowDimension);
            }
            catch { }
            ApplayCommand = new HomeCommand(ApplayExecute, CommandCanExecute);
            CancelCommand = new HomeCommand(CancelExecute, CommandCanExecute);
        }

        private void ApplayExecute()
        {
            if (_hasConversion)
                DimensionConvertModel.ApplyToOriginalRow(ReplaceOriginalDimension, ConvertOriginalQuantity);
            CloseAction.Invoke();
        }

        private void CancelExecute()
        {
            CloseAction.Invoke();
        }

        /// <summary>
        /// Both commands are enabled only while a close delegate is set.
        /// </summary>
        private bool CommandCanExecute() => CloseAction != null;
    }
}
