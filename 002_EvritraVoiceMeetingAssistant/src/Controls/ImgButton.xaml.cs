using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public class ImgButton : Button
    {

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// The registered name must match the property name for XAML and bindings to use it. No
        /// metadata is given, so the default is null.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImgButton));
    }
}
