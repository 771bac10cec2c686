/*
 * Holds the hourly price for the dialog and exposes OK and Cancel commands that only call whatever
 * AcceptAction and CancelAction the owning window assigns. The view model never closes anything
 * itself, and a command whose action is still null does nothing.
 */
namespace PEEstimatingEditing.RecommendedHourPriceDialog
{
    using System;
    using PECore;

    public class RecommendedHourPriceViewModel : ViewModelBase
    {
        private double _recommendedHourPrice;
        public double RecommendedHourPrice
        {
            get => this._recommendedHourPrice;
            set => this.SetProperty(ref this._recommendedHourPrice, value);
        }

        public HomeCommand AcceptCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }

        public Action AcceptAction { get; set; }
        public Action CancelAction { get; set; }

        public RecommendedHourPriceViewModel(double recommendedHourPrice)
        {
            // The caller's price seeds the bound value and user edits overwrite it. The value
            // stays readable after Cancel, so callers must check DialogResult before using it.
            this.RecommendedHourPrice = recommendedHourPrice;

            this.AcceptCommand = new HomeCommand(this.AcceptExecute);
            this.CancelCommand = new HomeCommand(this.CancelExecute);
        }

        private void AcceptExecute()
        {
            if (this.AcceptAction != null)
                this.AcceptAction();
        }

        private void CancelExecute()
        {
            if (this.CancelAction != null)
                this.CancelAction();
        }
    }
}
