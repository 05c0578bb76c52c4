/*
 * Rename dialog for one history entry. FileWindowInfo carries the entry in From, plus the title
 * and the current name. The constructor picks a type icon, and Window_Loaded fills in the name box
 * and selects its text. Each edit is checked locally for illegal characters and length. Confirm
 * sends the trimmed name to HistoryManager and turns each error code into a prompt. After any
 * failure Confirm stays disabled until the next text change passes the local checks again.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace Evritra.Voice.MeetingAssistant.Views.MessageDialog
{
    /// <summary>
    /// Data passed into FileWindow. The constructor casts From to HistoryProperty without checking
    /// it, so callers must pass a non-null HistoryProperty there.
    /// </summary>
    public class FileWindowInfo
    {
        /// <summary>
        /// 回调处理所需的Model对象
        /// </summary>
        public object From { get; set; }
        /// <summary>
        /// Rename主题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 具体要修改的文件名
        /// </summary>
        public string Message { get; set; }
    }

    public partial class FileWindow : Window
    {
        private const string ClassName = nameof(FileWindow);

        /// <summary>
        /// Kept so Window_Loaded and Button_Click can read the title, the name and the entry after
        /// construction.
        /// </summary>
        private FileWindowInfo _windowInfo;
        public FileWindow(FileWindowInfo windowInfo)
        {
            Logger.Instance.Info(ClassName, "FileWindow Initial");
            InitializeComponent();
            this._windowInfo = windowInfo;
            // Only RecordAudio, Transcribe and Translation get an icon assigned here. Folder and
            // any other type leave TypeImage untouched by this code.
            if (((HistoryProperty)_windowInfo.From).Type == MeetingType.RecordAudio)
            {
                TypeImage.Source = new BitmapImage(new System.Uri("pack://application:,,,/Themes/Images/RecordsView/img_FileType_Audio2.png"));
            }
            else if (((HistoryProperty)_windowInfo.From).Type == MeetingType.Transcribe)
            {
                TypeImage.Source = new BitmapImage(new System.Uri("pack://application:,,,/Themes/Images/RecordsView/img_FileType_Transcribe2.png"));
            }
            else if (((HistoryProperty)_windowInfo.From).Type == MeetingType.Translation)
            {
                TypeImage.Source = new BitmapImage(new System.Uri("pack://application:,,,/Themes/Images/RecordsView/img_FileType_Translate2.png"));
            }
            Logger.Instance.Info(ClassName, "After FileWindow Initial");
        }

        /// <summary>
        /// Setting DialogResult to false tells a ShowDialog caller that the rename was cancelled.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Runs after the visual tree is ready. Focusing the box and selecting all its text lets
        /// the first keystroke replace the whole old name.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this._windowInfo != null)
            {
                this.NewFileName.Text = this._windowInfo.Message;
                this.TitleName.Text = this._windowInfo.Title;
                this.NewFileName.Focus();
                this.NewFileName.SelectAll();
            }
        }

        /// <summary>
        /// Renames through HistoryManager, using the folder or meeting call to match the type. Any
        /// failure code shows a prompt and disables Confirm until the text changes again. Success
        /// sets DialogResult true, which closes the dialog.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_windowInfo != null && _windowInfo.From != null)
            {
                // Only the trimmed text is saved, but the length check in NewFileName_TextChanged
                // counts the spaces. For example, " abc " passes that check at 5 characters and is
                // saved as "abc".
                string newName = NewFileName.Text.Trim();
                HistoryErrorCode result;
                HistoryProperty history = (HistoryProperty)_windowInfo.From;
                if(history.Type == MeetingType.Folder)
                {
                    result = HistoryManager.Instance.FolderRename(history, newName);
                }
                else
                {
                    result = HistoryManager.Instance.MeetingRename(history, newName);
                }
                // Each failure branch shows a prompt and keeps the dialog open. Only Success sets
                // DialogResult.
                if (result == HistoryErrorCode.NewNameInvalid)
                {
                    this.FileNamePrompt.updatePrompt(StringResources.FileName_Exist);
                    this.ConfirmBtn.IsEnabled = false;
                }
                else if (result == HistoryErrorCode.NotFound)
                {
                    this.FileNamePrompt.updatePrompt(StringResources.FileName_Not_Exist);
                    this.ConfirmBtn.IsEnabled = false;
                }
                else if (result == HistoryErrorCode.NotExist)
                {
                    this.FileNamePrompt.updatePrompt(StringResources.FolderNameNull);
                    this.ConfirmBtn.IsEnabled = false;
                }
                else if (result != HistoryErrorCode.Success)
                {
                    // NameIllegal gets the invalid-letter message. Every other non-success code
                    // not handled above gets the default error message.
                    this.FileNamePrompt.updatePrompt(result == HistoryErrorCode.NameIllegal ? StringResources.FileNameInvalidLetter : StringResources.Default_ErrorMessage);
                    this.ConfirmBtn.IsEnabled = false;
                }
                else
                {
                    this.FileNamePrompt.hidePrompt();
                    this.DialogResult = true;
                }
            }
            else
            {
                // When there is no info or no entry, nothing is renamed, but the caller still
                // receives true.
                this.FileNamePrompt.hidePrompt();
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Checks run in order: illegal characters first, then length. Text that fails both shows
        /// only the invalid-letter prompt.
        /// </summary>
        private void NewFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)e.OriginalSource;
            if (WindowHelper.IfExistIllegalChar(textBox.Text)) //新文件名是否包含特殊字符
            {
                this.FileNamePrompt.updatePrompt(StringResources.FileNameInvalidLetter);
                this.ConfirmBtn.IsEnabled = false;
            }
            else if (textBox.Text.Length > 30)
            {
                this.FileNamePrompt.updatePrompt(StringResources.FileNameTooLong);
                this.ConfirmBtn.IsEnabled = false;
            }
            else
            {
                // This is the only place Confirm is re-enabled, which undoes the disabling done by
                // Button_Click.
                this.ConfirmBtn.IsEnabled = true;
                this.FileNamePrompt.hidePrompt();
            }
        }
    }
}
