/*
 * Handles mouse and drag-and-drop input for the page list, working against the QuantitiesViewModel
 * taken from DataContext. A left press records the start point and the page under the cursor. Once
 * the pointer moves past the system drag distance, that page object itself becomes the drag data.
 * DragOver tells page moves (Move) apart from PDF file drops (Copy). Drop either hands the PDF
 * paths to the view model or turns the drop position into an insert index for MovePageToIndex. The
 * static helpers for PDF filtering and ancestor lookup are also used by QuantitiesView.
 */
using EldaDor;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



namespace EldaDorView
{
    /// <summary>Page list: selection, drag&drop reorder and adding PDF files.</summary>
    public partial class PagesPanelView : UserControl
    {
        /// <summary>
        /// Set on every left press, in list coordinates; the drag threshold in PreviewMouseMove is
        /// measured from this point.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Page under the last left press, or null when the press missed a row; it is cleared once
        /// a drag starts, so one press starts at most one drag.
        /// </summary>
        private PageThumbnailItemModel _draggedPage;



        public PagesPanelView()
        {
            InitializeComponent();
            // Drags over the control outside the list reach the same handlers; when the list has
            // already handled an event, this subscription is not invoked for it.
            DragOver += PagesList_DragOver;
            Drop += PagesList_Drop;
        }



        private QuantitiesViewModel ViewModel
        {
            get { return DataContext as QuantitiesViewModel; }
        }



        private void PagesList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right click selects the row under cursor.
            ListBoxItem item = FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
            PageThumbnailItemModel page = item != null ? item.DataContext as PageThumbnailItemModel : null;
            // The event is left unhandled, so the right press still reaches the list after the
            // selection changes.
            if (page != null && ViewModel != null)
            {
                ViewModel.SelectedThumbnail = page;
            }
        }

        private void PagesList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(PagesList);
            _draggedPage = ResolvePage(e.OriginalSource);
        }

        private void PagesList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // There is no drag without a held left button and a page from the press, for example
            // when the press began on empty list space.
            if (e.LeftButton != MouseButtonState.Pressed || _draggedPage == null)
            {
                return;
            }

            Point current = e.GetPosition(PagesList);
            // Movement below the system minimum on both axes counts as a click, not a drag.
            if (Math.Abs(current.X - _dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(current.Y - _dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            PageThumbnailItemModel dragged = _draggedPage;
            // DoDragDrop blocks until the drop ends; clearing the field first keeps later moves of
            // the same press from starting a second drag.
            _draggedPage = null;
            DragDrop.DoDragDrop(PagesList, dragged, DragDropEffects.Move);
        }

        private void PagesList_DragOver(object sender, DragEventArgs e)
        {
            bool accepted = ViewModel != null &&
                            (e.Data.GetDataPresent(typeof(PageThumbnailItemModel)) ||
                             GetDroppedPdfFiles(e).Length > 0);
            e.Effects = accepted
                ? (e.Data.GetDataPresent(typeof(PageThumbnailItemModel))
                    ? DragDropEffects.Move
                    : DragDropEffects.Copy)
                : DragDropEffects.None;
            // Marking the event handled keeps QuantitiesView's own DragOver, which accepts only
            // PDFs, from turning a page move into None.
            e.Handled = true;
        }

        private void PagesList_Drop(object sender, DragEventArgs e)
        {
            if (ViewModel == null || e.Handled)
            {
                return;
            }

            // PDF files are checked first, so a drop that carries files never reorders pages.
            string[] dropped = GetDroppedPdfFiles(e);
            if (dropped.Length > 0)
            {
                ViewModel.AddPdfFiles(dropped);
                e.Handled = true;
                return;
            }

            PageThumbnailItemModel dragged = e.Data.GetData(typeof(PageThumbnailItemModel)) as PageThumbnailItemModel;
            if (dragged == null)
            {
                return;
            }

            int sourceIndex = PagesList.Items.IndexOf(dragged);
            // Data that is not one of the list's items is ignored.
            if (sourceIndex < 0)
            {
                return;
            }

            PageThumbnailItemModel target = ResolvePage(e.OriginalSource);
            // Dropping on empty space below the rows targets the end of the list.
            int targetIndex = target == null ? PagesList.Items.Count : PagesList.Items.IndexOf(target);
            if (targetIndex < 0)
            {
                targetIndex = PagesList.Items.Count;
            }

            // Insert after the hovered item when dropping in its lower half.
            ListBoxItem targetItem = target != null
                ? PagesList.ItemContainerGenerator.ContainerFromItem(target) as ListBoxItem
                : null;
            if (targetItem != null)
            {
                Point pos = e.GetPosition(targetItem);
                if (pos.Y > targetItem.ActualHeight / 2d)
                {
                    targetIndex++;
                }
            }

            // Target indexes describe positions before the moved item is removed.
            int insertIndex = targetIndex > sourceIndex ? targetIndex - 1 : targetIndex;
            insertIndex = Math.Max(0, Math.Min(insertIndex, PagesList.Items.Count - 1));
            ViewModel.MovePageToIndex(dragged.PageNumber, insertIndex);
            e.Handled = true;
        }



        /// <summary>
        /// Returns only paths whose extension is .pdf in any letter case; when the drag carries no
        /// files it returns an empty array, never null.
        /// </summary>
        internal static string[] GetDroppedPdfFiles(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return new string[0];
            }

            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            return files == null
                ? new string[0]
                : files.Where(x => string.Equals(System.IO.Path.GetExtension(x), ".pdf", StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Maps an event source to the page bound to its enclosing row; returns null when the
        /// source is outside any row.
        /// </summary>
        private static PageThumbnailItemModel ResolvePage(object source)
        {
            ListBoxItem item = FindParent<ListBoxItem>(source as DependencyObject);
            return item == null ? null : item.DataContext as PageThumbnailItemModel;
        }

        /// <summary>
        /// Returns the nearest ancestor of type T, including current itself, or null. Visual and
        /// Visual3D nodes step through the visual tree; content elements such as a Run, which have
        /// no visual parent, step through the logical tree.
        /// </summary>
        internal static T FindParent<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                T match = current as T;
                if (match != null)
                {
                    return match;
                }

                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
