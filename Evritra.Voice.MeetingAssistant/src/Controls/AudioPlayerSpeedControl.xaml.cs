/*
 * Maps a clicked radio button's text label to a playback speed and stores it in two places: the
 * per-instance PlaySpeed dependency property and a static float. It then raises a static event
 * with the new value, and callers can read either form back through the two getters.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// AudioPlayerSpeedControl.xaml 的交互逻辑
    /// </summary>
    public partial class AudioPlayerSpeedControl : UserControl
    {

        public AudioPlayerSpeedControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PlaySpeedProperty = DependencyProperty.Register("PlaySpeed",
          typeof(Speed),typeof(AudioPlayerSpeedControl), new PropertyMetadata());

        public Speed PlaySpeed
        {
            get { return (Speed)GetValue(PlaySpeedProperty);  }
            set { SetValue(PlaySpeedProperty, value);  }
        }
        /// <summary>
        /// Static, so subscribers hear clicks from every instance of the control.
        /// </summary>
        public static event Action<Speed> SpeedChangeEvent;

        /// <summary>
        /// Shared by all instances: GetSpeed returns the last value picked on any of them, starting
        /// at 1.
        /// </summary>
        private static float _speed = 1f;

        private void Speed_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
           
            if (null != rb)
            {
                string s = rb.Content as string;
                if (null != s)
                {
                    // Labels must match these strings exactly; any other text, or content that is
                    // not a string, falls back to Speed.XX and 1.
                    switch (s)
                    {
                        case "0.5x": { PlaySpeed = Speed.X; _speed = 0.5f; break; }
                        case "0.75x": { PlaySpeed = Speed.Xx; _speed = 0.75f; break; }
                        case "1x": { PlaySpeed = Speed.XX; _speed = 1f; break; }
                        case "1.25x": { PlaySpeed = Speed.XXx; _speed = 1.25f; break; }
                        case "1.5x": { PlaySpeed = Speed.XXX; _speed = 1.5f; break; }
                        case "1.75x": { PlaySpeed = Speed.XXXx; _speed = 1.75f; break; }
                        case "2x": { PlaySpeed = Speed.XXXX; _speed = 2f; break; }
                        default: { PlaySpeed = Speed.XX; _speed = 1f; break; }
                    }
                }
                else
                {
                    PlaySpeed = Speed.XX;
                    _speed = 1f;

                }

                // Raised on every radio button click, even when the speed is unchanged; a sender
                // that is not a RadioButton raises nothing.
                SpeedChangeEvent?.Invoke(PlaySpeed);
            }
        }

        public float GetSpeed()
        {
            return _speed;
        }
        public Speed GetPlaySpeed()
        {
            return PlaySpeed;
        }
    }
}
