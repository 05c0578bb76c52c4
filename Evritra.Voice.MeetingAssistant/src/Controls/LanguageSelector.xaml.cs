/*
 * Holds the source and target language lists for the selector, refreshed from the speech service's
 * language capability info. UpdateLanguageList queues its work onto the control's dispatcher, so
 * the lists are always replaced on the UI thread whichever thread asks. The list panel swallows
 * bring-into-view requests so dragging the scrollbar does not jump.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceSpeechService;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// LanguageSelector.xaml 的交互逻辑
    /// </summary>
    public partial class LanguageSelector : UserControl
    {
        private const String ClassName = "LanguageSelector";

        /// <summary>
        /// UpdateLanguageList replaces these collections wholesale rather than changing them in
        /// place. Anything still holding the old instance keeps the old items.
        /// </summary>
        public ObservableCollection<LanguagesConfigItem> FromLanguages { get; set; }
        public ObservableCollection<LanguagesConfigItem> ToLanguages { get; set; }

        public LanguageSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Update Language List.
        /// </summary>
        public void UpdateLanguageList()
        {
            // BeginInvoke returns at once and the lists are rebuilt later on the UI thread. A
            // caller cannot rely on them being updated when this method returns.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Logger.Instance.Info(ClassName, "UpdateLanguageList", "Begin");

                // With no capability info there is nothing to copy. The current lists stay as they
                // are, and the End entry is never logged.
                if (SpeechServiceManager.Instance.LanguageCapabilityInfo == null)
                {
                    return;
                }
                // Each collection is copy-constructed from the service's sequences. A failure is
                // logged and leaves the earlier assignments as they were: if the second copy
                // throws, FromLanguages is new while ToLanguages is still the old list.
                try
                {
                    FromLanguages = new ObservableCollection<LanguagesConfigItem>(SpeechServiceManager.Instance.LanguageCapabilityInfo.FromLanguages);
                    ToLanguages = new ObservableCollection<LanguagesConfigItem>(SpeechServiceManager.Instance.LanguageCapabilityInfo.ToLanguages);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Info("TranslateConfigLocal.cs", "Initial", "TranslationFromLanguages Failed for {0}", ex.Message);
                }
                Logger.Instance.Info(ClassName, "UpdateLanguageList", "End");
            }));
        }

        private void SourceLanguageComboBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TargetLanguageComboBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void StackPanel_RequestBringIntoView(Object sender, RequestBringIntoViewEventArgs e)
        {
            //禁用 BringIntoView(避免在滚动条拖动过程中，将其他某个 Item 置顶看到)，保留自动滚动在当前界面
            e.Handled = true;
        }
    }
}
