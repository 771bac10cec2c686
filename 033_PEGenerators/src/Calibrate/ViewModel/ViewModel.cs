/*
 * Wraps the calibration model for the dialog. Every setter also announces the values derived from
 * it, because the model's Resource and MinimalTargetPrice are computed on read and have no
 * notifications of their own.
 */
using PECore;
using PEGenerators.Calibrate.Model;
using PEModel;

namespace PEGenerators.Calibrate.ViewModel
{
    public class ViewModel : ViewModelBase
    {
        CalibrateModel model;
        public CalibrateModel Model
        {
            get => model;
            set => SetProperty(ref model, value);
        }

        public RowModel Row
        {
            get => model.Row;
            set
            {
                model.Row = value;
                OnPropertysChanged(new string[] { nameof(MinimalTargetPrice), nameof(Row) });
            }
        }

        public ResourceModel Resource
        {
            get => model.Resource;
            set
            {
                model.Resource = value;
                OnPropertysChanged(new string[] { nameof(MinimalTargetPrice), nameof(Resource) });
            }
        }

        public CalibrateMode Mode
        {
            get => model.Mode;
            set 
            { 
                model.Mode = value;
                // Resource is raised too, since its getter recalculates with the mode.
                OnPropertysChanged(new string[] { nameof(MinimalTargetPrice), nameof(Mode), nameof(Resource) });
            }
        }

        public double TargetPrice
        {
            get => model.TargetPrice;
            set
            {
                model.TargetPrice = value;
                // RaiseAll is called on the model's copied row, not on the caller's row.
                Row.RaiseAll();
                OnPropertysChanged(new string[] { nameof(MinimalTargetPrice), nameof(TargetPrice), nameof(Row), nameof(Resource) });
            }
        }

        public double MinimalTargetPrice => model.MinimalTargetPrice;

        public ViewModel(RowModel inputRow)
        {
            Model = new CalibrateModel(inputRow);
            // The first resource becomes the one to calibrate, but only if the list exists, is not
            // empty and its first entry is not null. Otherwise the blank resource from the model's
            // constructor stays.
            if (model.Row.RowAnalisys.Resources != null &&
                model.Row.RowAnalisys.Resources.Count > 0 &&
                model.Row.RowAnalisys.Resources[0] != null)
            {
                this.Resource = model.Row.RowAnalisys.Resources[0];
                this.OnPropertyChanged(nameof(Resource));
            }
        }

        public void Update()
        {
            // Update re-announces Row for callers that changed it from outside.
            OnPropertyChanged(nameof(Row));
        }
    }
}
