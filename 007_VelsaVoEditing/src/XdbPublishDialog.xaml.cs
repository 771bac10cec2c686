/*
 * Prepares a folder of .xdb databases for distribution: XdbPublishService writes each database
 * encrypted with PECore's EncryptionHelper as a .cdb file into the same subfolder of the target
 * folder, with a group.info in every group folder. The dialog takes the two folders and shows the
 * counts and the messages of the run. It is started from the settings' database page.
 */
using PECore;
using PETheme.Controls;
using PECommon.Services;
using System;
using System.IO;
using System.Text;
using System.Windows;
using VelsaVo;

namespace VelsaVoEditing
{
    /// <summary>
    /// Изпълнява <see cref="XdbPublishDialog.xaml"/>, с който базите от една папка се криптират в друга
    /// </summary>
    public partial class XdbPublishDialog : DialogWindow
    {
        /// <summary>
        /// Създава диалога
        /// </summary>
        public XdbPublishDialog()
        {
            InitializeComponent();
        }

        private void SourceBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            string path = FolderDialog.Pick("Папка с базите (*.xdb)", SourceBox.Text, this);
            if (path != null) SourceBox.Text = path;
        }

        private void TargetBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            string path = FolderDialog.Pick("Папка за криптираните бази (*.cdb)", TargetBox.Text, this);
            if (path != null) TargetBox.Text = path;
        }

        private void PublishButton_Click(object sender, RoutedEventArgs e)
        {
            string source = (SourceBox.Text ?? string.Empty).Trim();
            string target = (TargetBox.Text ?? string.Empty).Trim();
            if (!Directory.Exists(source))
            {
                DialogService.Alert("Изберете папката с базите (*.xdb).", Header.ToString(), 400);
                return;
            }

            if (target.Length == 0)
            {
                DialogService.Alert("Изберете папката, в която да се запишат криптираните бази.", Header.ToString(), 400);
                return;
            }

            TryExecute.ThisCode(() =>
            {
                // The service hands over the bytes of each database; they are encrypted as text.
                XdbPublishResult result = XdbPublishService.Publish(source, target, bytes => EncryptionHelper.Encrypt(Encoding.UTF8.GetString(bytes)));
                SummaryText.Text = string.Format("Криптирани бази: {0}   Неуспешни: {1}   Групи: {2}", result.Published, result.Failed, result.Groups);
                MessagesBox.Text = string.Join(Environment.NewLine, result.Messages);
            }, nameof(this.PublishButton_Click));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
