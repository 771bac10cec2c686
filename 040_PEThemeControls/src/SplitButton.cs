/*
 * Two buttons share their drop-down mechanics through DropDownSupport: SplitButton opens the
 * drop-down from a separate arrow part while its body keeps the normal Click, and DropDownButton
 * opens it from any click. Setting IsOpen to true raises DropDownOpened and then asks
 * DropDownSupport.Open to show DropDownContent, either as a ContextMenu below the button or inside
 * the template's Popup. When the drop-down closes on its own, the callback passed to Open records
 * the close time and resets IsOpen; that time lets the next click be ignored if it is the click
 * that dismissed the list. Setting IsOpen to false closes either kind of content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PETheme.Controls
{
    // ------------------------------------------------------------------
    // SplitButton
    // ------------------------------------------------------------------

    /// <summary>
    /// Toolbar button with a separate drop-down arrow segment. The main part (or Enter/Space)
    /// raises <see cref="Button.Click"/>; the arrow opens <see cref="DropDownContent"/>.
    /// Put a <see cref="ContextMenu"/> into <see cref="DropDownContent"/> for a real Word/Excel
    /// drop-down list.
    /// </summary>
    [TemplatePart(Name = "PART_DropDownButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_PopupContent", Type = typeof(ContentPresenter))]
    public class SplitButton : Button
    {
        private ButtonBase _arrow;
        private Popup _popup;
        private ContentPresenter _popupContent;
        /// <summary>
        /// Time the drop-down last closed on its own. MinValue means it never has, and
        /// ClosedJustNow treats that as long ago.
        /// </summary>
        private DateTime _closedAtUtc = DateTime.MinValue;

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof(object), typeof(SplitButton),
            new FrameworkPropertyMetadata(null, OnDropDownContentChanged));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(SplitButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent(
            "DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        public event RoutedEventHandler DropDownOpened
        {
            add { AddHandler(DropDownOpenedEvent, value); }
            remove { RemoveHandler(DropDownOpenedEvent, value); }
        }

        static SplitButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton),
                new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        /// <summary>Drop-down content. Use a <see cref="ContextMenu"/> to show the standard Word/Excel-style list.</summary>
        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_arrow != null)
                _arrow.Click -= Arrow_Click;

            base.OnApplyTemplate();

            // Without an arrow part, the drop-down can be opened only through IsOpen. Without both
            // popup parts, only ContextMenu content can be shown.
            _arrow = GetTemplateChild("PART_DropDownButton") as ButtonBase;
            _popup = GetTemplateChild("PART_Popup") as Popup;
            _popupContent = GetTemplateChild("PART_PopupContent") as ContentPresenter;

            if (_arrow != null)
                _arrow.Click += Arrow_Click;
        }

        private void Arrow_Click(object sender, RoutedEventArgs e)
        {
            // The arrow's Click bubbles up through this button; marking it handled keeps it from
            // reaching handlers of the button's own Click.
            e.Handled = true;
            // Pressing the arrow while the list is open first dismisses the list, which resets
            // IsOpen. This check stops that same click from reopening it.
            if (!IsOpen && DropDownSupport.ClosedJustNow(_closedAtUtc))
                return;
            IsOpen = !IsOpen;
        }

        private static void OnDropDownContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownSupport.OnContentChanged((FrameworkElement)d, e.OldValue, e.NewValue);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (SplitButton)d;
            if ((bool)e.NewValue)
            {
                // Raised before DropDownContent is read, so a handler can still fill in or replace
                // the content for this opening.
                button.RaiseEvent(new RoutedEventArgs(DropDownOpenedEvent, button));
                // When Open finds nothing to show, IsOpen snaps back to false, so a button without
                // content never stays in the open state.
                if (!DropDownSupport.Open(button, button.DropDownContent, button._popup, button._popupContent,
                        () => { button._closedAtUtc = DateTime.UtcNow; button.IsOpen = false; }))
                    button.IsOpen = false;
            }
            else
            {
                // Also runs after the drop-down has closed on its own through the callback, in
                // which case closing again changes nothing.
                DropDownSupport.Close(button.DropDownContent, button._popup);
            }
        }
    }

    // ------------------------------------------------------------------
    // DropDownButton
    // ------------------------------------------------------------------

    /// <summary>Toolbar button that with its whole body opens a drop-down menu.</summary>
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_PopupContent", Type = typeof(ContentPresenter))]
    public class DropDownButton : Button
    {
        private Popup _popup;
        private ContentPresenter _popupContent;
        private DateTime _closedAtUtc = DateTime.MinValue;

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof(object), typeof(DropDownButton),
            new FrameworkPropertyMetadata(null, OnDropDownContentChanged));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent(
            "DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public event RoutedEventHandler DropDownOpened
        {
            add { AddHandler(DropDownOpenedEvent, value); }
            remove { RemoveHandler(DropDownOpenedEvent, value); }
        }

        static DropDownButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton),
                new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _popup = GetTemplateChild("PART_Popup") as Popup;
            _popupContent = GetTemplateChild("PART_PopupContent") as ContentPresenter;
        }

        /// <summary>
        /// Click is raised before the toggle, so a Click handler sees IsOpen as it was before this
        /// press.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            // Ignore the click that has just dismissed the open drop-down.
            if (!IsOpen && DropDownSupport.ClosedJustNow(_closedAtUtc))
                return;
            IsOpen = !IsOpen;
        }

        private static void OnDropDownContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownSupport.OnContentChanged((FrameworkElement)d, e.OldValue, e.NewValue);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (DropDownButton)d;
            if ((bool)e.NewValue)
            {
                // As in SplitButton, handlers run before DropDownContent is read. A button whose
                // menu is set as its ContextMenu opens that menu.
                button.RaiseEvent(new RoutedEventArgs(DropDownOpenedEvent, button));
                if (!DropDownSupport.Open(button, button.DropDownContent ?? button.ContextMenu, button._popup, button._popupContent,
                        () => { button._closedAtUtc = DateTime.UtcNow; button.IsOpen = false; }))
                    button.IsOpen = false;
            }
            else
            {
                DropDownSupport.Close(button.DropDownContent ?? button.ContextMenu, button._popup);
            }
        }
    }

    /// <summary>Shared drop-down mechanics for <see cref="SplitButton"/> and <see cref="DropDownButton"/>.</summary>
    internal static class DropDownSupport
    {
        /// <summary>
        /// A ContextMenu is shown in its own popup and does not inherit the owner's DataContext, so
        /// the new menu is bound to the owner's DataContext. A menu that already has a local
        /// DataContext value is left alone.
        /// </summary>
        internal static void OnContentChanged(FrameworkElement owner, object oldContent, object newContent)
        {
            // Undo the DataContext binding applied below before dropping the old menu.
            var oldMenu = oldContent as ContextMenu;
            if (oldMenu != null)
                BindingOperations.ClearBinding(oldMenu, FrameworkElement.DataContextProperty);

            var menu = newContent as ContextMenu;
            if (menu != null && menu.ReadLocalValue(FrameworkElement.DataContextProperty) == DependencyProperty.UnsetValue)
                menu.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext") { Source = owner });
        }

        /// <summary>True when the control was just closed by the same click that reopens it.</summary>
        internal static bool ClosedJustNow(DateTime closedAtUtc)
        {
            // A close 100 ms ago gives true and one 300 ms ago gives false. A negative elapsed
            // time, such as after the system clock moves back, also gives false, and the initial
            // MinValue always gives false.
            var elapsed = DateTime.UtcNow - closedAtUtc;
            return elapsed >= TimeSpan.Zero && elapsed < TimeSpan.FromMilliseconds(250);
        }

        /// <summary>Opens <paramref name="content"/>. Returns false when there is nothing to show.</summary>
        internal static bool Open(FrameworkElement owner, object content, Popup popup, ContentPresenter presenter, Action onClosed)
        {
            // A ContextMenu opens by itself, placed below the owner and 2 pixels lower, without
            // using the template popup.
            var menu = content as ContextMenu;
            if (menu != null)
            {
                menu.PlacementTarget = owner;
                menu.Placement = PlacementMode.Bottom;
                menu.VerticalOffset = 2;
                // The variable is declared before the lambda so the lambda can unsubscribe itself.
                // Each opening therefore adds exactly one Closed handler, and onClosed runs once
                // per opening.
                RoutedEventHandler closed = null;
                closed = (d, e) => { menu.Closed -= closed; if (onClosed != null) onClosed(); };
                menu.Closed += closed;
                menu.IsOpen = true;
                return true;
            }

            // Any other content needs both popup parts, and it stays in the presenter only while
            // the popup is open.
            if (content != null && popup != null && presenter != null)
            {
                EventHandler closed = null;
                // Clicking any MenuItem inside the content closes the popup, just as a menu
                // closes.
                RoutedEventHandler itemClicked = (d, e) => popup.IsOpen = false;
                // On close, the handlers added below are removed and the presenter is emptied,
                // releasing the content so the next opening starts from the same state.
                closed = (d, e) =>
                {
                    popup.Closed -= closed;
                    presenter.RemoveHandler(MenuItem.ClickEvent, itemClicked);
                    presenter.Content = null;
                    if (onClosed != null) onClosed();
                };
                presenter.Content = content;
                presenter.AddHandler(MenuItem.ClickEvent, itemClicked);
                popup.Closed += closed;
                popup.IsOpen = true;
                return true;
            }

            // Reached for null content, or for non-menu content when the template lacks either
            // popup part.
            return false;
        }

        /// <summary>
        /// The items of the ContextMenu in the drop-down content, created on first use; XAML
        /// children of a ribbon drop-down button land here.
        /// </summary>
        internal static ItemCollection MenuItems(object content, Action<object> setContent)
        {
            var menu = content as ContextMenu;
            if (menu == null)
            {
                menu = new ContextMenu();
                setContent(menu);
            }
            return menu.Items;
        }

        internal static void Close(object content, Popup popup)
        {
            // Both kinds are closed without checking which one was opened; setting IsOpen to false
            // on one that is already closed has no effect.
            var menu = content as ContextMenu;
            if (menu != null)
                menu.IsOpen = false;
            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
