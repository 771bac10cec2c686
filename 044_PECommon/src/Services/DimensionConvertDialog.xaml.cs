/*
 * Asks how a resource in one unit of measure should be converted, and returns the chosen target
 * unit and a positive factor. The constructor asks the DimensionService for all user units and for
 * the units reachable from the old one. When those are known, option 1 lists them, and picking one
 * computes the factor into the coefficient box and mirrors the unit into the full list. Otherwise
 * option 1 is disabled and only a typed coefficient is possible. Accepting always reads the
 * coefficient box and the full unit list, so both options end in the same two results.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PECore;
using PEDimesionService;
using PESettings;
using PETheme.Controls;

namespace PECommon.Services
{
    /// <summary>
    /// Interaction logic for DimensionConvertDialog.xaml
    /// </summary>
    public partial class DimensionConvertDialog : DialogWindow
    {
        /// <summary>
        /// Unit being converted from, as the caller gave it; when it is empty, picking a unit in
        /// option 1 computes no factor.
        /// </summary>
        private string _oldDimension = string.Empty;
        private UserGroupDimensionModel _userDimensions;
        private DimensionService _dimensionService;

        /// <summary>
        /// Set only on accept, from the full unit list, and null if nothing is selected there; it
        /// stays unset when the dialog is cancelled or closed with Escape.
        /// </summary>
        public string NewDimension { get; set; }

        /// <summary>
        /// Accepted factor, always positive and finite because it only ever comes through
        /// TryReadCoefficient.
        /// </summary>
        public double Coeficient { get; set; }

        /// <param name="option1Title">Конвертиране по дименсия</param>
        /// <param name="option2Title">Конвертиране с коефициент</param>
        public DimensionConvertDialog(string oldDimension, DimensionService dimensionService, string windowTitle = "Конвертиране на ресурс",
            string questionTitle = "Изберете опция за конвертиране на даденият ресурс", string option1Title = "Конвертиране по дименсия",
            string option2Title = "Конвертиране с коефициент", string newDimension = null)
        {
            InitializeComponent();

            _dimensionService = dimensionService;
            _oldDimension = oldDimension;

            Header = windowTitle;
            QestionTextBlock.Text = questionTitle;
            Option1.Content = option1Title;
            Option2.Content = option2Title;

            string[] avaibleUnits = null;
            string[] allDimensions = null;
            string promptKey = string.Empty;
            // The three calls share one try, so a failure skips the ones after it. For example, if
            // GetAvailableKeys throws, avaibleUnits stays null and promptKey stays empty, and the
            // dialog falls into the coefficient-only branch.
            try
            {
                allDimensions = _dimensionService.GetAllUserDimensions();
                avaibleUnits = _dimensionService.GetAvailableKeys(oldDimension);
                promptKey = _dimensionService.GetDimensionCode(newDimension);
            }
            catch
            {
                //ignore errors
            }
            if (allDimensions != null)
            {
                foreach (var dimension in allDimensions)
                {
                    AllDimensionsComboBox.Items.Add(dimension);
                }
            }
            // Option 1 is offered when reachable units are known and either no target was
            // requested or the requested target's code is among them. For example, if newDimension
            // is given and its code is found but is not in avaibleUnits, the else branch runs.
            if (avaibleUnits != null && (newDimension == null || (promptKey != string.Empty && avaibleUnits.Contains(promptKey))))
            {
                foreach (var dimension in avaibleUnits)
                {
                    // The combo shows user codes converted from the service keys, so its
                    // SelectedItem is what the selection handler passes to Convert.
                    DimensionsComboBox.Items.Add(dimensionService.GetUserDimensionCode(dimension));
                }

                //if has available from dimesion add it select it on combobox
                DimensionsComboBox.SelectedItem = _dimensionService.GetUserDimensionCode(_oldDimension);

                // prefer the dimension-based conversion when it is available
                Option1.IsChecked = true;

                // Ако е подаден нов продукт, го избираме в комбомо-бокса ако е възможно
                try
                {
                    // Runs after the old unit was preselected, so a requested target replaces that
                    // selection, and its SelectionChanged recomputes the factor and the full-list
                    // selection.
                    if (!String.IsNullOrEmpty(newDimension))
                    {
                        var userNewDimension = _dimensionService.GetUserDimensionCode(newDimension);
                        DimensionsComboBox.SelectedItem = userNewDimension;
                    }
                }
                catch { }
            }
            else
            {
                // A disabled option 1 cannot be checked by the user; UpdateOptions also dims its
                // card.
                Option1.IsEnabled = false;
                Option1Hint.Text = string.IsNullOrEmpty(oldDimension) ? "Няма мерна единица, от която да се конвертира - само с коефициент."
                    : string.Format("Няма връзка между „{0}“ и другите мерни единици - само с коефициент.", oldDimension);

                Option2.IsChecked = true;
                try
                {
                    // Preselects the old unit in the full list, so that, if it is listed,
                    // accepting without touching the list returns it as NewDimension; a failure
                    // just leaves no selection.
                    AllDimensionsComboBox.SelectedItem = _dimensionService.GetUserDimensionCode(_oldDimension);
                }
                catch { }
            }

            // Applies visibility, highlight and dimming again after either branch has set the
            // checked and enabled states, so the final layout does not depend on which Checked
            // events fired.
            UpdateOptions();

            // Escape closes without setting DialogResult, so NewDimension and Coeficient keep
            // their defaults.
            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    Close();
                }
            };
        }


        /// <summary>
        /// Both options finish here, because option 1 works only by filling the coefficient box and
        /// the full list. Any sender other than AcceptButton counts as cancel.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (!ReferenceEquals(sender, AcceptButton))
            {
                DialogResult = false;
                return;
            }

            // On invalid input the dialog stays open, shows the error and selects the text for
            // retyping.
            if (!TryReadCoefficient(ConvetIndexTextBox.Text, out var value))
            {
                ErrorText.Text = "Коефициентът трябва да е число, по-голямо от 0 (например 1000 или 0,001).";
                ErrorText.Visibility = Visibility.Visible;
                ConvetIndexTextBox.Focus();
                ConvetIndexTextBox.SelectAll();
                return;
            }

            Coeficient = value;
            NewDimension = (string)AllDimensionsComboBox.SelectedItem;
            DialogResult = true;
        }

        /// <summary>
        /// Hides the error as soon as the text is edited; the null check covers an event raised
        /// before the named field is connected.
        /// </summary>
        private void ConvetIndexTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ErrorText != null)
            {
                ErrorText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads a conversion coefficient the way a human types it. Spaces are ignored and a comma is read
        /// as a decimal point, so both "0,001" and "0.001" are accepted no matter what the machine's regional settings are.
        /// </summary>
        public static bool TryReadCoefficient(string text, out double value)
        {
            value = 0;
            // Null, empty or whitespace-only text fails with value 0.
            if (string.IsNullOrWhiteSpace(text)) return false;

            // Removes ordinary whitespace plus the no-break and narrow no-break spaces, so " 1
            // 000,5" becomes "1000,5".
            var cleaned = new string(text.Where(x => !char.IsWhiteSpace(x) && x != '\u00A0' && x != '\u202F').ToArray());
            // Every comma becomes a dot before an invariant-culture parse that also accepts an
            // exponent. For example, "1000,5" gives 1000.5, while "1,000.5" becomes "1.000.5" and
            // fails.
            if (!double.TryParse(cleaned.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return false;

            // Zero, negative and non-finite results are rejected even when parsing succeeded.
            return value > 0 && !double.IsInfinity(value) && !double.IsNaN(value);
        }

        /// <summary>
        /// Both radio buttons use this handler. Only Checked is wired, which is enough because
        /// UpdateOptions reads the state of both buttons.
        /// </summary>
        private void CheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateOptions();
        }

        /// <summary>
        /// Rebuilds the card highlight and shows only the settings block of the selected conversion option.
        /// </summary>
        private void UpdateOptions()
        {
            // Returns early if it is called before the named elements exist.
            if (Option1Settings == null || Option2Settings == null) return;

            var dimensionByUnit = IsUserChecked(Option1);
            var byCoefficient = IsUserChecked(Option2);

            Option1Settings.Visibility = dimensionByUnit ? Visibility.Visible : Visibility.Collapsed;
            Option2Settings.Visibility = byCoefficient ? Visibility.Visible : Visibility.Collapsed;

            HighlightCard(Option1Card, dimensionByUnit);
            HighlightCard(Option2Card, byCoefficient);

            // the dimension-based option is unavailable when no unit can lead to another one
            Option1Card.Opacity = Option1.IsEnabled ? 1 : 0.6;
        }

        /// <summary>
        /// Uses resource references instead of fixed brushes, so the cards follow later changes to
        /// the named theme resources.
        /// </summary>
        private void HighlightCard(Border card, bool isSelected)
        {
            if (isSelected)
            {
                card.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Primary");
                card.SetResourceReference(Border.BackgroundProperty, "PE.Brush.SurfaceAlt");
            }
            else
            {
                card.SetResourceReference(Border.BorderBrushProperty, "PE.Brush.Border");
                card.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Surface");
            }
        }

        /// <summary>
        /// An indeterminate (null) IsChecked counts as unchecked.
        /// </summary>
        private bool IsUserChecked(RadioButton radioButton)
        {
            if (radioButton.IsChecked.HasValue)
            {
                return radioButton.IsChecked.Value;
            }
            return false;
        }


        private void DimensionsComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TryExecute.ThisCode(
            () =>
            {
                if (DimensionsComboBox == null) return;
                if (DimensionsComboBox.SelectedItem == null)
                    return;

                // Without both units no factor is computed, and the coefficient box keeps whatever
                // it held.
                if (String.IsNullOrEmpty((string)DimensionsComboBox.SelectedItem) || String.IsNullOrEmpty(this._oldDimension)) return;

                // Converts a quantity of 1 from the old unit to the selected one, so the result is
                // the per-unit factor.
                double value = _dimensionService.Convert(1, _oldDimension, (string)DimensionsComboBox.SelectedItem);
                // Written in the current culture with up to ten decimals so that
                // TryReadCoefficient can read it back. For example, 0.001 under a comma-decimal
                // culture shows as "0,001" and reads back as 0.001; digits past the tenth decimal
                // are rounded away.
                ConvetIndexTextBox.Text = value.ToString("0.##########", CultureInfo.CurrentCulture);
                // Mirrors the unit into the full list because OnButtonClick takes NewDimension
                // from there; this only selects something if that list holds the same string.
                AllDimensionsComboBox.SelectedItem = DimensionsComboBox.SelectedItem;
                return;
            });

        }

    }
}
