/*
 * Keeps the state of the formula dialog. It holds the object returned by Clone on the passed model
 * and five selection flags mirroring the radio buttons. A sample row is made by RowFactory and
 * used to test formulas. Two commands wrap the accept and cancel actions supplied by the view.
 */
using PECore;
using PEModel;
using System;

namespace PEEstimatingEditing.FormulasDefinitionsDialog
{
    public class FormulasDefinitionsViewModel : ViewModelBase
    {
        public FormulasDefinitionsModel FormulasDefinitionsModel
        {
            get { return _formulasDefinitionsModel; }
            set { SetProperty(ref _formulasDefinitionsModel, value); }
        }
        private FormulasDefinitionsModel _formulasDefinitionsModel;


        /// <summary>
        /// Each flag's setter passes SetProperty a callback that raises SelectedFormula, so
        /// bindings on that property refresh when the chosen column changes.
        /// </summary>
        public bool Formula01Selected { get { return _formula01Selected; } set { SetProperty(ref _formula01Selected, value, () => OnPropertyChanged("SelectedFormula")); } }
        private bool _formula01Selected;
        public bool Formula02Selected { get { return _formula02Selected; } set { SetProperty(ref _formula02Selected, value, () => OnPropertyChanged("SelectedFormula")); } }
        private bool _formula02Selected;
        public bool Formula03Selected { get { return _formula03Selected; } set { SetProperty(ref _formula03Selected, value, () => OnPropertyChanged("SelectedFormula")); } }
        private bool _formula03Selected;
        public bool Formula04Selected { get { return _formula04Selected; } set { SetProperty(ref _formula04Selected, value, () => OnPropertyChanged("SelectedFormula")); } }
        private bool _formula04Selected;
        public bool Formula05Selected { get { return _formula05Selected; } set { SetProperty(ref _formula05Selected, value, () => OnPropertyChanged("SelectedFormula")); } }
        private bool _formula05Selected;

        /// <summary>
        /// Колоната, която е избрана в момента (радиобутон "Колона 1/2/3/4/5").
        /// </summary>
        public FormulaModel SelectedFormula
        {
            // Returns null when no flag is set. It checks slot 1 first, whereas the view's own
            // lookup falls back to slot 1 last.
            get
            {
                if (Formula01Selected) return _formulasDefinitionsModel.Formula01;
                if (Formula02Selected) return _formulasDefinitionsModel.Formula02;
                if (Formula03Selected) return _formulasDefinitionsModel.Formula03;
                if (Formula04Selected) return _formulasDefinitionsModel.Formula04;
                if (Formula05Selected) return _formulasDefinitionsModel.Formula05;
                return null;
            }
        }

        /// <summary>
        /// Празен ред, върху който се проверява дали формулата е вярна.
        /// </summary>
        public RowModel SampleRow
        {
            // A row from RowFactory.CreateRow. Formula checks run against it, and the dialog shows
            // its result as the value for an empty position.
            get { return _sampleRowModel; }
            set { SetProperty(ref _sampleRowModel, value); }
        }
        private RowModel _sampleRowModel;


        public HomeCommand AcceptCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }

        public FormulasDefinitionsViewModel(FormulasDefinitionsModel formulasDefinitionsModel, Action acceptAction, Action cancelAction)
        {
            // All edits go to the object Clone returns. That object is what the view's Run hands
            // back on accept.
            FormulasDefinitionsModel = (FormulasDefinitionsModel)formulasDefinitionsModel.Clone();
            SampleRow = RowFactory.CreateRow();
            // Column 1 starts selected, so the view has a slot to load as soon as it is
            // constructed.
            Formula01Selected = true;
            AcceptCommand = new HomeCommand(acceptAction);
            CancelCommand = new HomeCommand(cancelAction);
        }
    }
}
