using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel;

namespace Evritra.Voice.MeetingAssistant.Views.Subtitle
{
    /// <summary>
    /// The live subtitle: a topmost bar that shows the sentence being transcribed and its translation.
    /// Closing it only hides it, so the main window can show it again.
    /// </summary>
    public class SubtitleWindow : Window
    {
        public SubtitleWindow()
        {
            Title = StringResources.ContextMenuItem_AiSubtitle;
            Width = 800;
            // Only the height follows the content; the width stays 800, so long sentences wrap
            // onto more lines instead of widening the bar.
            SizeToContent = SizeToContent.Height;
            Topmost = true;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x20, 0x20, 0x20));
            // The bindings below resolve against this view model, so both lines follow its
            // CurrentTranscribeItem; while that is null the lines stay empty.
            DataContext = ViewModelManager.Instance.TranslateViewModelInstance;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(NewLine("CurrentTranscribeItem.SourceText"));
            panel.Children.Add(NewLine("CurrentTranscribeItem.TargetText"));
            Content = panel;
        }

        private static TextBlock NewLine(string path)
        {
            var line = new TextBlock { Foreground = Brushes.White, FontSize = 16, TextWrapping = TextWrapping.Wrap };
            line.SetBinding(TextBlock.TextProperty, new Binding(path));
            return line;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps this instance and its bindings alive, so showing it again needs no
            // new window.
            e.Cancel = true;
            // The flag is cleared here so the view model matches the hidden window.
            ViewModelManager.Instance.TranslateViewModelInstance.SubtitleWindowOpen = false;
            Hide();
        }
    }
}
