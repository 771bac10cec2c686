/*
 * Lets a XAML element run a command when any named public event on it fires. Setting EventName
 * looks up that event on the element's runtime type with reflection. It then builds a delegate of
 * the event's handler type that points at the private static Fire method, subscribes it, and keeps
 * it in a private attached property. On every raise, Fire reads Command and CommandParameter
 * again. Because of that, those two can be set before or after EventName, and changing them later
 * takes effect on the next raise.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace PETheme.Controls
{
    /// <summary>
    /// Runs a command when the element raises the event named by EventName,
    /// passing CommandParameter to the command.
    /// </summary>
    public static class EventCommand
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.RegisterAttached(
            "EventName", typeof(string), typeof(EventCommand),
            new FrameworkPropertyMetadata(null, OnEventNameChanged));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(EventCommand),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
            "CommandParameter", typeof(object), typeof(EventCommand),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Holds the delegate subscribed for the current EventName. A new delegate is created on
        /// each name change, so this stored instance is the only way to unsubscribe the old one.
        /// </summary>
        private static readonly DependencyProperty HandlerProperty = DependencyProperty.RegisterAttached(
            "Handler", typeof(Delegate), typeof(EventCommand),
            new FrameworkPropertyMetadata(null));

        public static string GetEventName(DependencyObject d) { return (string)d.GetValue(EventNameProperty); }
        public static void SetEventName(DependencyObject d, string value) { d.SetValue(EventNameProperty, value); }

        public static ICommand GetCommand(DependencyObject d) { return (ICommand)d.GetValue(CommandProperty); }
        public static void SetCommand(DependencyObject d, ICommand value) { d.SetValue(CommandProperty, value); }

        public static object GetCommandParameter(DependencyObject d) { return d.GetValue(CommandParameterProperty); }
        public static void SetCommandParameter(DependencyObject d, object value) { d.SetValue(CommandParameterProperty, value); }

        /// <summary>
        /// Unsubscribes the handler from the old event before subscribing to the new one, so one
        /// element is never wired to two events at once. Clearing EventName to null or empty leaves
        /// the element with no handler.
        /// </summary>
        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string oldName = e.OldValue as string;
            Delegate oldHandler = d.GetValue(HandlerProperty) as Delegate;
            if (!string.IsNullOrEmpty(oldName) && oldHandler != null)
            {
                // The old event is looked up by the old name on the same runtime type. If no such
                // event exists, the stored handler is dropped without any removal call.
                EventInfo oldEvent = d.GetType().GetEvent(oldName);
                if (oldEvent != null)
                    oldEvent.RemoveEventHandler(d, oldHandler);
                d.ClearValue(HandlerProperty);
            }
            string newName = e.NewValue as string;
            if (string.IsNullOrEmpty(newName))
                return;
            // Type.GetEvent with only a name finds public events only. An unknown name leaves the
            // element unsubscribed without raising an error.
            EventInfo eventInfo = d.GetType().GetEvent(newName);
            if (eventInfo == null)
                return;
            MethodInfo method = typeof(EventCommand).GetMethod("Fire", BindingFlags.NonPublic | BindingFlags.Static);
            // Fire takes (object, EventArgs), so this binds to handler types whose second
            // parameter is a reference type derived from EventArgs. For other handler signatures,
            // CreateDelegate throws.
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, method);
            eventInfo.AddEventHandler(d, handler);
            d.SetValue(HandlerProperty, handler);
        }

        /// <summary>
        /// The sender must be the element that holds the attached properties. Nothing runs when
        /// Command is null or CanExecute returns false for the current parameter.
        /// </summary>
        private static void Fire(object sender, EventArgs e)
        {
            DependencyObject d = sender as DependencyObject;
            if (d == null) return;
            ICommand command = GetCommand(d);
            object parameter = GetCommandParameter(d);
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
