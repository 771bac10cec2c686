/*
 * Shows a question with three mutually exclusive radio options and reports the checked one as 1, 2
 * or 3, or null when none is checked. Either button closes the dialog, and the selection is
 * recorded for Cancel as well, so callers must check DialogResult before using SelectedOption.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PETheme.Controls;

namespace PECommon.Services
{
    /// <summary>
    /// Interaction logic for PropmptThreeChoiseDialog.xaml
    /// </summary>
    public partial class PropmptThreeChoiseDialog : DialogWindow
    {
        /// <summary>
        /// Stays null when no option was checked or when the dialog was closed with Escape.
        /// </summary>
        public int? SelectedOption { get; set; }

        public PropmptThreeChoiseDialog(string QuestionTitle, string Option1Title, string Option2Title, string Option3Title)
        {
            InitializeComponent();

            QestionTextBlock.Text = QuestionTitle;
            Option1.Content = Option1Title;
            Option2.Content = Option2Title;
            Option3.Content = Option3Title;
            SelectedOption = null;
            this.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            };
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            string name = sender is Button ? ((Button)sender).Name : string.Empty;
            // Only the button named AcceptButton gives true; every other sender gives false.
            DialogResult = name == "AcceptButton";

            if (IsUserChecked(Option1))
                SelectedOption = 1;
            if (IsUserChecked(Option2))
                SelectedOption = 2;
            if (IsUserChecked(Option3))
                SelectedOption = 3;
            this.Close();
        }

        private bool IsUserChecked(RadioButton radioButton)
        {
            if (radioButton.IsChecked.HasValue)
            {
                return radioButton.IsChecked.Value;
            }

            return false;
        }


    }
}
