/*
 * Presents a list of BackstageItem entries as a selector and mirrors the selected entry's Content
 * into the read-only SelectedContent property, so a template can show that page. Items hand
 * themselves to Activate on mouse or keyboard input. A selectable item becomes SelectedItem, while
 * a command item closes the menu and then runs its command. Closing only writes IsBackstageOpen =
 * false on Owner, so Owner must be set for Close, Escape or CloseCommand to have any effect.
 * OnOpening picks the default entry each time the menu opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PETheme.Controls
{
    /// <summary>
    /// Full-page menu of the ribbon: a selector of <see cref="BackstageItem"/>s presenting the selected item's
    /// content; closing resets <see cref="Ribbon.IsBackstageOpen"/> on the owner.
    /// </summary>
    public class Backstage : Selector
    {
        // Owning ribbon.
        internal Ribbon Owner { get; set; }

        static Backstage()
        {
            // Points the default style lookup at this type, so the theme's Backstage style applies
            // instead of the Selector one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Backstage),
                new FrameworkPropertyMetadata(typeof(Backstage)));
            // Directional arrows wrap within the list.
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(Backstage),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
        }

        public Backstage()
        {
            // CloseCommand routes up from any child, such as a button inside a page, to this
            // binding. The binding has an Executed handler and no CanExecute handler, so the
            // command reports that it can execute.
            CommandBindings.Add(new CommandBinding(CloseCommand, delegate { Close(); }));
        }

        #region FooterText

        public static readonly DependencyProperty FooterTextProperty =
            DependencyProperty.Register("FooterText", typeof(string), typeof(Backstage),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public string FooterText
        {
            get { return (string)GetValue(FooterTextProperty); }
            set { SetValue(FooterTextProperty, value); }
        }

        #endregion

        #region SelectedContent (mirrors SelectedItem.Content)

        /// <summary>
        /// Registered read-only, so only this class can set the value through the key; it does so
        /// in OnSelectionChanged.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedContentKey =
            DependencyProperty.RegisterReadOnly("SelectedContent", typeof(object), typeof(Backstage),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty SelectedContentProperty = SelectedContentKey.DependencyProperty;

        public object SelectedContent
        {
            get { return GetValue(SelectedContentProperty); }
        }

        #endregion

        #region Close command / method

        public static readonly RoutedCommand CloseCommand = new RoutedCommand("CloseBackstage", typeof(Backstage));

        /// <summary>Closes the backstage (syncs back to the owning <see cref="Ribbon"/>).</summary>
        public void Close()
        {
            // With no Owner, closing does nothing and the menu stays as it is.
            if (Owner != null)
                Owner.IsBackstageOpen = false;
        }

        #endregion

        #region Opening / default selection / activation

        /// <summary>Called when the backstage opens — selects the default (or first selectable) item.</summary>
        internal void OnOpening()
        {
            SelectDefault();
        }

        public void SelectDefault()
        {
            // The first item flagged IsDefault wins and ends the scan; otherwise the first
            // eligible item is kept. E.g. [separator, A, B(default)] selects B, while [separator,
            // A, C] selects A.
            BackstageItem first = null;
            foreach (object o in Items)
            {
                BackstageItem item = o as BackstageItem;
                // Objects that are not BackstageItems are never chosen, and neither are command
                // entries, separators, or hidden or disabled items.
                if (item == null || !item.IsSelectable || item.IsGroupSeparator || item.Visibility != Visibility.Visible || !item.IsEnabled)
                    continue;
                if (item.IsDefault) { first = item; break; }
                if (first == null) first = item;
            }

            // If nothing qualifies, the current selection is left as it is rather than cleared.
            if (first != null)
                SelectedItem = first;
        }

        #endregion

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are BackstageItems serve as their own containers; any other item
            // gets a new BackstageItem from GetContainerForItemOverride.
            return item is BackstageItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new BackstageItem();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // A null selection, or one that is not a BackstageItem, sets SelectedContent to null.
            BackstageItem item = SelectedItem as BackstageItem;
            SetValue(SelectedContentKey, item != null ? item.Content : null);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape closes the menu only when no child has handled the key first, so an element
            // inside a page can use Escape itself.
            if (!e.Handled && e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        /// <summary>Select an item, or run its command (and close the backstage) if it is not selectable.</summary>
        internal void Activate(BackstageItem item)
        {
            // Separators ignore activation entirely.
            if (item.IsGroupSeparator)
                return;

            if (item.IsSelectable)
            {
                SelectedItem = item;
                return;
            }

            ICommand command = item.Command;
            if (command != null && command.CanExecute(item.CommandParameter))
            {
                // Close runs before Execute, so the command runs with the menu already marked
                // closed. A missing command, or one that cannot execute, leaves the menu open and
                // does nothing.
                Close();
                command.Execute(item.CommandParameter);
            }
        }
    }
}
