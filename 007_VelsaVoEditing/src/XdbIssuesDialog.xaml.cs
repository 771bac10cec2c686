/*
 * Lists the current database's validation errors with their count and lets the user jump to the
 * affected row. Double-click and the go-to button both run GoTo, which stores the issue's row in
 * SelectedRow and closes. The close button leaves SelectedRow null, which the caller reads as "no
 * row chosen".
 */
using VelsaVo.Editing;
using PETheme.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace VelsaVoEditing
{
    /// <summary>
    /// Изпълнява <see cref="XdbIssuesDialog.xaml"/>, със списъка грешки на текущата БДКСС и избира реда,
    /// засегнат от избраната грешка (<see cref="SelectedRow"/>)
    /// </summary>
    public partial class XdbIssuesDialog : DialogWindow
    {
        /// <summary>
        /// Реда (<see cref="XdbEditorRow"/>), който да се маркира в документа, или null,
        /// когато диалогът е затворен без избиране на ред
        /// </summary>
        public XdbEditorRow SelectedRow { get; private set; }

        /// <summary>
        /// Създава диалога и подава грешките
        /// </summary>
        /// <param name="issues">Грешките на текущия документ</param>
        /// <param name="header">Заглавието на диалога</param>
        public XdbIssuesDialog(List<XdbIssue> issues, string header)
        {
            InitializeComponent();
            Header = header;
            // The count is taken once, from issues.Count when the dialog opens.
            SummaryText.Text = string.Format("Грешки: {0} - спират записа, докато не се поправят. Двойно щракване или „Отиди на реда“ избира засегнатия ред.", issues.Count);
            IssuesTable.ItemsSource = issues;
        }

        private void GoTo()
        {
            // An issue that names no row, or an empty selection, keeps the dialog open and does
            // not change SelectedRow.
            if (!(IssuesTable.SelectedItem is XdbIssue issue) || issue.Row == null)
            {
                return;
            }

            SelectedRow = issue.Row;
            Close();
        }

        private void GoToButton_Click(object sender, RoutedEventArgs e)
        {
            GoTo();
        }

        private void IssuesTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GoTo();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
