/*
 * Creates its view model only the first time the panel becomes visible and reloads the group list
 * each time it is shown again. This way folders changed on disk appear when the user returns to
 * the section; hiding the panel does nothing.
 */
using PETheme.Controls;

namespace PESettingsView
{
    /// <summary>Раздел в Настройки за бази данни; при всяко показване презарежда списъка с папки.</summary>
    public partial class DataBaseBackstageView : BackstageItem
    {
        public DataBaseBackstageView()
        {
            InitializeComponent();

            Root.IsVisibleChanged += (object d, System.Windows.DependencyPropertyChangedEventArgs e) =>
            {
                if (!Root.IsVisible)
                {
                    return;
                }
                if (_viewModel == null)
                {
                    _viewModel = new DataBaseManagerViewModel();
                    Root.DataContext = _viewModel;
                    return;
                }
                _viewModel.Refresh();
            };
        }

        private DataBaseManagerViewModel _viewModel;
    }
}
