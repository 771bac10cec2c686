/*
 * Collects a slope in one of two fixed modes, either rise over run or an angle, chosen once by the
 * constructor and kept in _kind. Every keystroke goes through Input_TextChanged to ReadSlope and
 * UpdatePreview, which rebuild a MarkupSlopeModel from the boxes. The apply button builds the
 * model the same way and only publishes it through Slope when IsValid holds.
 */
using System;
using System.Globalization;
using System.Windows;
using EldaDor;
using PETheme.Controls;

namespace EldaDorView
{
    /// <summary>
    /// Въвеждане на наклон - като отношение 1:10 (издигане за 10 хоризонтално) или
    /// като ъгъл в градуси. С жива проверка.
    /// </summary>
    public partial class SlopeDialog : DialogWindow
    {
        /// <summary>
        /// Fixes which panel is shown and which boxes ReadSlope reads for the dialog's whole life.
        /// </summary>
        private readonly SlopeKind _kind;

        public SlopeDialog(SlopeKind kind, MarkupSlopeModel current)
        {
            InitializeComponent();
            _kind = kind;

            var culture = CultureInfo.CurrentCulture;

            RatioPanel.Visibility = kind == SlopeKind.Ratio ? Visibility.Visible : Visibility.Collapsed;
            AnglePanel.Visibility = kind == SlopeKind.Angle ? Visibility.Visible : Visibility.Collapsed;

            if (kind == SlopeKind.Ratio)
            {
                RiseBox.Text = current != null && current.Kind == SlopeKind.Ratio
                    ? current.Rise.ToString("0.###", culture) : string.Empty;
                // With no earlier ratio, run defaults to 100 and rise stays empty, so the preview
                // stays blank until a rise is typed.
                RunBox.Text = current != null && current.Kind == SlopeKind.Ratio
                    ? current.Run.ToString("0.###", culture) : "100";
            }
            else
            {
                // Any earlier slope fills this box, including a ratio, which appears here as its
                // Degrees value.
                AngleBox.Text = current != null ? current.Degrees.ToString("0.##", culture) : string.Empty;
            }

            UpdatePreview();

            // Курсорът веднага в полето, готово за писане.
            Loaded += (s, e) =>
            {
                // Selecting the prefilled text lets the first keystroke replace it.
                var first = kind == SlopeKind.Ratio ? RiseBox : AngleBox;
                first.Focus();
                first.SelectAll();
            };
        }

        /// <summary>Получава се, след като потребителят натисне „Приложи“.</summary>
        public MarkupSlopeModel Slope { get; private set; }

        private MarkupSlopeModel ReadSlope()
        {
            if (_kind == SlopeKind.Angle)
            {
                double? a = ReadNumber(AngleBox);
                return a.HasValue ? MarkupSlopeModel.FromAngle(a.Value) : null;
            }

            double? rise = ReadNumber(RiseBox);
            double? run = ReadNumber(RunBox);
            // A missing or unparsable box yields null, which UpdatePreview and ApplyButton_Click
            // treat the same as an invalid model.
            if (!rise.HasValue || !run.HasValue) return null;
            return MarkupSlopeModel.FromRatio(rise.Value, run.Value);
        }

        private static double? ReadNumber(System.Windows.Controls.TextBox box)
        {
            // Spaces are stripped, so "1 200" reads as 1200; empty or unparsable text returns
            // null.
            string raw = (box.Text ?? string.Empty).Trim().Replace(" ", string.Empty);
            double value;

            // Приема се и с запетая, и с точка като десетичен знак.
            if (double.TryParse(raw, System.Globalization.NumberStyles.Float, CultureInfo.CurrentCulture, out value) ||
                double.TryParse(raw, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;

            return null;
        }

        private void UpdatePreview()
        {
            // Returns without change if the preview block is not available.
            if (PreviewText == null) return;

            var model = ReadSlope();
            if (model == null || !model.IsValid)
            {
                PreviewText.Text = string.Empty;
                return;
            }

            var culture = CultureInfo.CurrentCulture;
            PreviewText.Text = _kind == SlopeKind.Ratio
                ? string.Format(culture, "Коефициент {0:0.0000} · ъгъл {1:0.##}°", model.Factor, model.Degrees)
                : string.Format(culture, "Коефициент {0:0.0000} · отношение {1:0.##}:100",
                    model.Factor, Math.Tan(model.Angle * Math.PI / 180.0) * 100.0);
        }

        private void Input_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any edit hides a stale error until the next apply.
            if (ErrorText != null) ErrorText.Visibility = Visibility.Collapsed;
            UpdatePreview();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            var model = ReadSlope();
            if (model == null || !model.IsValid)
            {
                ErrorText.Text = _kind == SlopeKind.Ratio
                    ? "Въведете издигане (0 или повече) и хоризонтала (над 0) - например 5 и 100."
                    : "Въведете ъгъл от 0 до 89 градуса.";
                ErrorText.Visibility = Visibility.Visible;
                return;
            }

            // Slope is set before DialogResult, which closes the window, so callers can read it
            // once ShowDialog returns true.
            Slope = model;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Slope stays null on cancel.
            DialogResult = false;
        }
    }
}
