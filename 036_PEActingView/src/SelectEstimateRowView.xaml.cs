/*
 * A dialog that lists the contract rows as an EstimatePickNode tree filtered by the search box,
 * where the user ticks positions to add to an act. Ticks are kept by row Guid in _checked, apart
 * from the nodes, so they survive the full rebuild that each change to the search text causes. Add
 * collects the ticked rows from the original row tree in tree order and closes the dialog with a
 * true result.
 */
using PEModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PEActingView
{
    /// <summary>
    /// Избор на позиции по договор за акта - отметки с търсене в дървото на договора.
    /// </summary>
    public partial class SelectEstimateRowView
    {
        private readonly IEnumerable<RowBase> _rows;
        private readonly ISet<string> _inAct;
        /// <summary>
        /// Holds only the Guids of leaves ticked in this dialog, never those already in the act; it
        /// keeps ticks on positions that the current filter hides.
        /// </summary>
        private readonly HashSet<string> _checked = new HashSet<string>();
        private System.Collections.Generic.List<EstimatePickNode> _roots = new System.Collections.Generic.List<EstimatePickNode>();

        public IList<RowBase> SelectedRows { get; private set; }

        public SelectEstimateRowView(IEnumerable<RowBase> rows, ISet<string> inAct)
        {
            InitializeComponent();

            _rows = rows;
            // A null set is treated as meaning that no position is in the act yet.
            _inAct = inAct ?? new HashSet<string>();
            SelectedRows = new List<RowBase>();

            Rebuild();

            Loaded += (s, e) => SearchBox.Focus();
        }

        private void Rebuild()
        {
            string filter = (SearchBox.Text ?? string.Empty).Trim().ToLower();

            // Handlers are detached from the old nodes before they are replaced.
            foreach (EstimatePickNode node in AllNodes())
                node.PropertyChanged -= Node_PropertyChanged;

            _roots = EstimatePickNode.Build(_rows, _inAct, filter);

            // Remembered ticks are applied before the handlers are attached, so reapplying them
            // does not pass back through Node_PropertyChanged.
            EstimatePickNode.ApplyChecks(_roots, _checked);

            foreach (EstimatePickNode node in AllNodes())
                node.PropertyChanged += Node_PropertyChanged;

            PositionsTable.RootItemsSource = _roots;

            UpdateSelection();
        }

        private IEnumerable<EstimatePickNode> AllNodes()
        {
            var stack = new Stack<EstimatePickNode>(_roots);

            while (stack.Count > 0)
            {
                EstimatePickNode node = stack.Pop();

                yield return node;

                foreach (EstimatePickNode item in node.Items)
                    stack.Push(item);
            }
        }

        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsChecked")
                return;

            var node = (EstimatePickNode)sender;

            // A group change reaches this handler as separate leaf changes, so only leaves are
            // recorded.
            if (node.IsBranch || node.IsInAct || node.Row.Guid == null)
                return;

            if (node.IsChecked == true)
                _checked.Add(node.Row.Guid);
            else
                _checked.Remove(node.Row.Guid);

            UpdateSelection();
        }

        private void UpdateSelection()
        {
            // The count includes ticked positions that the current filter hides.
            int count = _checked.Count;

            SelectionText.Text = count == 1 ? "Избрана е 1 позиция" : count == 0 ? "Няма избрани позиции" : $"Избрани са {count} позиции";
            AddButton.IsEnabled = count > 0;
            AddButton.Content = count > 0 ? $"Добави ({count})" : "Добави";
        }

        private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still running, before the fields
            // and the other controls are ready.
            if (IsInitialized)
                Rebuild();
        }

        private void PositionsTable_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
                return;

            // Space toggles any editable node, including a group; a double-click toggles only
            // leaves.
            Toggle(PositionsTable.SelectedItem as EstimatePickNode);

            e.Handled = true;
        }

        private void PositionsTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (PositionsTable.SelectedItem is EstimatePickNode node && !node.IsBranch)
                Toggle(node);
        }

        private static void Toggle(EstimatePickNode node)
        {
            if (node == null || !node.IsEditable)
                return;

            // An unchecked or mixed node becomes checked, and a checked node becomes unchecked.
            node.IsChecked = !(node.IsChecked == true);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var rows = new List<RowBase>();

            // Walks the original rows, not the filtered nodes, so hidden ticked positions are
            // included, in contract order.
            Collect(_rows, rows);

            SelectedRows = rows;

            // The dialog stays open when nothing is ticked.
            if (SelectedRows.Count == 0)
                return;

            DialogResult = true;
            Close();
        }

        private void Collect(IEnumerable<RowBase> rows, List<RowBase> selected)
        {
            foreach (RowBase row in rows)
            {
                if (row is CloneModel)
                {
                    if (row.Items != null)
                        Collect(row.Items, selected);

                    continue;
                }

                if (row.Guid != null && _checked.Contains(row.Guid))
                    selected.Add(row);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
