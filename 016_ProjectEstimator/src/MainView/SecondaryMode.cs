/*
 * Bundles everything the main window needs to run a separate document mode: the view, the ribbon
 * tabs to insert, the status-bar view, undo and redo commands, keyboard bindings and a license
 * switch. Each host builds one in its constructor and passes it to the window's enter and leave
 * calls.
 */
namespace ProjectEstimator.MainView
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using PETheme.Controls;

    /// <summary>
    /// Отделен режим на главния прозорец: зрителят, лентите, изгледът на
    /// състоянието, командите за отмяна и повторение, клавишните комбинации и
    /// превключването по лиценз, събрани на едно място.
    /// </summary>
    internal sealed class SecondaryMode
    {
        public FrameworkElement View;
        public IList<RibbonTab> Tabs;
        public FrameworkElement StatusView;
        public ICommand UndoCommand;
        public ICommand RedoCommand;
        public IList<InputBinding> InputBindings;
        /// <summary>
        /// Both hosts point this at their own SetEnabled, which toggles the mode's view or editor
        /// and its tabs.
        /// </summary>
        public Action<bool> SetLicense;

        /// <summary>
        /// Дали лентите на режима са вмъкнати в лентата на прозореца.
        /// </summary>
        internal bool AreTabsInserted;
    }
}
