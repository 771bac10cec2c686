/*
 * Lets the user edit the company profile on a cloned draft that is bound to the dialog. Changes
 * reach the shared settings only when Save assigns the draft back and persists it. Cancel, Escape
 * or closing the window drop the draft.
 */
namespace PEEstimatingEditing
{
    using System.Windows;
    using System.Windows.Input;
    using PETheme.Controls;
    using PESettings;

    /// <summary>
    /// Modal dialog for editing the Company Profile.
    /// </summary>
    public partial class CompanyProfileView : DialogWindow
    {
        private readonly CompanyProfileModel _draft;

        public CompanyProfileView()
        {
            this.InitializeComponent();

            // Clone from settings at construction time so Cancel leaves settings untouched
            _draft = (CompanyProfileModel)Settings.CompanyProfile.Clone();

            this.DataContext = _draft;

            this.Loaded += (s, e) => this.NameBox.Focus();

            // ESC
            this.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape) this.Close();
            };
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Write the draft back to settings and persist to disk
            PESettings.Settings.CompanyProfile = _draft;
            PESettings.Settings.SaveCompanyProfile();
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
