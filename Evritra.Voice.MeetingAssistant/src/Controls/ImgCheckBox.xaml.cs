/*
 * Extends CheckBox with two image dependency properties, one for the unchecked state and one for
 * the checked state. The class adds no logic, so a style or template has to bind to them to swap
 * the image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public class ImgCheckBox : CheckBox
    {
        public ImageSource UnCheckedImage
        {
            get { return (ImageSource)GetValue(UnCheckedImageProperty); }
            set { SetValue(UnCheckedImageProperty, value); }
        }

        /// <summary>
        /// Both images default to null because no metadata is passed, so a state whose image is
        /// unset shows nothing.
        /// </summary>
        public static readonly DependencyProperty UnCheckedImageProperty =
            DependencyProperty.Register("UnCheckedImage", typeof(ImageSource), typeof(ImgCheckBox));

        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(ImgCheckBox));
    }
}
