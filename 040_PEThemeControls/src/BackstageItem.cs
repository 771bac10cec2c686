/*
 * Defines one backstage entry whose dependency properties decide how Backstage.Activate treats it:
 * as a separator, a selectable page or a command entry. Releasing the left button or pressing
 * Return or Space on the item finds the owning Backstage through ItemsControlFromItemContainer and
 * passes the item to Activate. Activate either selects the item or runs Command with
 * CommandParameter. IsSelected is shared with Selector, so the selector sets it on this container,
 * and each change raises Selector.Selected or Unselected from the item. Outside a Backstage,
 * clicks and keys get only the base behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PETheme.Controls
{
    /// <summary>
    /// An entry in a <see cref="Backstage"/>: a selectable tab (with <see cref="HeaderedContentControl.Header"/>
    /// label and a content/page) or a plain command.
    /// </summary>
    public class BackstageItem : HeaderedContentControl, ICommandSource
    {
        #region Dependency properties

        /// <summary>
        /// AddOwner shares the IsSelected property that Selector reads and writes on its
        /// containers. It binds two-way by default, so a binding in a style can write the state
        /// back.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            Selector.IsSelectedProperty.AddOwner(typeof(BackstageItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsSelectedChanged));

        /// <summary>
        /// Defaults to true. Set it to false to make the entry run Command instead of becoming the
        /// selection.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool), typeof(BackstageItem),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Separators are skipped by both SelectDefault and Activate, whatever IsSelectable says.
        /// </summary>
        public static readonly DependencyProperty IsGroupSeparatorProperty =
            DependencyProperty.Register("IsGroupSeparator", typeof(bool), typeof(BackstageItem),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When several items carry this flag, only the first one that is visible, enabled,
        /// selectable and not a separator counts.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof(bool), typeof(BackstageItem),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IconKindProperty =
            DependencyProperty.Register("IconKind", typeof(string), typeof(BackstageItem),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty ShowHeadingProperty =
            DependencyProperty.Register("ShowHeading", typeof(bool), typeof(BackstageItem),
                new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsFullPageProperty =
            DependencyProperty.Register("IsFullPage", typeof(bool), typeof(BackstageItem),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Command is consulted only for items whose IsSelectable is false; selectable items never
        /// run it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(BackstageItem),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(BackstageItem),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        #endregion

        #region Dependency properties' accessors

        /// <summary>Selected item in backstage selector is marked as selected item.</summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>Item can be selected (default) or acts as command item.</summary>
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        /// <summary>Item separates item groups and is not selectable.</summary>
        public bool IsGroupSeparator
        {
            get { return (bool)GetValue(IsGroupSeparatorProperty); }
            set { SetValue(IsGroupSeparatorProperty, value); }
        }

        /// <summary>Item is selected when the Backstage is opened.</summary>
        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        /// <summary>Icon of the of the backstage item and the content page's heading.</summary>
        public string IconKind
        {
            get { return (string)GetValue(IconKindProperty); }
            set { SetValue(IconKindProperty, value); }
        }

        /// <summary>Indicates whether a content page contains a header/heading or not.</summary>
        public bool ShowHeading
        {
            get { return (bool)GetValue(ShowHeadingProperty); }
            set { SetValue(ShowHeadingProperty, value); }
        }

        /// <summary>Selected item content is presented as page.</summary>
        public bool IsFullPage
        {
            get { return (bool)GetValue(IsFullPageProperty); }
            set { SetValue(IsFullPageProperty, value); }
        }

        /// <summary>Action as <see cref="ICommand" /> that is invoked when the item is activated and is not selectable.</summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>The parameter to pass to <see cref="Command" /> property.</summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        #endregion

        #region ICommandSource Members

        /// <summary>
        /// Returns null. Activate executes the command through ICommand and never reads this
        /// property.
        /// </summary>
        IInputElement ICommandSource.CommandTarget
        {
            get { return null; }
        }

        #endregion

        static BackstageItem()
        {
            // The default style key is this type, so the theme style for BackstageItem applies.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BackstageItem),
                new FrameworkPropertyMetadata(typeof(BackstageItem)));
        }

        public BackstageItem()
        {
            // Also ties Style to the resource keyed by this type, found by resource lookup up the
            // tree; a Style set locally later replaces this reference.
            SetResourceReference(StyleProperty, typeof(BackstageItem));
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BackstageItem item = (BackstageItem)d;
            // The new value chooses the event: true raises Selector.SelectedEvent and false raises
            // UnselectedEvent, with the item as source. Both events bubble, so ancestors can
            // listen.
            item.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? Selector.SelectedEvent : Selector.UnselectedEvent, item));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // The result is null when this item is not a container of an items control, and the
            // cast yields null for any items control that is not a Backstage.
            Backstage container = ItemsControl.ItemsControlFromItemContainer(this) as Backstage;

            if (container != null)
            {
                container.Activate(this);
                // Marking the event handled stops the release from bubbling on to the Backstage
                // and its ancestors.
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Keys already handled by the base or by a child are left alone; only Return and Space
            // activate the item.
            if (!e.Handled && (e.Key == Key.Return || e.Key == Key.Space))
            {
                Backstage container = ItemsControl.ItemsControlFromItemContainer(this) as Backstage;

                if (container != null)
                {
                    container.Activate(this);
                    e.Handled = true;
                }
            }
        }
    }
}
