/*
 * Asks for the real distance, in metres, between the two points of a calibration line. The box
 * starts with the suggested distance; the apply button accepts only a positive number and keeps
 * the dialog open otherwise, like the prompt in QuantitiesDialogs.
 */
using System.Globalization;
using System.Windows;
using EldaDor;
using PETheme.Controls;

namespace EldaDorView
{
    public partial class CalibrationDialog : DialogWindow
    {
        public CalibrationDialog(double suggestedMeters, double measuredPoints)
        {
            InitializeComponent();
            MetersBox.Text = suggestedMeters > 0 ? suggestedMeters.ToString("0.###", CultureInfo.CurrentCulture) : string.Empty;
            MeasuredText.Text = string.Format(CultureInfo.CurrentCulture, "Измерено на чертежа: {0:N1} pt", measuredPoints);
            Loaded += (s, e) => { MetersBox.Focus(); MetersBox.SelectAll(); };
        }

        /// <summary>The accepted distance in metres.</summary>
        public double Meters { get; private set; }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            double meters = QuantitiesText.ParseNumber((MetersBox.Text ?? string.Empty).Trim());
            if (!(meters > 0))
            {
                ErrorText.Text = "Въведете положително число - например 5 или 5,25.";
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            Meters = meters;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
