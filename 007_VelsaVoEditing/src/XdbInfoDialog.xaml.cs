/*
 * Shows and edits a database's name, code, description, author, version, notes and four default
 * percentages, and also serves for a new file. The constructor only reads from the document, or
 * sets new-file defaults when it is null. The dialog never writes to a document by itself: after a
 * true DialogResult the caller either calls ApplyTo on an existing document or reads the DataBase*
 * properties. Cancelling therefore leaves the document unchanged.
 */
using VelsaVo.Editing;
using PETheme.Controls;
using PECommon.Services;
using System.Windows;

namespace VelsaVoEditing
{
    /// <summary>
    /// Изпълнява <see cref="XdbInfoDialog.xaml"/>, с който се вижда и сменя името, кода и останалите данни
    /// на БДКСС. Също служи за нов (празен) файл
    /// </summary>
    public partial class XdbInfoDialog : DialogWindow
    {
        /// <summary>
        /// Името на БДКСС
        /// </summary>
        public string DataBaseName => NameBox.Text;

        /// <summary>
        /// Номерът (кодът) на БДКСС
        /// </summary>
        public string DataBaseCode => CodeBox.Text;

        /// <summary>
        /// Описанието на БДКСС
        /// </summary>
        public string DataBaseDescription => DescriptionBox.Text;

        /// <summary>
        /// Автора на БДКСС
        /// </summary>
        public string DataBaseAuthor => AuthorBox.Text;

        /// <summary>
        /// Версията на БДКСС
        /// </summary>
        public string DataBaseRevision => RevisionBox.Text;

        /// <summary>
        /// Създава диалога
        /// </summary>
        /// <param name="document">Документът, чиито данни се редактират; null при създаване на нова БДКСС</param>
        public XdbInfoDialog(XdbEditorDocument document)
        {
            InitializeComponent();
            // For a new database only the header and percentages are set, so the text fields start
            // empty; the defaults are 80, 10, 25 and 0 for work, materials, mechanization and
            // services.
            if (document == null)
            {
                Header = "Нова база";
                PercentWorkBox.Value = 80;
                PercentMaterialsBox.Value = 10;
                PercentMechanizationBox.Value = 25;
                PercentServicesBox.Value = 0;
                return;
            }

            // Each box is filled from the matching document property, and ApplyTo writes back to
            // the same properties, so the two methods must be changed together.
            NameBox.Text = document.Name;
            CodeBox.Text = document.Code;
            DescriptionBox.Text = document.Description;
            AuthorBox.Text = document.Author;
            RevisionBox.Text = document.Revision;
            NotesBox.Text = document.Notes;
            PercentWorkBox.Value = document.PercentWork;
            PercentMaterialsBox.Value = document.PercentMaterials;
            PercentMechanizationBox.Value = document.PercentMechanization;
            PercentServicesBox.Value = document.PercentServices;
        }

        /// <summary>
        /// Записва въведените данни във файла, който се редактира
        /// </summary>
        public void ApplyTo(XdbEditorDocument document)
        {
            document.Name = NameBox.Text;
            document.Code = CodeBox.Text;
            document.Description = DescriptionBox.Text;
            document.Author = AuthorBox.Text;
            document.Revision = RevisionBox.Text;
            document.Notes = NotesBox.Text;
            // A cleared percentage box has a null Value and is saved as 0, not as the document's
            // previous percentage.
            document.PercentWork = PercentWorkBox.Value ?? 0;
            document.PercentMaterials = PercentMaterialsBox.Value ?? 0;
            document.PercentMechanization = PercentMechanizationBox.Value ?? 0;
            document.PercentServices = PercentServicesBox.Value ?? 0;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is what tells the caller to apply the fields; in WPF this works
            // only when the dialog was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Escape also reaches here because the button has IsCancel, so every cancel path gives
            // a false DialogResult.
            DialogResult = false;
            Close();
        }
    }
}
