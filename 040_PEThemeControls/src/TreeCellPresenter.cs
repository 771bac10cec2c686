/*
 * Lays out a hierarchy cell as a left spacer sized by the node's depth, an expand toggle, and the
 * cell content filling the remaining space. The node is the presenter's DataContext. A click asks
 * the grid to flip that node's expanded state. The toggle's checked state is then reset from the
 * grid whenever Refresh runs. Refresh runs on DataContext changes, on load, and when the grid's
 * NodeChanged names this node. The presenter subscribes to that event only while loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PETheme.Controls
{
    internal class TreeCellPresenter : DockPanel
    {
        private readonly TreeGrid _grid;
        private readonly ToggleButton _toggle;
        private readonly FrameworkElement _spacer = new FrameworkElement();

        public TreeCellPresenter(TreeGrid grid, FrameworkElement content)
        {
            _grid = grid;
            // Not focusable, so keyboard focus stays on the grid cells and arrow-key navigation
            // keeps working.
            _toggle = new ToggleButton { Focusable = false, VerticalAlignment = VerticalAlignment.Center };
            _toggle.SetResourceReference(StyleProperty, "PE.TreeToggle");
            _toggle.Click += (s, e) =>
            {
                object node = DataContext;
                if (node != null)
                    _grid.SetIsExpanded(node, !_grid.GetIsExpanded(node));
            };

            // The spacer and toggle are docked left in that order, and LastChildFill gives the
            // content the remaining width.
            SetDock(_spacer, Dock.Left);
            SetDock(_toggle, Dock.Left);
            Children.Add(_spacer);
            Children.Add(_toggle);
            Children.Add(content);
            LastChildFill = true;

            DataContextChanged += (s, e) => Refresh();
            Loaded += (s, e) =>
            {
                _grid.NodeChanged += Grid_NodeChanged;
                Refresh();
            };
            Unloaded += (s, e) => _grid.NodeChanged -= Grid_NodeChanged;
        }

        private void Grid_NodeChanged(object node)
        {
            if (node == DataContext)
                Refresh();
        }

        /// <summary>
        /// A node that is not currently listed reports level -1, which is clamped to 0. A childless
        /// node gets a Hidden toggle, not a Collapsed one, so its content lines up with siblings
        /// that have a toggle.
        /// </summary>
        private void Refresh()
        {
            object node = DataContext;
            int level = Math.Max(0, _grid.GetLevel(node));
            _spacer.Width = level * _grid.HierarchyIndent;
            _toggle.Visibility = _grid.HasChildren(node) ? Visibility.Visible : Visibility.Hidden;
            _toggle.IsChecked = _grid.GetIsExpanded(node);
        }
    }
}
