/*
 * Code-behind for the ribbon view tab: it hides the row filter button and separator when built,
 * and refreshes the view model's open-window list whenever the pointer enters the tab or it gets
 * focus.
 */
using PETheme.Controls;
using System.Windows;
using System.Windows.Input;

namespace PEEstimatingEditing
{
  public partial class ViewTab : RibbonTab
  {
    public ViewTab()
    {
      InitializeComponent();
      this.GotFocus     += ViewTabGotFocus;
      this.MouseEnter   += ViewTab_MouseEnter;
      FilterRowsButton.Visibility = Visibility.Collapsed;
      FilterSeparator.Visibility  = Visibility.Collapsed;
    }

    private void ViewTab_MouseEnter(object sender, MouseEventArgs e)
    {
      ViewTabViewModel? viewModel = null;

      if (DataContext != null)
      {
        // DataContext must be a ViewTabViewModel when set, since any other type makes this cast
        // throw; a null DataContext skips the refresh.
        viewModel = (ViewTabViewModel)DataContext;
      }

      viewModel?.UpdateOpenWindows();
    }

    private void ViewTabGotFocus(object sender, RoutedEventArgs e)
    {
      ViewTabViewModel? viewModel = null;

      if (DataContext != null)
      {
        viewModel = (ViewTabViewModel)DataContext;
      }

      viewModel?.UpdateOpenWindows();
    }
  }
}
