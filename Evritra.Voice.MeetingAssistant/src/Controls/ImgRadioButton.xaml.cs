/*
 * A RadioButton with two image slots, one for the checked state and one for the unchecked state,
 * held as dependency properties so a style or template can bind to them. The class itself only
 * stores them and does not react to IsChecked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public class ImgRadioButton : RadioButton
    {
        /// <summary>
        /// Both images default to null, so an instance with none set supplies no image for either
        /// state.
        /// </summary>
        public static readonly DependencyProperty UnSelectedImageProperty = DependencyProperty.Register(
            "UnSelectedImage", typeof(ImageSource), typeof(ImgRadioButton), new PropertyMetadata(null));

        public ImageSource UnSelectedImage
        {
            get
            {
                return (ImageSource)this.GetValue(UnSelectedImageProperty);
            }
            set
            {
                this.SetValue(UnSelectedImageProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedImageProperty = DependencyProperty.Register(
            "SelectedImage", typeof(ImageSource), typeof(ImgRadioButton), new PropertyMetadata(null));

        public ImageSource SelectedImage
        {
            get
            {
                return (ImageSource)this.GetValue(SelectedImageProperty);
            }
            set
            {
                this.SetValue(SelectedImageProperty, value);
            }
        }
    }
}
