/*
 * Observable list of data-grid columns that raises change notifications as columns are added,
 * removed or moved.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using PETheme.Controls;

namespace PETheme.Controls
{
    public class GridColumnCollection : ObservableCollection<DataGridColumn>
    {
    }
}
