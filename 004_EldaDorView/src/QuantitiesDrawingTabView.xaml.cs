/*
 * Ribbon tab of the quantities document; its buttons bind to QuantitiesViewModel, the DataContext
 * given by QuantitiesHost. The template lists are filled from the document's templates, so their
 * items pass the clicked template to the view model's commands from here.
 */
using System.Windows;
using EldaDor;
using PECore;
using PETheme.Controls;

namespace EldaDorView
{
    public partial class QuantitiesDrawingTabView : RibbonTab
    {
        public QuantitiesDrawingTabView()
        {
            InitializeComponent();
        }

        private void ApplyTemplateItem_Click(object sender, RoutedEventArgs e)
        {
            QuantitiesViewModel viewModel = DataContext as QuantitiesViewModel;
            if (viewModel != null)
                Run(viewModel.ApplyToolTemplateCommand, ((FrameworkElement)sender).DataContext as ToolTemplateModel);
            e.Handled = true;
        }

        private void DeleteTemplateItem_Click(object sender, RoutedEventArgs e)
        {
            QuantitiesViewModel viewModel = DataContext as QuantitiesViewModel;
            if (viewModel != null)
                Run(viewModel.DeleteToolTemplateCommand, ((FrameworkElement)sender).DataContext as ToolTemplateModel);
            e.Handled = true;
        }

        private static void Run(HomeCommand<ToolTemplateModel> command, ToolTemplateModel template)
        {
            if (template != null && command.CanExecute(template))
                command.Execute(template);
        }
    }
}
