/*
 * Shows the differences between the open database and another file in a grid, with a count of
 * added, removed and changed entries above it, and lets the user jump to the row behind one of
 * them. Double-click and the go-to button both run GoTo, which stores the difference's row in
 * SelectedRow and closes the dialog. The close button leaves SelectedRow null, so the caller tells
 * "jump" from "just close" by checking it after the dialog ends.
 */
using VelsaVo.Editing;
using PETheme.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace VelsaVoEditing
{
    /// <summary>
    /// Изпълнява <see cref="XdbCompareDialog.xaml"/>, със списъка разликите между две БДКСС и избира
    /// реда от този документ, провокирал избраната разлика (<see cref="SelectedRow"/>)
    /// </summary>
    public partial class XdbCompareDialog : DialogWindow
    {
        /// <summary>
        /// Реда на текущия документ (<see cref="XdbEditorRow"/>), който да се маркира в таблицата на
        /// документа, или null, когато диалогът е затворен без избиране на ред
        /// </summary>
        public XdbEditorRow SelectedRow { get; private set; }

        /// <summary>
        /// Създава диалога и подава списъка разликите
        /// </summary>
        /// <param name="differences">Разликите между текущия и избрания за сравнение документ</param>
        /// <param name="otherFileName">Името на файла, с който се сравнява</param>
        public XdbCompareDialog(List<XdbDifference> differences, string otherFileName)
        {
            InitializeComponent();
            Header = string.Format("Сравнение с „{0}“", otherFileName);
            int added = 0;
            int removed = 0;
            int changed = 0;
            // Every kind other than Added and Removed counts as changed, so a new difference kind
            // would also land in the changed count; kinds Added, Changed, Removed, Changed give 1
            // added, 1 removed, 2 changed.
            foreach (XdbDifference difference in differences)
            {
                if (difference.Kind == XdbDifferenceKind.Added) added++;
                else if (difference.Kind == XdbDifferenceKind.Removed) removed++;
                else changed++;
            }

            SummaryText.Text = string.Format(
                "Нови позиции тук: {0}   Махнати: {1}   Променени: {2}. „Цена в другата“ е цената в избрания за сравнение файл.",
                added,
                removed,
                changed);
            DifferencesTable.ItemsSource = differences;
        }

        private void GoTo()
        {
            // With nothing selected, or a difference that has no row in this document, the dialog
            // stays open and SelectedRow keeps its value.
            if (!(DifferencesTable.SelectedItem is XdbDifference difference) || difference.Row == null)
            {
                return;
            }

            SelectedRow = difference.Row;
            Close();
        }

        private void GoToButton_Click(object sender, RoutedEventArgs e)
        {
            GoTo();
        }

        private void DifferencesTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GoTo();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
