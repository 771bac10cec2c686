/*
 * Home page of the help window: lists every registered help page once, in the registry's order,
 * and opens the clicked one in the frame that hosts this page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PEHelp.DocumentationHomePage
{
    public partial class DocumentationHomeView : Page
    {
        /// <summary>
        /// Several keys name the same page, so each page address is listed once.
        /// </summary>
        public List<PageDeclarationViewModel> Topics { get; }

        public DocumentationHomeView()
        {
            Topics = HelpService.GetObservableCollectionOfPageDeclarationViewModel()
                .GroupBy(p => p.PageAddress)
                .Select(g => g.First())
                .ToList();
            InitializeComponent();
        }

        private void Topic_Click(object sender, RoutedEventArgs e)
        {
            var topic = (PageDeclarationViewModel)((FrameworkContentElement)sender).DataContext;
            NavigationService.Navigate(topic.Page);
        }
    }
}
