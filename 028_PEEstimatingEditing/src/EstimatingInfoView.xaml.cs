/*
 * Modal dialog over a copy of the estimate information: the caller reads Info after a true
 * DialogResult, so Cancel and Escape leave the estimate untouched.
 */
namespace PEEstimatingEditing
{
    using System.Windows;
    using PEModel;
    using PETheme.Controls;

    /// <summary>
    /// Информация за обекта: име, тип, възложител, съставител, описание и собствени полета.
    /// </summary>
    public partial class EstimatingInfoView : DialogWindow
    {
        public InfoModel Info { get; private set; }

        public EstimatingInfoView(InfoModel info)
        {
            this.InitializeComponent();
            this.Info = info;
            this.DataContext = info;
            this.Loaded += (s, e) => this.TitleBox.Focus();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
