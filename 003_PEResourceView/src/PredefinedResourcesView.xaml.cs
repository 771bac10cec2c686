/*
 * Code-behind for the predefined-resources dialog. The constructor attaches the supplied view
 * model as DataContext and sets the resource type, which decides the title, the visible grid and
 * the icon. It then focuses the search box and makes Escape close the window. All data and
 * commands live in the view model and reach the XAML through bindings.
 */
using PECore;
using PEDataBaseModel;
using PEModel;
using PETheme.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PEResourceView
{
    /// <summary>
    /// Interaction logic for PredefinedResourcesView.xaml
    /// </summary>
    public partial class PredefinedResourcesView : DialogWindow
    {
        /// <summary>
        /// Представя приложения ViewModel
        /// </summary>
        public PredefinedResourcesViewModel ViewModel
        {
            get { return (PredefinedResourcesViewModel)DataContext; }
            set { DataContext = value; }
        }

        public PredefinedResourcesView(PredefinedResourcesViewModel viewMoedel, PredefinedResourceType predefinedResourceType)
        {
            InitializeComponent();

            ViewModel = viewMoedel;
            // The type is set after DataContext, so any title or visibility change it raises
            // already reaches this window's bindings.
            ViewModel.PredefinedResourceType = predefinedResourceType;//Трябва да се зареди от първия бутон.

            //За да се вземе старата икона се трябва да се подаде типа и тя се натоварва съотвено.
            base.IconKind = predefinedResourceType switch
            {
                PredefinedResourceType.Work => "engineering",
                PredefinedResourceType.Material => "inventory_2",
                PredefinedResourceType.Mechanization => "front_loader",
                _ => "front_loader",
            };

            //Директно текстовото поле става активна.
            SearchCriteriaTextBox.Focus();

            //Затваря диалоговият пртозорец
            this.PreviewKeyDown += (sender, e) => 
            {
                // PreviewKeyDown tunnels down from the window, so Escape closes the dialog even
                // while the search box or a grid has focus.
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            };
        }

        /// <summary>
        /// Затваря диалоговият прXозорец, ако е натиснат бутон Esc.
        /// </summary>
        private void CloseView(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
