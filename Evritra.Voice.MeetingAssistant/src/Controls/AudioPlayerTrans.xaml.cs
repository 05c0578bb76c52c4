/*
 * Plays an audio file inside a WPF control through an NAudio chain: an AudioFileReader feeds a
 * VarispeedProvider, which a WaveOutEvent plays, with a play toggle, a progress slider measured in
 * milliseconds, 15-second skip buttons and a speed popup. LoadAudioPlayer must run first. It sets
 * CanPlay from whether AudioPath exists, opens the chain through PlayerOpen and creates the
 * DispatcherTimer that the seek and tick methods use. While audio plays, each timer tick copies
 * the reader position into PlayProgress, the slider and the elapsed-time text, then pauses at a
 * segment end or stops at the file end. Seeks write the slider value back into the reader, and the
 * Switch methods keep IsPlaying, the PlayTBtn check state and the three events in step.
 */
using Evritra.Voice.Common;
using NAudio.Wave;
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// AudioPlayerTrans.xaml 的交互逻辑
    /// </summary>
    public partial class AudioPlayerTrans : UserControl
    {
        /// <summary>
        /// Tag passed to every Logger call from this control.
        /// </summary>
        private static string ClassName = "AudioPlayerTrans";

        /// <summary>
        /// The reader's CurrentTime is the one playback position that every seek writes and every
        /// tick reads; InitWaveOut disposes and recreates it.
        /// </summary>
        private AudioFileReader _fileReader;
        /// <summary>
        /// Created by the first InitWaveOut and then reused; later rebuilds only call Init again
        /// with a new provider.
        /// </summary>
        private IWavePlayer _waveOut;
        /// <summary>
        /// Sits between the reader and the output so a PlaybackRate change applies without
        /// reopening the file; it is null before the first open and after Reset.
        /// </summary>
        private VarispeedProvider _speedControl;
        /// <summary>
        /// Created only by TimerConfig from LoadAudioPlayer; methods that call _timer.Stop or Start
        /// assume LoadAudioPlayer has already run.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Set by PlayerOpen after the first InitWaveOut and cleared by Reset, so the chain is
        /// built once between resets.
        /// </summary>
        private bool _isOpened; // player is opened or not. 

        /// <summary>
        /// Becomes true when LoadAudioPlayer finds the file, and false again when the file is
        /// missing or InitWaveOut throws; most public actions return early without it.
        /// </summary>
        public bool CanPlay { get; private set; }

        /// <summary>
        /// True only while the output is actually playing, so it is false when paused, stopped or
        /// before any output exists.
        /// </summary>
        public bool CanPause
        {
            get
            {
                return _waveOut != null && _waveOut.PlaybackState == PlaybackState.Playing;
            }
        }

        /// <summary>
        /// PlayProgressChange sets this after a seek; PlayTimer_Tick consumes it by skipping
        /// exactly one display update and clearing it.
        /// </summary>
        private bool _isSkipOnceTick;
        /// <summary>
        /// End position set by PlayDuration; the tick pauses once the reader reaches it and then
        /// clears it. Play clears it, so ordinary playback has no end limit.
        /// </summary>
        private TimeSpan? _playEndTime;
        /// <summary>
        /// Read by CloseSpeedPopupTimer_Tick, which expects a Popup in the timer's Tag.
        /// </summary>
        private DispatcherTimer _closeSpeedPopupTimer;

        /// <summary>
        /// Callers can read it but only this control sets it, from the reader position on ticks and
        /// seeks.
        /// </summary>
        public static readonly DependencyProperty PlayProgressProperty =
            DependencyProperty.Register("PlayProgress", typeof(TimeSpan), typeof(AudioPlayerTrans), new PropertyMetadata(TimeSpan.Zero));

        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(AudioPlayerTrans), new PropertyMetadata(false));

        public static readonly DependencyProperty AudioPathProperty =
            DependencyProperty.Register("AudioPath", typeof(string), typeof(AudioPlayerTrans), new PropertyMetadata(null));

        /// <summary>
        /// Set by callers; its change callback fills AllDurationTBK, and IsPlaytoEnd compares the
        /// reader position against it rather than against the file's TotalTime.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(AudioPlayerTrans), new PropertyMetadata(default(TimeSpan), OnDurationPropertyChanged));

        public static readonly DependencyProperty PlayControlerVisibilityProperty =
            DependencyProperty.Register("PlayControlerVisibility", typeof(Visibility), typeof(AudioPlayerTrans), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Raised on each tick except the tick that reaches the file end, and on every seek made
        /// through PlayProgressChange.
        /// </summary>
        public event EventHandler AudioPlayProgressChanged;
        /// <summary>
        /// Raised by Play, and raised again by PlayDuration and PlayFromPosition after they start
        /// playback.
        /// </summary>
        public event EventHandler AudioPlayStarted;
        /// <summary>
        /// Raised by Pause and Stop only when the output was actually playing at the time.
        /// </summary>
        public event EventHandler AudioPlayEnded;

        public TimeSpan PlayProgress
        {
            get { return (TimeSpan)GetValue(PlayProgressProperty); }
            private set
            {
                SetValue(PlayProgressProperty, value);
            }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            private set
            {
                SetValue(IsPlayingProperty, value);
            }
        }

        public string AudioPath
        {
            get { return (string)GetValue(AudioPathProperty); }
            set
            {

                SetValue(AudioPathProperty, value);
            }
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Starts at Speed.XX, which GetPlaybackRate maps to 1.0.
        /// </summary>
        private Speed _pleySpeed = Speed.XX;

        /// <summary>
        /// Formats the new Duration from its hour, minute and second components, so 1 h 2 min 3.7 s
        /// shows as 01:02:03 and the fraction is dropped.
        /// </summary>
        private static void OnDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = d as AudioPlayerTrans;
            var times = (TimeSpan)e.NewValue;
            panel.AllDurationTBK.Text = times.ToString(@"hh\:mm\:ss");
        }

        public Visibility PlayControlerVisibility
        {
            get { return (Visibility)GetValue(PlayControlerVisibilityProperty); }
            set
            {
                SetValue(PlayControlerVisibilityProperty, value);
            }
        }

        /// <summary>
        /// The setter swaps the button image first, then pushes the matching rate into the provider
        /// when the chain is open, so the speed changes mid-playback.
        /// </summary>
        public Speed PlaySpeed
        {
            get { return _pleySpeed; }
            set
            {
                _pleySpeed = value;
                switch (_pleySpeed)
                {
                    //0.5倍速：img_50PerSpeed.png
                    case Speed.X:
                        SpeedBtn.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_50PerSpeed.png"));
                        break;
                    //0.75倍速：img_75PerSpeed.png
                    case Speed.Xx:
                        SpeedBtn.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_75PerSpeed.png"));
                        break;
                    //1.0倍速：img_100PerSpeed.png
                    case Speed.XX:
                        SpeedBtn.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_100PerSpeed.png"));
                        break;
                    //1.25倍速：img_125PerSpeed.png
                    case Speed.XXx:
                        SpeedBtn.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_125PerSpeed.png"));
                        break;
                    //1.5倍速：img_150PerSpeed.png
                    case Speed.XXX:
                        SpeedBtn.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_150PerSpeed.png"));
                        break;
                    //2.0倍速：img_200PerSpeed.png
                    case Speed.XXXX:
                        SpeedBtn.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_200PerSpeed.png"));
                        break;
                    //default
                    default:
                        SpeedBtn.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_100PerSpeed.png"));
                        break;
                }
                // The provider is null before the chain is opened or after Reset; InitWaveOut
                // reads PlaySpeed through GetPlaybackRate when it builds the next chain.
                if ( _speedControl != null )
                {
                    _speedControl.PlaybackRate = GetPlaybackRate();
                }
            }
        }

        /// <summary>
        /// BackToBeginning replaces this timer each time it runs; this first instance is only ever
        /// stopped.
        /// </summary>
        private System.Timers.Timer _tempTimer = new System.Timers.Timer();

        /// <summary>
        /// Points the slider's DataContext at this control so any bindings on the slider resolve
        /// against its properties.
        /// </summary>
        public AudioPlayerTrans()
        {
             InitializeComponent();
            PlayProgressSlider.DataContext = this;
        }

        /// <summary>
        /// AudioPath must be set before this runs. CanPlay is set before PlayerOpen because
        /// PlayerOpen returns early without it. The chain is opened before DurationTextLoad because
        /// that method reads the reader's TotalTime. If InitWaveOut throws, CanPlay turns false,
        /// DurationTextLoad returns early and only the timer is still created.
        /// </summary>
        public void LoadAudioPlayer()
        {
            var isAudioExisting = File.Exists(AudioPath);
            if ( isAudioExisting )
            {
                CanPlay = true;
                this.IsEnabled = true;
                PlayerOpen();
                DurationTextLoad();
                TimerConfig();
            }
            else
            {
                CanPlay = false;
                this.IsEnabled = false;
            }
        }

        public void PlayAudio()
        {
            if ( CanPlay )
            {
                Play();
            }
        }

        /// <summary>
        /// Plays a segment. The seek comes before SwitchPlayStatus, and _playEndTime is assigned
        /// after it because Play clears the end time. For example, start 10 s and end 15 s plays
        /// from 10 s until a tick sees the reader at or past 15 s and pauses.
        /// </summary>
        public void PlayDuration(TimeSpan? start, TimeSpan? end)
        {
            if ( !CanPlay || start == null || end == null )
            {
                return;
            }
            PlayerOpen();
            _fileReader.CurrentTime = start.Value;
            SwitchPlayStatus();
            _playEndTime = end.Value;
            StartTimer(1);
            AudioPlayStarted?.Invoke(this, null);
        }

        /// <summary>
        /// Unlike PlayDuration, this seeks after playback has started and sets no end limit.
        /// </summary>
        public void PlayFromPosition(TimeSpan? start)
        {
            if ( !CanPlay || start == null )
            {
                return;
            }
            PlayerOpen();
            SwitchPlayStatus();
            _fileReader.CurrentTime = start.Value;
            AudioPlayStarted?.Invoke(this, null);
        }

        /// <summary>
        /// Pauses the output only. It leaves the timer running, leaves IsPlaying and PlayTBtn
        /// unchanged and raises no AudioPlayEnded, unlike SwitchPauseStatus.
        /// </summary>
        public void PauseAudio()
        {
            if ( CanPause )
            {
                _waveOut.Pause();
            }
        }

        /// <summary>
        /// Stop() stops the timer and raises AudioPlayEnded only while the output is playing. The
        /// direct _waveOut.Stop() that follows also runs when the output is paused.
        /// </summary>
        public void StopAudio()
        {
            if ( CanPlay )
            {
                Stop();
                _waveOut.Stop();
            }
        }

        /// <summary>
        /// Runs on the application dispatcher, so it can be called from any thread. It disposes the
        /// reader and the provider but keeps the output device. Clearing _isOpened makes the next
        /// PlayerOpen rebuild the chain, and zeroing the slider makes that rebuild start at 0.
        /// </summary>
        public void Reset()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _timer?.Stop();
                PlayTBtn.IsChecked = false;
                StopAudio();
                if ( _fileReader != null )
                {
                    _fileReader.Dispose();
                    _fileReader = null;
                }
                if ( _speedControl != null )
                {
                    _speedControl.Dispose();
                    _speedControl = null;
                }
                UsedDurationTBK.Text = TimeSpan.Zero.ToString(@"hh\:mm\:ss");
                PlayProgressSlider.Value = 0;
                IsPlaying = false;
                _isOpened = false;
            });

        }

        /// <summary>
        /// Rebuilds the chain from AudioPath, positions the new reader at the slider value, wraps
        /// it at the current rate and initialises the output with it. On failure it disables the
        /// control and clears CanPlay, so later Play and PlayerOpen calls do nothing.
        /// </summary>
        private void InitWaveOut()
        {
            // dispose first 
            if ( _fileReader != null )
            {
                _fileReader.Dispose();
                _fileReader = null;
                _speedControl.Dispose();
                _speedControl = null;
            }
            // A single output device serves every rebuild; only the source it plays changes.
            if ( _waveOut == null )
            {
                _waveOut = new WaveOutEvent();
            }
            try
            {
                _fileReader = new AudioFileReader(AudioPath);
                // Slider values are milliseconds, so a slider value of 90500 starts the reader at
                // 1:30.5.
                _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
                _speedControl = new VarispeedProvider(_fileReader, 100, new SoundTouchProfile(true, false));
                _speedControl.PlaybackRate = GetPlaybackRate();
                _waveOut.Init(_speedControl);
            }
            catch ( Exception ex )
            {
                CanPlay = false;
                IsEnabled = false;
                Logger.Instance.Error(ClassName, "InitWaveOut", $"init wave file failed {ex}");
            }
        }

        /// <summary>
        /// Maps the radio button's text to a speed. Unknown text or non-string content falls back
        /// to Speed.XX (1x), and the popup closes even when the sender is not a RadioButton.
        /// </summary>
        private void Speed_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as RadioButton;
            if ( btn != null )
            {
                var content = btn.Content as string;
                if ( content != null )
                {
                    switch ( content )
                    {
                        //0.5倍速：img_50PerSpeed.png
                        case "0.5x":
                            PlaySpeed = Speed.X;
                            break;
                        //0.75倍速：img_75PerSpeed.png
                        case "0.75x":
                            PlaySpeed = Speed.Xx;
                            break;
                        //1.0倍速：img_100PerSpeed.png
                        case "1x":
                            PlaySpeed = Speed.XX;
                            break;
                        //1.25倍速：img_125PerSpeed.png
                        case "1.25x":
                            PlaySpeed = Speed.XXx;
                            break;
                        //1.5倍速：img_150PerSpeed.png
                        case "1.5x":
                            PlaySpeed = Speed.XXX;
                            break;
                        //1.75倍速
                        case "1.75x":
                            PlaySpeed = Speed.XXXx;
                            break;
                        //2.0倍速：img_200PerSpeed.png
                        case "2x":
                            PlaySpeed = Speed.XXXX;
                            break;
                        //default
                        default:
                            PlaySpeed = Speed.XX;
                            break;

                    }
                }
                else
                {
                    PlaySpeed = Speed.XX;
                }
            }

           
            TransSpeedPopup.IsOpen = false;
        }

        /// <summary>
        /// 获取倍速播放速度
        /// </summary>
        /// <returns></returns>
        private float GetPlaybackRate()
        {
            // Each Speed value maps to a fixed multiplier for the provider, for example Speed.XXX
            // to 1.5; any value not listed plays at 1.0.
            float playbackRate = 1.0f;
            switch ( PlaySpeed )
            {
                //0.5倍速：
                case Speed.X:
                    playbackRate = 0.5f;
                    break;
                //0.75倍速：
                case Speed.Xx:
                    playbackRate = 0.75f;
                    break;
                //1.0倍速：
                case Speed.XX:
                    playbackRate = 1.0f;
                    break;
                //1.25倍速：
                case Speed.XXx:
                    playbackRate = 1.25f;
                    break;
                //1.5倍速：
                case Speed.XXX:
                    playbackRate = 1.5f;
                    break;
                //1.75倍速
                case Speed.XXXx:
                    playbackRate = 1.75f;
                    break;
                //2.0倍速：
                case Speed.XXXX:
                    playbackRate = 2.0f;
                    break;
                //default
                default:
                    playbackRate = 1.0f;
                    break;
            }

            return playbackRate;
        }

        /// <summary>
        /// Toggles between play and pause, except when the slider sits at the file's end.
        /// </summary>
        private void PlayTBtn_Click(object sender, RoutedEventArgs e)
        {
            if ( !CanPlay )
            {
                return;
            }
            PlayerOpen();
            // When the slider equals the total length in milliseconds, the click only rewinds the
            // display and the reader to 0 and does not start playback.
            if ( PlayProgressSlider.Value == _fileReader.TotalTime.TotalMilliseconds )
            {
                PlayProgressSlider.Value = 0;
                _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
                PlayProgress = _fileReader.CurrentTime;
                var usedDuration = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
                UsedDurationTBK.Text = TimeSpan.FromSeconds(usedDuration).ToString(@"hh\:mm\:ss");
                return;
            }

            if ( IsPlaying )
            {
                SwitchPauseStatus();
                return;
            }
            SwitchPlayStatus();
        }

        /// <summary>
        /// Sets the slider maximum to the total length in whole milliseconds, for example 65432.6
        /// ms becomes 65433, which is why every slider value is read as milliseconds.
        /// </summary>
        private void DurationTextLoad()
        {
            if ( !CanPlay )
            {
                return;
            }

            System.Windows.Duration mediaDuration = _fileReader.TotalTime;
            if ( mediaDuration.HasTimeSpan )
            {
                
                PlayProgressSlider.Maximum = Math.Round(mediaDuration.TimeSpan.TotalMilliseconds, 0);
                AllDurationTBK.Text = mediaDuration.TimeSpan.ToString(@"hh\:mm\:ss");
                UsedDurationTBK.Text = "00:00:00";
            }
        }

        /// <summary>
        /// Stops the timer so ticks do not move the thumb while the user drags it; CanPlay alone is
        /// enough to satisfy the condition.
        /// </summary>
        private void PlayProgressSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if ( IsPlaying || CanPlay )
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Commits the dropped thumb position to the reader.
        /// </summary>
        private void PlayProgressSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            PlayProgressChange();
        }

        /// <summary>
        /// change progress when click progress directly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayProgressSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs in the preview phase, so the value is set before the slider handles the click.
            // A click at 150 px on a 300 px slider with a range of 120000 gives 60000 ms, one
            // minute.
            if ( IsPlaying || CanPlay )
            {
                _timer.Stop();
                double value = (e.GetPosition(PlayProgressSlider).X / PlayProgressSlider.ActualWidth) * (PlayProgressSlider.Maximum - PlayProgressSlider.Minimum);
                PlayProgressSlider.Value = value;
            }
        }

        /// <summary>
        /// Commits the clicked position to the reader.
        /// </summary>
        private void PlayProgressSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PlayProgressChange();
        }

        /// <summary>
        /// Requests a 1 ms interval. DispatcherTimer ticks on the UI thread, so the tick handler
        /// updates the controls directly.
        /// </summary>
        private void TimerConfig()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1);
            _timer.Tick += PlayTimer_Tick;
        }

        private void StartTimer(double interval)
        {
            _timer.Interval = TimeSpan.FromMilliseconds(interval);
            _timer.Start();
        }

        /// <summary>
        /// Each tick mirrors the reader position into PlayProgress, the slider (rounded to
        /// milliseconds) and the elapsed text (floored to seconds), and only then checks the two
        /// end conditions.
        /// </summary>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            Logger.Instance.Debug(ClassName, "PlayTimer_Tick", "Timer tick begin");
            if ( _isSkipOnceTick )
            {
                _isSkipOnceTick = false;
                return;
            }
            PlayProgress = _fileReader.CurrentTime;
            PlayProgressSlider.Value = Math.Round(_fileReader.CurrentTime.TotalMilliseconds, 0);
            var usedDuration = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
            UsedDurationTBK.Text = TimeSpan.FromSeconds(usedDuration).ToString(@"hh\:mm\:ss");
            bool isFire = true;
            // For example, with an end time of 15 s, a reader at 15.02 s pauses playback; clearing
            // the end time first means later ticks do not pause again.
            if ( _playEndTime.HasValue && _fileReader.CurrentTime >= _playEndTime.Value )
            {
                _playEndTime = null;
                SwitchPauseStatus();
            }
            // At the file end the tick stops playback, stops any pending rewind timer and
            // schedules a new one. It also suppresses the progress event for this tick.
            if ( _fileReader.CurrentTime >= _fileReader.TotalTime )
            {
                isFire = false;
                SwitchStopStatus();
                _tempTimer.Stop();
                BackToBeginning();
            }

            if(isFire)
                AudioPlayProgressChanged?.Invoke(this, null);
            Logger.Instance.Debug(ClassName, "PlayTimer_Tick", "Timer tick end");
        }

        /// <summary>
        /// Commits the slider value to the reader. Stop leaves IsPlaying unchanged, so the second
        /// IsPlaying check restarts playback at the new position; Play starts the timer itself, and
        /// the extra Start only keeps it running.
        /// </summary>
        private void PlayProgressChange()
        {
            PlayerOpen();
            if ( IsPlaying )
            {
                Stop();
            }
            _isSkipOnceTick = true;
            _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
            PlayProgress = _fileReader.CurrentTime;
            var usedDuration = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
            UsedDurationTBK.Text = TimeSpan.FromSeconds(usedDuration).ToString(@"hh\:mm\:ss");
            AudioPlayProgressChanged?.Invoke(this, null);
            if ( IsPlaying )
            {
                Play();
                _timer.Start();
            }
        }

        /// <summary>
        /// Has three cases. Before Duration, it resumes the output. At or past Duration, a paused
        /// output resumes. Any other state rebuilds the chain through Playback from the slider
        /// position. With Duration left at zero, every position counts as at or past the end.
        /// </summary>
        private void Play()
        {
            if ( !CanPlay )
            {
                return;
            }
            PlayerOpen();
            _playEndTime = null;
            if ( !IsPlaytoEnd() )
            {
                _waveOut.Play();
            }
            else if ( _waveOut.PlaybackState == PlaybackState.Paused )
            {
                _waveOut.Play();
            }
            else
            {
                Playback();
            }
            StartTimer(1);
            AudioPlayStarted?.Invoke(this, null);
        }

        /// <summary>
        /// Acts only while playing, and stops the timer so the display freezes at the paused
        /// position.
        /// </summary>
        private void Pause()
        {
            if ( _waveOut != null && _waveOut.PlaybackState == PlaybackState.Playing )
            {
                _waveOut.Pause();
                _timer.Stop();
                AudioPlayEnded?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Guarded by CanPause, so stopping a paused output does nothing here.
        /// </summary>
        private void Stop()
        {
            if ( CanPause )
            {
                _waveOut.Stop();
                _timer.Stop();
                AudioPlayEnded?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Stops the output and rebuilds the chain; the new reader starts at the slider value, so
        /// playback resumes from there.
        /// </summary>
        private void Playback()
        {
            if ( CanPlay )
            {
                _waveOut.Stop();
                InitWaveOut();
                _waveOut.Play();
            }
        }

        /// <summary>
        /// Compares the reader against the Duration property that callers set, not against the
        /// file's TotalTime.
        /// </summary>
        private bool IsPlaytoEnd()
        {
            return _fileReader.CurrentTime >= Duration;
        }

        /// <summary>
        /// Builds the chain at most once until Reset clears _isOpened. It sets _isOpened even when
        /// InitWaveOut fails, but that failure has already cleared CanPlay.
        /// </summary>
        private void PlayerOpen()
        {
            if ( !CanPlay )
            {
                return;
            }
            if ( !_isOpened )
            {
                InitWaveOut();
                _isOpened = true;
            }
        }

        /// <summary>
        /// Each Switch method pairs one engine action with the IsPlaying flag and the PlayTBtn
        /// check state.
        /// </summary>
        public void SwitchPlayStatus()
        {
            Play();
            IsPlaying = true;
            PlayTBtn.IsChecked = true;
        }

        public void SwitchPauseStatus()
        {
            Pause();
            IsPlaying = false;
            PlayTBtn.IsChecked = false;
        }

        public void SwitchStopStatus()
        {
            Stop();
            IsPlaying = false;
            PlayTBtn.IsChecked = false;
        }


        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// A null position is treated as zero. The method does nothing until a reader exists, and
        /// the seek is finished by PlayProgressChange from the slider value.
        /// </summary>
        public void SwitchToPosition(TimeSpan? pos)
        {
            if ( _fileReader != null )
            {
                PlayProgressSlider.Value = pos.GetValueOrDefault().TotalMilliseconds;
                _fileReader.CurrentTime = pos.GetValueOrDefault();
                PlayProgressChange();
            }
        }

        /// <summary>
        /// 快退15s键的处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            // Moves back 15 s. Above 15 s it subtracts 15000 ms from the slider, so 42 s becomes
            // 27 s; at 15 s or less it goes to 0 and restarts the timer afterwards.
            PlayerOpen();
            if ( _fileReader.CurrentTime.TotalSeconds > 15 )
            {
                PlayProgressSlider.Value = PlayProgressSlider.Value - 15000;
                PlayProgressChange();
            }
            else
            {
                _timer.Stop();
                PlayProgressSlider.Value = 0;
                PlayProgressChange();
                _timer.Start();
            }
        }

        /// <summary>
        /// 快进15s键的处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FastBtn_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward 15 s, committed through PlayProgressChange at the end. With a 60 s
            // file, 40 s moves to 55 s, while 50 s would pass the end, so it jumps to the end,
            // stops and schedules the rewind.
            PlayerOpen();
            //过15秒之后大于总时间
            if ( (_fileReader.CurrentTime.TotalSeconds + 15) > _fileReader.TotalTime.TotalSeconds )
            {
                //当前播放进度
                PlayProgressSlider.Value = _fileReader.TotalTime.TotalMilliseconds;
                _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
                SwitchStopStatus();
                _tempTimer.Stop();
                BackToBeginning();
            }
            else
            {
                PlayProgressSlider.Value = PlayProgressSlider.Value + 15000;
                _fileReader.CurrentTime = _fileReader.CurrentTime + TimeSpan.FromSeconds(15);
            }

            PlayProgressChange();

        }

        /// <summary>
        /// 快进15s后到最后触发的函数
       /// 播放进度显示为播放开始位置，暂停按钮显示为暂停状态；
        /// </summary>
        private void BackToBeginning()
        {
            // Runs once, about 500 ms later. System.Timers.Timer raises Elapsed on a pool thread,
            // so the slider, reader and text updates go through Dispatcher.Invoke; the timer stops
            // and disposes itself first.
            try
            {
                _tempTimer = new System.Timers.Timer();
                _tempTimer.Interval = 500;
                _tempTimer.Elapsed += (sender, e) =>
                {
                    _tempTimer.Stop();
                    _tempTimer.Enabled = false;
                    _tempTimer.Dispose();
                    this.Dispatcher.Invoke(() =>
                   {
                       PlayProgressSlider.Value = 0;
                       _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
                       PlayProgress = _fileReader.CurrentTime;
                       var usedDuration = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
                       UsedDurationTBK.Text = TimeSpan.FromSeconds(usedDuration).ToString(@"hh\:mm\:ss");
                   });
                };
                _tempTimer.Enabled = true;
                _tempTimer.Start();
            }
            catch ( Exception exByTemp )
            {
                Logger.Instance.Debug(ClassName, $"{exByTemp.ToString()}");
            }
        }

        /// <summary>
        /// speed function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SpeedBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the speed popup when it is closed and closes it when it is open.
            if ( TransSpeedPopup.IsOpen )
            {
                TransSpeedPopup.IsOpen = false;
                return;
            }
            TransSpeedPopup.IsOpen = true;

        }

        /// <summary>
        /// Closes the Popup stored in the timer's Tag and stops the timer; without a Popup in the
        /// Tag it returns and the timer keeps running.
        /// </summary>
        private void CloseSpeedPopupTimer_Tick(object sender, EventArgs e)
        {
            var timer = _closeSpeedPopupTimer.Tag as Popup;
            if ( timer == null )
            {
                return;
            }
            timer.IsOpen = false;
            _closeSpeedPopupTimer.Stop();
        }

        private void SpeedPopup_Closed(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Ignores values above 2 and assigns the rest straight to the provider, so 2 gives 2.0. It
        /// needs an open chain and leaves PlaySpeed unchanged, so the button image and any later
        /// rebuild still use PlaySpeed's rate.
        /// </summary>
        public void SetSpeed(int speedRate)
        {
            if ( speedRate > 2 )
            {
                return;
            }
            _speedControl.PlaybackRate = speedRate * 1f;
        }
    }
}
