/*
 * Code-behind for the result status bar control; it only loads its markup.
 */
using System.Windows.Controls;

namespace PEEstimatingEditing
{
  public partial class ResultStatusBarView : UserControl
  {
    public ResultStatusBarView()
    {
      InitializeComponent();
    }
  }
}
