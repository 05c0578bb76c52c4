/*
 * Checks a folder name as it is typed and asks HistoryManager to create the folder on confirm.
 * Window_Loaded fills in and selects the prefilled name. Each edit re-checks the name and enables
 * or disables the confirm button. A failed create shows the matching message and disables the
 * button until the text changes.
 */
using System.Windows;
using System.Windows.Controls;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Creates a records folder under the name typed (Message prefills it). The name follows the
    /// rename rules of FileWindow; true is answered once HistoryManager has made the folder.
    /// </summary>
    public partial class CreateFolderWindow : Window
    {
        private readonly FileWindowInfo _windowInfo;

        public CreateFolderWindow(FileWindowInfo windowInfo)
        {
            InitializeComponent();
            _windowInfo = windowInfo;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TitleName.Text = _windowInfo.Title;
            NewFolderName.Text = _windowInfo.Message;
            NewFolderName.Focus();
            NewFolderName.SelectAll();
        }

        private void NewFolderName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Illegal characters are checked first, so a long name with a bad character shows the
            // invalid-letter prompt. Length counts untrimmed text: 30 characters pass, 31 fail.
            if (WindowHelper.IfExistIllegalChar(NewFolderName.Text))
            {
                FolderNamePrompt.updatePrompt(StringResources.FileNameInvalidLetter);
                ConfirmBtn.IsEnabled = false;
            }
            else if (NewFolderName.Text.Length > 30)
            {
                FolderNamePrompt.updatePrompt(StringResources.FileNameTooLong);
                ConfirmBtn.IsEnabled = false;
            }
            else
            {
                FolderNamePrompt.hidePrompt();
                ConfirmBtn.IsEnabled = true;
            }
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed first, so an all-space name reaches HistoryManager empty; only
            // the error code of the returned pair is used.
            HistoryErrorCode result = HistoryManager.Instance.CreateFolder(NewFolderName.Text.Trim()).Item2;
            if (result == HistoryErrorCode.Success)
            {
                DialogResult = true;
                return;
            }
            FolderNamePrompt.updatePrompt(result == HistoryErrorCode.NameExist ? StringResources.FileName_Exist
                : result == HistoryErrorCode.NameEmpty ? StringResources.FolderNameNull
                : result == HistoryErrorCode.NameIllegal ? StringResources.FileNameInvalidLetter
                : StringResources.Default_ErrorMessage);
            // Stays disabled until the next edit re-runs the checks, so the failing name cannot be
            // sent again unchanged.
            ConfirmBtn.IsEnabled = false;
        }
    }
}
