/*
 * Exposes the multiplier model to the dialog and raises the change notifications itself, since the
 * model has none.
 */
using PEGenerators.Multiplier.Model;
using PEModel;
using System.ComponentModel;

namespace PEGenerators.Multiplier.ViewModel
{
    public class ViewModel : INotifyPropertyChanged
    {
        MultiplierModel model;
        public RowModel Row 
        { 
            get => model.OriginalRow; 
            set {
                model.OriginalRow = value;

                OnPropertyChanged(nameof(Row));
                OnPropertyChanged(nameof(CorrectedRow));
            }
        }
        public RowModel CorrectedRow { 
            get => model.CorrectedRow;
        }
        public double Multiplier 
        { 
            get => model.Multiplier; 
            set { 
                model.Multiplier = value; 

                OnPropertyChanged(nameof(Multiplier));
                // CorrectedRow depends on the multiplier, so its binding is told to re-read it,
                // and the model then recomputes the row.
                OnPropertyChanged(nameof(CorrectedRow));
            } 
        }

        public ViewModel(RowModel inputRow)
        {
            model = new MultiplierModel();
            // The model's empty default row is replaced by the caller's row directly.
            model.OriginalRow = inputRow;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Update lets a caller force the Row binding to refresh after changing the row from
        /// outside.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(nameof(Row));
        }
    }
}
