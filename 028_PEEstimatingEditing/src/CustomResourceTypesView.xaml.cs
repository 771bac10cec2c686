/*
 * Modal dialog over a copy of the five custom resource type names: the caller reads
 * CustomResources after a true DialogResult.
 */
namespace PEEstimatingEditing
{
    using System.Windows;
    using PEModel;
    using PETheme.Controls;

    /// <summary>
    /// Имената на потребителските типове ресурси (Тип 01–05).
    /// </summary>
    public partial class CustomResourceTypesView : DialogWindow
    {
        public CustomResourcesModel CustomResources { get; private set; }

        public CustomResourceTypesView(CustomResourcesModel customResources)
        {
            this.InitializeComponent();
            this.CustomResources = customResources;
            this.DataContext = customResources;
            this.Loaded += (s, e) => this.CustomType01Box.Focus();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
