/*
 * Adapts the delivery model for the dialog and raises the change notifications for it, since the
 * model has none.
 */
using PEGenerators.Delivery.Model;
using PEModel;
using System.ComponentModel;

namespace PEGenerators.Delivery.ViewModel
{
    public class ViewModel : INotifyPropertyChanged
    {
        DeliveryModel model;
        public RowModel Row
        {
            get => model.Row;
        }

        public string DeliveryName
        {
            get => model.DeliveryName;
            set
            {
                model.DeliveryName = value;
                OnPropertyChanged(nameof(DeliveryName));
                // Row is rebuilt from all four inputs on each read, so every setter also announces
                // Row to make the shown row re-read.
                OnPropertyChanged(nameof(Row));
            }
        }
        public string DeliveryDim
        {
            get => model.DeliveryDim;
            set
            {
                model.DeliveryDim = value;
                OnPropertyChanged(nameof(DeliveryDim));
                OnPropertyChanged(nameof(Row));
            }
        }
        public double DeliveryQuantity
        {
            get => model.DeliveryQuantity;
            set
            {
                model.DeliveryQuantity = value;
                OnPropertyChanged(nameof(DeliveryQuantity));
                OnPropertyChanged(nameof(Row));
            }
        }

        public double TargetPrice
        {
            get => model.TargetPrice;
            set
            {
                model.TargetPrice = value;
                OnPropertyChanged(nameof(TargetPrice));
                OnPropertyChanged(nameof(Row));
            }
        }

        public ViewModel(RowModel originalRow)
        {
            // The model clones the row, so edits here never reach the caller's row directly.
            model = new DeliveryModel(originalRow);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Update()
        {
            // Update forces a Row refresh without changing any input.
            OnPropertyChanged(nameof(Row));
        }
    }
}
