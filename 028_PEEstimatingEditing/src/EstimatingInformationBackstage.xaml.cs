/*
 * Code-behind for the estimate information backstage page; it only loads its markup.
 */
using PETheme.Controls;
using System.Windows;

namespace PEEstimatingEditing
{
  public partial class EstimatingInformationBackstage : BackstageItem
  {        
    public EstimatingInformationBackstage()
    {
      InitializeComponent();
    }
  }
}
