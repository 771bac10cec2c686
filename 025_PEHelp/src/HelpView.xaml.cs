/*
 * Dialog window hosting a frame that displays help pages. HelpService calls Navigate on it, and
 * its view model gets the frame's navigation service. Pressing Escape closes the window.
 */
using PETheme.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace PEHelp
{
    public partial class HelpView : DialogWindow
    {
        private HelpViewModel ViewModel
        {
            get
            {
                return (HelpViewModel)this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public NavigationService NavigationService
        {
            get
            {
                return _mainFrame.NavigationService;
            }
        }

        public HelpView()
        {
            InitializeComponent();
            // This must come after InitializeComponent, which creates _mainFrame, so the view
            // model receives that frame's navigation service.
            ViewModel = new HelpViewModel(_mainFrame.NavigationService);
            // Using the tunneling preview event lets Escape close the window before a focused
            // child control can handle the key.
            this.PreviewKeyDown += HandleEsc;
        }

        public void Navigate(string address)
        {
            _mainFrame.Navigate(new Uri(address, UriKind.RelativeOrAbsolute));
        }

        public void Navigate(object page)
        {
            _mainFrame.Navigate(page);
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
