/*
 * Extends Button with dependency properties for an image, three state image strings, two state
 * brushes and an icon size. The class has no logic of its own, so these values only show through a
 * style or template that binds to them. Each CLR property wraps GetValue and SetValue on its
 * registered field, so bindings, styles and setters share one stored value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public class ImgButton : Button
    {

        public ImageSource ImageSource
        {
            // Keep these wrappers free of extra logic, because XAML and bindings call SetValue on
            // the registered property directly and skip them.
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// No metadata is passed, so the default is null and nothing is shown until a value is set.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImgButton));

        /// <summary>
        /// Image addresses for the normal, mouse-over and pressed states, and the brushes and icon
        /// size, for the button's template to use.
        /// </summary>
        public string ImgBk
        {
            get { return (string)GetValue(ImgBkProperty); }
            set { SetValue(ImgBkProperty, value); }
        }

        /// <summary>
        /// The three image strings have no default, so each is null until set. A template that uses
        /// one is left with nothing for that state.
        /// </summary>
        public static readonly DependencyProperty ImgBkProperty =
            DependencyProperty.Register("ImgBk", typeof(string), typeof(ImgButton));

        public string ImgBk_MO
        {
            get { return (string)GetValue(ImgBk_MOProperty); }
            set { SetValue(ImgBk_MOProperty, value); }
        }

        public static readonly DependencyProperty ImgBk_MOProperty =
            DependencyProperty.Register("ImgBk_MO", typeof(string), typeof(ImgButton));

        public string ImgBk_Pressed
        {
            get { return (string)GetValue(ImgBk_PressedProperty); }
            set { SetValue(ImgBk_PressedProperty, value); }
        }

        public static readonly DependencyProperty ImgBk_PressedProperty =
            DependencyProperty.Register("ImgBk_Pressed", typeof(string), typeof(ImgButton));

        public Brush MouseOverBackground
        {
            get { return (Brush)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }

        /// <summary>
        /// This brush and the pressed brush are null by default, so any state that uses them gets
        /// no background unless a value is given.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(ImgButton));

        public Brush MousePressedBackground
        {
            get { return (Brush)GetValue(MousePressedBackgroundProperty); }
            set { SetValue(MousePressedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty MousePressedBackgroundProperty =
            DependencyProperty.Register("MousePressedBackground", typeof(Brush), typeof(ImgButton));

        public double IcoWidth
        {
            get { return (double)GetValue(IcoWidthProperty); }
            set { SetValue(IcoWidthProperty, value); }
        }

        public static readonly DependencyProperty IcoWidthProperty =
            DependencyProperty.Register("IcoWidth", typeof(double), typeof(ImgButton), new PropertyMetadata(double.NaN));

        public double IcoHeight
        {
            get { return (double)GetValue(IcoHeightProperty); }
            set { SetValue(IcoHeightProperty, value); }
        }

        public static readonly DependencyProperty IcoHeightProperty =
            DependencyProperty.Register("IcoHeight", typeof(double), typeof(ImgButton), new PropertyMetadata(double.NaN));
    }
}
