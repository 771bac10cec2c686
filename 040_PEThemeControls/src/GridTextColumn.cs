/*
 * A text column declared in XAML with a Binding, as on a DataGridTextColumn; the binding is the
 * column's DataMemberBinding, so display, editing and sorting work as in any GridColumn.
 */
using System.Windows.Data;

namespace PETheme.Controls
{
    public class GridTextColumn : GridColumn
    {
        /// <summary>Binding of the cell text (the same as <see cref="GridColumn.DataMemberBinding"/>).</summary>
        public BindingBase Binding
        {
            get { return DataMemberBinding; }
            set { DataMemberBinding = value; }
        }
    }
}
