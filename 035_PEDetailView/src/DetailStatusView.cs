/*
 * Shows the view model's status text and the editor's zoom in a DockPanel strip, with the zoom on
 * the right. Both labels are filled in only when the view model raises StatusChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PEDetailView
{
    /// <summary>
    /// Status bar of the detail page: the status text on the left and the zoom on the right.
    /// </summary>
    public sealed class DetailStatusView : DockPanel
    {
        public DetailStatusView(DetailViewModel viewModel)
        {
            Focusable = false;
            VerticalAlignment = VerticalAlignment.Center;

            var zoom = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 16, 0),
            };
            var text = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(16, 0, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            // Resource references, unlike plain values, update the brushes when the resources
            // change.
            zoom.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.DarkInkMuted");
            text.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.DarkInk");
            DockPanel.SetDock(zoom, Dock.Right);
            // The zoom is added first and docked right, so the status text, as the last child,
            // fills the rest of the width and is cut off with an ellipsis.
            Children.Add(zoom);
            Children.Add(text);

            viewModel.StatusChanged += (sender, e) =>
            {
                text.Text = viewModel.StatusText;
                // Rounds to a whole percent before adding the sign; a zoom of 123.6 shows as "124
                // %".
                zoom.Text = Math.Round(viewModel.Editor.ZoomPercent) + " %";
            };
        }
    }
}
