/*
 * A context menu that draws its default style from its own type key rather than ContextMenu's, and
 * adds a Title string property that defaults to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    internal class VoiceContextMenu : ContextMenu
    {
        static VoiceContextMenu()
        {
            // Without this override, WPF would keep applying the base ContextMenu style to this
            // type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VoiceContextMenu), new FrameworkPropertyMetadata(typeof(VoiceContextMenu)));
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(VoiceContextMenu), new PropertyMetadata(null));
    }
}
