/*
 * Shows a hover button tied to one PlayBackView held in the RecordTranscribe dependency property.
 * A click passes that item to the subscribers of the static TranscribeEvent.
 */
using Evritra.Voice.VoiceViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// TranscribeHover.xaml 的交互逻辑
    /// </summary>
    public partial class TranscribeHover : UserControl
    {
        public static readonly DependencyProperty RecordTranscribeProperty = DependencyProperty.Register(nameof(RecordTranscribe), typeof(PlayBackView),
            typeof(TranscribeHover), new PropertyMetadata(default(PlayBackView)));

        public PlayBackView RecordTranscribe
        {
            get => (PlayBackView)GetValue(RecordTranscribeProperty);
            set => SetValue(RecordTranscribeProperty, value);
        }
        /// <summary>
        /// Static, so one subscription receives clicks from every TranscribeHover instance, and the
        /// PlayBackView argument tells them apart.
        /// </summary>
        public static event Action<PlayBackView> TranscribeEvent;
        public TranscribeHover()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
              TranscribeEvent.Invoke(RecordTranscribe);
        }
    }
}
