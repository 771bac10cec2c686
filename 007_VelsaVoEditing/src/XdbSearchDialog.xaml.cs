/*
 * A modeless search-and-replace window whose controls bind to an XdbSearchViewModel created for
 * the given editor and search type. Run allows at most one window per header: if a window with
 * that header is already open, it is activated and null is returned. The view model is cleared
 * when the window closes, Escape closes it, and on load the search box gets focus with its text
 * selected.
 */
using PECore;
using PECommon.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelsaVoEditing
{
    /// <summary>
    /// Диалогът за търсене (и замяна) в редовете на БДКСС
    /// </summary>
    public partial class XdbSearchDialog : PETheme.Controls.DialogWindow
    {
        internal XdbSearchViewModel ViewModel
        {
            get { return (XdbSearchViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <param name="editor">Редакторът, в чийто документ се търси</param>
        /// <param name="type">Типа на диалога за търсене (Search, SearchAndReplace)</param>
        public XdbSearchDialog(XdbEditorViewModel editor, SearchAndReplaceType type)
        {
            InitializeComponent();
            ViewModel = new XdbSearchViewModel(editor, type);
            // Clear runs on every close, including the Escape path.
            Closed += (sender, e) => ViewModel.Clear();
            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape) Close();
            };
            Loaded += (sender, e) =>
            {
                SearchTextBox.Focus();
                SearchTextBox.SelectAll();
            };
            // The owner is set only when an Application exists, so building the window without one
            // does not dereference a null Application.Current.
            if (Application.Current != null) Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Отваря диалога, освен ако такъв вече е отворен - тогава го активира и връща null
        /// </summary>
        public static XdbSearchDialog Run(XdbEditorViewModel editor, SearchAndReplaceType type)
        {
            // The lookup matches by header text, so it finds the open window only if the view
            // model's bound Header equals HeaderFor(type).
            if (OpenWindowsService.ActivateByHeader(XdbSearchViewModel.HeaderFor(type))) return null;
            XdbSearchDialog searchDialog = new XdbSearchDialog(editor, type);
            // Show, not ShowDialog, keeps the editor usable while the window is open and returns
            // at once.
            searchDialog.Show();
            return searchDialog;
        }
    }
}
