/*
 * Plays a frame-by-frame image animation. A resource holding an ArrayList of brushes is looked up,
 * and a Storyboard animates the integer CurrentFrame dependency property from 0 to the last index
 * over a set duration. Each change of CurrentFrame calls UpdateFrame, which paints the matching
 * brush onto rectRoot. Callers either pass the resource, seconds and repeat in one call, or set
 * FrameResource and AnimationDuration first and then call Play(bool). PlayCompleted relays the
 * storyboard's Completed event.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Evritra.Voice.Common;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// AnimationSequencePlayer.xaml 的交互逻辑
    /// </summary>
    public partial class AnimationSequencePlayer : UserControl
    {
        private string _frameResource;
        /// <summary>
        /// Starts empty, so Play(bool) does nothing until a frame list has been loaded.
        /// </summary>
        private ArrayList _frameList = new ArrayList();
        private Duration _animationDuration = new Duration(TimeSpan.FromMilliseconds(500));
        /// <summary>
        /// Reused by every Play call. Its children are replaced each time, and its Completed
        /// handler is attached once in the constructor.
        /// </summary>
        private readonly Storyboard _storyboard = new Storyboard();

        public event Action PlayCompleted;

        public static DependencyProperty CurrentFrameProperty =
            DependencyProperty.Register(
                "CurrentFrame",
                typeof(int),
                typeof(AnimationSequencePlayer),
                new PropertyMetadata(
                    0,
                    CurrentFrameChanged));

        private static void CurrentFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d is AnimationSequencePlayer) && e.NewValue is int)
            {
                (d as AnimationSequencePlayer).UpdateFrame((int)e.NewValue);
            }
        }

        public string FrameResource
        {
            get
            {
                return _frameResource;
            }

            set
            {
                // Looked up through the main window's resources, not this control's. A key that is
                // missing or not an ArrayList leaves both the old name and the old frames in
                // place, with no error.
                var frameList = Application.Current.MainWindow.TryFindResource(value) as ArrayList;
                if (frameList == null)
                {
                    return;
                }

                _frameResource = value;
                _frameList = frameList;
            }
        }

        public Duration AnimationDuration
        {
            get
            {
                return _animationDuration;
            }

            set
            {
                _animationDuration = value;
            }
        }

        public AnimationSequencePlayer()
        {
            InitializeComponent();
            _storyboard.Completed += (object sender, EventArgs e) =>
            {
                PlayCompleted?.Invoke();
            };
        }

        public void Play(string resource, double seconds = 0.5, bool repeat = false)
        {
            Logger.Instance.Error("AnimationSequencePlayer","Play public", "Begin");
            try
            {
                FrameResource = resource;
                // With the default 0.5 seconds this gives 500 ms, the same as the field's initial
                // value.
                AnimationDuration = new Duration(TimeSpan.FromSeconds(seconds));
                Play(repeat);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("AnimationSequencePlayer","Play public", "Failed for {0}", ex.Message);
            }

            Logger.Instance.Error("AnimationSequencePlayer","Play public", "End");
        }

        public void Play(bool repeat = false)
        {
            Logger.Instance.Error("AnimationSequencePlayer","Play", "Begin");
            try
            {
                // An empty list returns before the storyboard starts, so PlayCompleted is not
                // raised for it.
                if (_frameList.Count == 0)
                {
                    return;
                }

                _storyboard.Duration = _animationDuration;
                // HoldEnd keeps the last frame index applied after a single run ends.
                _storyboard.FillBehavior = FillBehavior.HoldEnd;

                var sa = new Int32Animation();
                sa.Duration = _animationDuration;
                sa.From = 0;
                // For 10 frames the animation runs from 0 to 9 across the duration, and each
                // intermediate integer reaches CurrentFrameChanged.
                sa.To = _frameList.Count - 1;
                Storyboard.SetTarget(sa, this);
                Storyboard.SetTargetProperty(sa, new PropertyPath(CurrentFrameProperty));
                // Clearing first keeps repeated Play calls from stacking animations on the same
                // property.
                _storyboard.Children.Clear();
                _storyboard.Children.Add(sa);

                if (repeat)
                {
                    sa.RepeatBehavior = RepeatBehavior.Forever;
                    // While it repeats forever, Completed is not raised, and so neither is
                    // PlayCompleted.
                    _storyboard.RepeatBehavior = RepeatBehavior.Forever;
                }
                else
                {
                    _storyboard.RepeatBehavior = new RepeatBehavior(1.0);
                }

                _storyboard.Begin();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("AnimationSequencePlayer","Play", "Failed for {0}", ex.Message);
            }

            Logger.Instance.Error("AnimationSequencePlayer","Play", "End");
        }


        private void UpdateFrame(int frameIndex)
        {
            // A null list makes the lifted comparison false, so the fill stays as it is. An item
            // that is not an ImageBrush sets the fill to null.
            if (frameIndex < _frameList?.Count)
            {
                rectRoot.Fill = _frameList[frameIndex] as ImageBrush;
            }
        }

        public void Stop()
        {
            _storyboard.Stop();
        }
    }
}
