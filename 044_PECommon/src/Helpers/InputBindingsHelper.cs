/*
 * Registers keyboard shortcuts for HomeCommand objects as KeyBindings on one static Window, which
 * must be assigned before any AddShortCut call. Both overloads default the modifier to Control.
 */
using PECore;
using System;
using System.Windows;
using System.Windows.Input;

namespace PECommon.Helpers
{
    public static class InputBindingsHelper
    {
        /// <summary>
        /// Shared by every call. Bindings land in this window's InputBindings, so shortcuts respond
        /// only to keyboard input routed through that window, and reassigning the property leaves
        /// bindings already added on the old window.
        /// </summary>
        public static Window Window { get; set; }
        public static void AddShortCut(this HomeCommand command, Key key, ModifierKeys modifier = ModifierKeys.Control)
        {
            if (Window == null)
            {
                throw new NullReferenceException("Помощният клас не е инициализран. Трябва ръчно да му се добави прозорец.");
            }

            if (command == null)
            {
                throw new ArgumentNullException("Командата не е инициализирана");
            }

            var keyBinding = new KeyBinding(command, new KeyGesture(key, modifier));

            Window.InputBindings.Add(keyBinding);
        }

        public static void AddShortCut<T>(this HomeCommand<T> command, Key key, ModifierKeys modifier = ModifierKeys.Control,T commandParameter = default(T))
        {
            if (Window == null)
            {
                throw new NullReferenceException("Помощният клас не е инициализран. Трябва ръчно да му се добави прозорец.");
            }

            if (command == null)
            {
                throw new ArgumentNullException("Командата не е инициализирана");
            }

            var keyBinding = new KeyBinding(command, new KeyGesture(key, modifier));
            // When no parameter is supplied, the binding carries default(T), e.g. null for a
            // reference type or 0 for int.
            keyBinding.CommandParameter = commandParameter;

            Window.InputBindings.Add(keyBinding);
        }
    }
}
