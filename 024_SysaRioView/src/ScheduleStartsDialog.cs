/*
 * Shows a confirmation window for planned task start changes before they are written. A caller
 * fills a ScheduleStartsPrompt with one Line per moved task and the counts of added and removed
 * organisational links, then calls Confirm, which returns true only when the user presses apply.
 * The constructor turns the counts into an explanation, adds a warning when any line is a problem,
 * and binds the lines to a read-only grid whose columns map by name to the Line properties. Apply
 * is enabled only when the prompt reports link changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using SysaRio;
using PETheme;
using PETheme.Controls;

namespace SysaRioView
{
    /// <summary>
    /// Данните за потвърждаването на новите начала: местените задачи и броят на добавените и махнатите
    /// организационни връзки.
    /// </summary>
    public sealed class ScheduleStartsPrompt
    {
        public ScheduleStartsPrompt()
        {
            // Lines starts empty and has no public setter, so callers add to this list instead of
            // replacing it.
            Lines = new List<ScheduleStartsDialog.Line>();
        }

        /// <summary>Скриптът, който иска промяната - за подзаглавието на прозореца.</summary>
        public string Plugin { get; set; }

        /// <summary>Допълнение след броя на връзките в обяснението на прозореца.</summary>
        public string Target { get; set; }

        /// <summary>Местените задачи.</summary>
        public IList<ScheduleStartsDialog.Line> Lines { get; private set; }

        public int RemovedLinks { get; set; }

        public int AddedLinks { get; set; }

        /// <summary>
        /// True only when links are added or removed; moved lines alone do not count, and this
        /// value decides whether apply is enabled.
        /// </summary>
        public bool HasChanges
        {
            get { return RemovedLinks > 0 || AddedLinks > 0; }
        }
    }

    /// <summary>
    /// Потвърждаването преди записа на новите начала: всяка задача със сегашното и новото си начало, връзките, които се
    /// сменят, и задачите, които не могат да започнат в искания ден - с причината.
    /// </summary>
    public class ScheduleStartsDialog : DialogWindow
    {
        private readonly ScheduleStartsPrompt _prompt;

        private ScheduleStartsDialog(ScheduleStartsPrompt prompt)
        {
            _prompt = prompt;
            // Problems are counted once here; the list is not watched, so lines added later do not
            // change the warning.
            int problems = System.Linq.Enumerable.Count(prompt.Lines, x => x.IsProblem);

            Header = "Новите начала в графика";
            // With plugin "X" and three lines the subtitle reads "скрипт „X“ · 3 задачи"; without
            // a plugin it is the task count alone.
            Subtitle = (string.IsNullOrEmpty(prompt.Plugin) ? string.Empty : "скрипт „" + prompt.Plugin + "“ · ")
                + Tasks(prompt.Lines.Count);
            IconKind = "view_timeline";
            Width = 960;
            Height = 600;
            MinWidth = 600;
            MinHeight = 360;
            ResizeMode = ResizeMode.CanResize;
            // Manual sizing keeps the fixed 960 by 600 size, so a long list scrolls inside the
            // grid instead of growing the window.
            SizeToContent = SizeToContent.Manual;
            HideMaximizeButton = false;

            // The grid is added last, so LastChildFill gives it all the space below the docked
            // notes.
            DockPanel layout = new DockPanel { Margin = new Thickness(22, 16, 22, 18), LastChildFill = true };

            StackPanel top = new StackPanel();
            // With added links the text names their count and appends Target, where null becomes
            // empty; with none it says no new links are needed. Removed links then add a singular
            // or plural sentence, so two added and one removed produce both sentences before the
            // undo note.
            string purpose = prompt.AddedLinks > 0
                ? "Новите начала се налагат с " + Links(prompt.AddedLinks) + " " + (prompt.Target ?? string.Empty)
                    + " - в „Предшественици“ са с „орг“, а на диаграмата - с пунктир."
                : "Задачите вече започват в исканите дни - нови връзки не трябват.";
            if (prompt.RemovedLinks > 0)
            {
                purpose += " " + (prompt.RemovedLinks == 1
                    ? "Старата организационна връзка се маха."
                    : "Старите " + prompt.RemovedLinks + " организационни връзки се махат.");
            }
            top.Children.Add(EstimateTransferDialog.Note(false,
                purpose + " Записът е една стъпка в „Назад“ (Ctrl+Z)."));
            // The warning appears only when at least one line is a problem, with singular or
            // plural wording.
            if (problems > 0)
            {
                top.Children.Add(EstimateTransferDialog.Note(true,
                    (problems == 1 ? "1 задача не може" : problems + " задачи не могат")
                    + " да започне в искания ден - причината е в „Състояние“."));
            }
            DockPanel.SetDock(top, Dock.Top);
            layout.Children.Add(top);

            layout.Children.Add(CreateGrid(prompt.Lines));
            Content = layout;

            System.Windows.Controls.Button cancel = new System.Windows.Controls.Button
                { Content = "Откажи", MinWidth = 110, Margin = new Thickness(0, 0, 8, 0), IsCancel = true };
            AutomationProperties.SetName(cancel, "Откажи");
            cancel.Click += delegate { DialogResult = false; };

            System.Windows.Controls.Button apply = new System.Windows.Controls.Button
                { Content = "Приложи", MinWidth = 140, IsDefault = true, IsEnabled = prompt.HasChanges };
            apply.SetResourceReference(StyleProperty, "PE.Button.Primary");
            Ui.SetIcon(apply, "view_timeline");
            AutomationProperties.SetName(apply, "Приложи");
            apply.Click += delegate { DialogResult = true; };

            StackPanel buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            buttons.Children.Add(cancel);
            buttons.Children.Add(apply);
            Footer = buttons;
            // A disabled button cannot take focus, so focus falls back to cancel when apply is
            // off.
            Loaded += delegate
            {
                if (apply.IsEnabled)
                {
                    apply.Focus();
                }
                else
                {
                    cancel.Focus();
                }
            };
        }

        /// <summary>
        /// Gives tests the same list the grid is bound to.
        /// </summary>
        internal IList<Line> LinesForTests
        {
            get { return _prompt.Lines; }
        }

        /// <summary>
        /// Показва потвърждаването. Връща true само при „Приложи"; без задачи не показва нищо и връща false.
        /// </summary>
        public static bool Confirm(Window owner, ScheduleStartsPrompt prompt)
        {
            // A null prompt or one without lines shows nothing and counts as a refusal.
            if (prompt == null || prompt.Lines.Count == 0)
            {
                return false;
            }
            ScheduleStartsDialog dialog = Create(prompt);
            // The dialog is centred on a loaded owner; otherwise it gets no owner and is centred
            // on the screen.
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // ShowDialog returns a nullable result, and closing without a button gives null, which
            // counts as false.
            return dialog.ShowDialog() == true;
        }

        /// <summary>
        /// Builds the dialog without showing it, so callers in the assembly can inspect it first.
        /// </summary>
        internal static ScheduleStartsDialog Create(ScheduleStartsPrompt prompt)
        {
            return new ScheduleStartsDialog(prompt);
        }

        /// <summary>
        /// Picks singular only for exactly one; zero and all other counts use the plural form.
        /// </summary>
        private static string Tasks(int count)
        {
            return count == 1 ? "1 задача" : count + " задачи";
        }

        private static string Links(int count)
        {
            return count == 1 ? "1 организационна връзка" : count + " организационни връзки";
        }

        /// <summary>
        /// The grid is read-only and unsortable, so rows stay in the caller's order. Each column's
        /// binding path must match a Line property name, because a misspelled path only leaves the
        /// cell empty.
        /// </summary>
        private static FrameworkElement CreateGrid(IList<Line> lines)
        {
            PEDataGrid grid = new PEDataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserReorderColumns = false,
                CanUserSortColumns = false,
                SelectionMode = System.Windows.Controls.DataGridSelectionMode.Single,
                SelectionUnit = System.Windows.Controls.DataGridSelectionUnit.FullRow,
                HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column,
                Margin = new Thickness(0, 4, 0, 0),
                ItemsSource = lines
            };
            AutomationProperties.SetName(grid, "Задачите и новите им начала");
            grid.Columns.Add(EstimateTransferDialog.Column("№", "Number", false, 40, 0));
            grid.Columns.Add(EstimateTransferDialog.Column("Задача", "Name", false, 150, 2));
            grid.Columns.Add(EstimateTransferDialog.Column("Сега", "Current", false, 150, 0));
            grid.Columns.Add(EstimateTransferDialog.Column("Ново", "New", false, 150, 0));
            grid.Columns.Add(EstimateTransferDialog.Column("Връзка", "Link", false, 80, 0));
            grid.Columns.Add(EstimateTransferDialog.Column("Състояние", "State", false, 150, 2.4));
            return grid;
        }

        /// <summary>Един ред - една местена задача.</summary>
        public sealed class Line
        {
            /// <summary>
            /// Text shown in the "№" column; being a string, its format is chosen by the caller.
            /// </summary>
            public string Number { get; set; }

            /// <summary>Име на задачата.</summary>
            public string Name { get; set; }

            /// <summary>Сегашното начало.</summary>
            public string Current { get; set; }

            /// <summary>Новото начало.</summary>
            public string New { get; set; }

            /// <summary>Кои връзки се сменят.</summary>
            public string Link { get; set; }

            /// <summary>Състоянието на реда - при проблем и причината.</summary>
            public string State { get; set; }

            /// <summary>Задачата не може да започне в искания ден.</summary>
            public bool IsProblem { get; set; }
        }
    }
}
