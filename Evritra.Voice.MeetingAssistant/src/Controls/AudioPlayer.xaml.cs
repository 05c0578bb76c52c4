/*
 * Wraps NAudio playback of one audio file in a WPF control with a play toggle, a progress slider,
 * elapsed and total time text, and a speed popup. LoadAudioPlayer must run after AudioPath is set.
 * It opens an AudioFileReader that feeds a VarispeedProvider into a reused WaveOutEvent, shows the
 * length, and creates the DispatcherTimer that later play calls start. While playing, that timer
 * copies the reader's position into PlayProgress, the slider and the elapsed text, pausing at an
 * optional end time and stopping at end of file. Slider drags, clicks and the 15-second jump
 * buttons move the reader through PlayProgressChange, and a short pool-thread timer rewinds to
 * zero after the end.
 */
using System;
using System.Windows;
using NAudio;
using NAudio.Wave;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.IO;
using Evritra.Voice.Common;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// AudioPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class AudioPlayer
    {
        private static string ClassName = "AudioPlayer";
        /// <summary>
        /// Gives the UI its position and length. InitWaveOut recreates it and Reset releases it, so
        /// any handler that reads it depends on PlayerOpen having run first.
        /// </summary>
        private AudioFileReader _fileReader;
        /// <summary>
        /// InitWaveOut creates this once and keeps it across reloads; only its input is replaced.
        /// </summary>
        private IWavePlayer _waveOut;
        /// <summary>
        /// Rate-changing stage between the reader and the output device; the PlaySpeed setter, the
        /// speed event and SetSpeed all write its PlaybackRate.
        /// </summary>
        private VarispeedProvider _speedControl;
        private System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// Set once PlayerOpen has built the pipeline, so later calls reuse it; Reset clears it, so
        /// the next open rebuilds from AudioPath.
        /// </summary>
        private bool _isOpened = false;
        /// <summary>
        /// LoadAudioPlayer sets this from whether AudioPath exists, and InitWaveOut clears it again
        /// if opening fails; each play path checks it first.
        /// </summary>
        public bool CanPlay { get; private set; }
        /// <summary>
        /// True only while the output device reports Playing, so pausing or stopping an idle or
        /// paused player does nothing.
        /// </summary>
        public bool CanPause
        {
            get
            {
                return _waveOut != null && _waveOut.PlaybackState == PlaybackState.Playing;
            }
        }
        /// <summary>
        /// Set after a seek so that the next timer tick returns early and does not overwrite the
        /// slider value the user just chose.
        /// </summary>
        private bool _isSkipOnceTick = false;
        /// <summary>
        /// Optional stop point set by PlayDuration; the tick pauses once the reader reaches it, and
        /// Play clears it.
        /// </summary>
        private TimeSpan? _playEndTime;
        /// <summary>
        /// Holds in its Tag the popup that CloseSpeedPopupTimer_Tick closes.
        /// </summary>
        private DispatcherTimer _closeSpeedPopupTimer;
        /// <summary>
        /// Raised on each timer tick and after each seek, except on the tick that reaches end of
        /// file.
        /// </summary>
        public event EventHandler AudioPlayProgressChanged;
        /// <summary>
        /// Raised by Play. PlayDuration and PlayFromPosition raise it again after their own Play
        /// call, so a listener can see it twice for one start.
        /// </summary>
        public event EventHandler AudioPlayStarted;
        /// <summary>
        /// Raised by Pause and Stop, and only when the device was actually playing.
        /// </summary>
        public event EventHandler AudioPlayEnded;
        private Speed _pleySpeed;
        /// <summary>
        /// Setting it closes the popup and writes the matching label on SpeedBtn for each of the
        /// seven cases; any other value keeps the old label. Once the pipeline exists, it also
        /// applies the rate from GetPlaybackRate; before loading, only the label changes.
        /// </summary>
        public Speed PlaySpeed
        {
            get
            {
                return _pleySpeed;
            }
            set
            {
                _pleySpeed = value;
                SpeedPopup.IsOpen = false;
                switch (_pleySpeed)
                {
                    case Speed.X:
                        SpeedBtn.Content = "0.5x";
                        break;
                    case Speed.Xx:
                        SpeedBtn.Content = "0.75x";
                        break;
                    case Speed.XX:
                        SpeedBtn.Content ="1x";
                        break;
                    case Speed.XXx:
                        SpeedBtn.Content = "1.25x";
                        break;
                    case Speed.XXX:
                        SpeedBtn.Content = "1.5x";
                        break;
                    case Speed.XXXx:
                        SpeedBtn.Content = "1.75x";
                        break;
                    case Speed.XXXX:
                        SpeedBtn.Content = "2x";
                        break;
                    default:
                        break;
                }

                if (_speedControl != null)
                {
                    _speedControl.PlaybackRate = GetPlaybackRate();
                }
            }
        }

        #region Dependency Properties
        /// <summary>
        /// Current reader position, updated by timer ticks, seeks and the rewind after the end;
        /// outside code can read it but not set it.
        /// </summary>
        public static readonly DependencyProperty PlayProgressProperty =
            DependencyProperty.Register("PlayProgress", typeof(TimeSpan), typeof(AudioPlayer),
            new PropertyMetadata(TimeSpan.Zero));
        public TimeSpan PlayProgress
        {
            get => (TimeSpan)GetValue(PlayProgressProperty);
            private set => SetValue(PlayProgressProperty, value);
        }

        /// <summary>
        /// Tracks the toggle rather than the device. The Switch methods and Reset set it, and
        /// PlayTBtn_Click and PlayProgressChange read it to decide between pause and play, or
        /// whether to restart after a seek.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(AudioPlayer),
            new PropertyMetadata(false));

        public bool IsPlaying
        {
            get => (bool)GetValue(IsPlayingProperty);
            private set => SetValue(IsPlayingProperty, value);
        }

        /// <summary>
        /// Read by LoadAudioPlayer and on each InitWaveOut, so a new path takes effect only when
        /// the pipeline is rebuilt, after Reset or on a replay from the end.
        /// </summary>
        public static readonly DependencyProperty AudioPathProperty =
            DependencyProperty.Register("AudioPath", typeof(string), typeof(AudioPlayer),
            new PropertyMetadata(null));

        public string AudioPath
        {
            get => (string)GetValue(AudioPathProperty);
            set => SetValue(AudioPathProperty, value);
        }


        /// <summary>
        /// Supplied from outside. It drives only the total text and the end check in IsPlaytoEnd;
        /// the slider range comes from the reader's own TotalTime.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(AudioPlayer),
            new PropertyMetadata(default(TimeSpan), OnDurationPropertyChanged));

        public TimeSpan Duration
        {
            get => (TimeSpan)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        /// <summary>
        /// Shows the new length as hh:mm:ss, e.g. 3725 s gives 01:02:05. DurationTextLoad writes
        /// the same text block from the file's length.
        /// </summary>
        private static void OnDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AudioPlayer self = d as AudioPlayer;
            TimeSpan newTimeSpan = (TimeSpan)e.NewValue;
            self.AllDurationTBK.Text = newTimeSpan.ToString(@"hh\:mm\:ss");
        }

        public static readonly DependencyProperty PlayControlerVisibilityProperty =
           DependencyProperty.Register("PlayControlerVisibility", typeof(Visibility), typeof(AudioPlayer),
           new PropertyMetadata(Visibility.Visible));

        public Visibility PlayControlerVisibility
        {
            get => (Visibility)GetValue(PlayControlerVisibilityProperty);
            set => SetValue(PlayControlerVisibilityProperty, value);
        }

        #endregion



        public AudioPlayer()
        {
            InitializeComponent();
            // Makes this control the binding source for the slider and the speed selector.
            PlayProgressSlider.DataContext = this;
            SpeedRadioControl.DataContext = this;
            // Removing before adding keeps exactly one subscription. The Loaded handler repeats
            // this because Unloaded detaches it and the control can be loaded again.
            AudioPlayerSpeedControl.SpeedChangeEvent-= AudioPlayerSpeedControl_SpeedChangeEvent;
            AudioPlayerSpeedControl.SpeedChangeEvent += AudioPlayerSpeedControl_SpeedChangeEvent;
            Loaded += (s, e) =>
            {
                AudioPlayerSpeedControl.SpeedChangeEvent -= AudioPlayerSpeedControl_SpeedChangeEvent;
                AudioPlayerSpeedControl.SpeedChangeEvent += AudioPlayerSpeedControl_SpeedChangeEvent;
            };
            Unloaded += (s, e) => AudioPlayerSpeedControl.SpeedChangeEvent -= AudioPlayerSpeedControl_SpeedChangeEvent;
        }

        /// <summary>
        /// The order matters: PlayerOpen needs CanPlay set, DurationTextLoad reads the reader
        /// PlayerOpen creates, and TimerConfig makes the timer that Play starts. If the file is
        /// missing, the whole control is disabled instead.
        /// </summary>
        public void LoadAudioPlayer()
        {
            if (File.Exists(AudioPath))
            {
                CanPlay = true;
                IsEnabled = true;
                PlayerOpen();
                DurationTextLoad();
                TimerConfig();
            }
            else
            {
                CanPlay = false;
                IsEnabled = false;
            }
        }

        public void PlayAudio()
        {
            if (CanPlay)
            {
                Play();
            }
        }

        /// <summary>
        /// 从start时间开始播放
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void PlayDuration(TimeSpan? start, TimeSpan? end)
        {
            // Both bounds are required; if either is null the call does nothing.
            if (!CanPlay || !start.HasValue || !end.HasValue) return;
            PlayerOpen();
            // Seeking before starting makes playback begin at start rather than at the slider
            // position.
            _fileReader.CurrentTime = start.Value;
            SwitchPlayStatus();
            // Stored after SwitchPlayStatus because Play resets _playEndTime to null. The tick
            // then pauses once CurrentTime reaches end, e.g. start 00:01:00 and end 00:01:30 plays
            // about 30 s at 1x.
            _playEndTime = end.Value;
            StartTimer(1);
            AudioPlayStarted?.Invoke(this, null);
        }
        /// <summary>
        /// 从某个指定的Position播放
        /// </summary>
        /// <param name="start"></param>
        public void PlayFromPosition(TimeSpan? start)
        {
            if (!CanPlay || !start.HasValue) return;
            PlayerOpen();
            SwitchPlayStatus();
            // Moves the reader to start; the next tick copies that position to the slider and
            // text.
            _fileReader.CurrentTime = start.Value;
            AudioPlayStarted?.Invoke(this, null);
        }

        /// <summary>
        /// Pauses the device only. Unlike SwitchPauseStatus, it leaves the timer ticking and leaves
        /// IsPlaying and the toggle unchanged.
        /// </summary>
        public void PauseAudio()
        {
            if (CanPause)
            {
                _waveOut.Pause();
            }
        }

        /// <summary>
        /// Stop raises AudioPlayEnded and halts the timer only if the device was playing; the
        /// device is then stopped again either way.
        /// </summary>
        public void StopAudio()
        {
            if (CanPlay)
            {
                Stop();
                _waveOut.Stop();
            }
        }

        public void Reset()
        {

            // Runs synchronously on the application's UI thread. Afterwards the next open rebuilds
            // the reader from AudioPath at slider position 0, which is set here.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _timer?.Stop();
                PlayTBtn.IsChecked = false;
                StopAudio();
                if (_fileReader != null)
                {
                    _fileReader.Dispose();
                    _fileReader = null;
                }
                if (_speedControl != null)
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
        /// Rebuilds the reader and speed stage at the current slider position and attaches them to
        /// the single output device, keeping the selected speed. A failure to open or init is
        /// logged and disables the control rather than throwing.
        /// </summary>
        private void InitWaveOut()
        {
            // The reader and speed stage are created together, so a live reader means there is an
            // old pair to release first.
            if (_fileReader != null)
            {
                _fileReader.Dispose();
                _fileReader = null;
                _speedControl.Dispose();
                _speedControl = null;
            }
            if (_waveOut == null)
            {
                _waveOut = new WaveOutEvent();
            }
            try
            {
                _fileReader = new AudioFileReader(AudioPath);
                // The slider value is in milliseconds, so 15000 opens the file at 00:00:15.
                _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
                _speedControl = new VarispeedProvider(_fileReader, 100, new SoundTouchProfile(true, false));
                _speedControl.PlaybackRate = SpeedRadioControl.GetSpeed();
                _waveOut.Init(_speedControl);
            }
            catch(Exception ex)
            {
             
                    CanPlay = false;
                    IsEnabled = false;
                    Logger.Instance.Error(ClassName, "InitWaveOut", $"init wave file failed {ex}");

            }
        }

        /// <summary>
        /// Takes the rate from SpeedRadioControl rather than from PlaySpeed. Before the pipeline
        /// exists the change waits for InitWaveOut, which reads the same control.
        /// </summary>
        private void AudioPlayerSpeedControl_SpeedChangeEvent(Speed obj)
        {
            if (_speedControl != null)
            {
                _speedControl.PlaybackRate = SpeedRadioControl.GetSpeed();
            }
        }

        /// <summary>
        /// Maps PlaySpeed to a rate: the seven cases give 0.5 to 2 in steps of 0.25, and any other
        /// value gives 1.
        /// </summary>
        private float GetPlaybackRate()
        {

            float result = 1;
            switch (PlaySpeed)
            {
                case Speed.X:
                    result = 0.5f;
                    break;
                case Speed.Xx:
                    result = 0.75f;
                    break;
                case Speed.XX:
                    result = 1;
                    break;
                case Speed.XXx:
                    result = 1.25f;
                    break;
                case Speed.XXX:
                    result = 1.5f;
                    break;
                case Speed.XXXx:
                    result = 1.75f;
                    break;
                case Speed.XXXX:
                    result = 2;
                    break;
                default:
                    result = 1;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Opens the pipeline on first use. If the slider sits exactly at the file length, the
        /// click only rewinds to 00:00:00 and does not start. Otherwise it toggles between play and
        /// pause based on IsPlaying.
        /// </summary>
        private void PlayTBtn_Click(object sender, RoutedEventArgs e)
        {
            PlayerOpen();
            if (!CanPlay)
            {
                return;
            }
            if (PlayProgressSlider.Value == _fileReader.TotalTime.TotalMilliseconds)
            {
                PlayProgressSlider.Value = 0;
                _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
                PlayProgress = _fileReader.CurrentTime;
                var total = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
                UsedDurationTBK.Text = TimeSpan.FromSeconds(total).ToString(@"hh\:mm\:ss");
                return;
            }

            if (IsPlaying)
            {
                SwitchPauseStatus();
            }
            else
            {
                SwitchPlayStatus();
            }
        }

        private void DurationTextLoad()
        {
            if (!CanPlay)
            {
                return;
            }
            // TimeSpan converts implicitly to Duration, so HasTimeSpan is true here.
            System.Windows.Duration totalTimeDurantion = _fileReader.TotalTime;
            if (totalTimeDurantion.HasTimeSpan)
            {
                // The slider works in whole milliseconds: a length of 83.4567 s gives a maximum of
                // 83457.
                PlayProgressSlider.Maximum = Math.Round(totalTimeDurantion.TimeSpan.TotalMilliseconds, 0);
                AllDurationTBK.Text = totalTimeDurantion.TimeSpan.ToString(@"hh\:mm\:ss");
                UsedDurationTBK.Text = "00:00:00";
            }
        }

        /// <summary>
        /// Halts the ticks so the timer does not move the thumb during the drag; DragCompleted then
        /// performs the seek.
        /// </summary>
        private void PlayProgressSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if (IsPlaying || CanPlay)
            {
                _timer.Stop();
            }
        }

        private void PlayProgressSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            PlayProgressChange();
        }

        /// <summary>
        /// Turns a click on the track into a value before the slider handles it, so the thumb jumps
        /// to the click point. With width 400, a click at x=100 and a range of 0 to 60000 gives
        /// 15000 ms. The seek itself happens on mouse up.
        /// </summary>
        private void PlayProgressSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsPlaying || CanPlay)
            {
                _timer.Stop();
                var point = e.GetPosition(PlayProgressSlider);
                var value = (point.X / PlayProgressSlider.ActualWidth) * (PlayProgressSlider.Maximum - PlayProgressSlider.Minimum);
                PlayProgressSlider.Value = value;
            }
        }

        private void PlayProgressSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PlayProgressChange();
        }

        private void TimerConfig()
        {
            // Each load creates a new timer bound to PlayTimer_Tick. Its 1 ms interval is a
            // request; a DispatcherTimer ticks only as often as the dispatcher gets to it.
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1);
            _timer.Tick += PlayTimer_Tick;
        }

        private void StartTimer(double interval)
        {
            _timer.Interval = TimeSpan.FromMilliseconds(interval);
            _timer.Start();
        }

        /// <summary>
        /// Copies the reader position to PlayProgress, the slider and the elapsed text, then checks
        /// the two stop points in order. Reaching _playEndTime pauses and clears it. Reaching the
        /// file length stops playback, suppresses the progress event and schedules the rewind.
        /// </summary>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            Logger.Instance.Debug(ClassName, "PlayTimer_Tick", "Timer tick begin");
            if (_isSkipOnceTick)
            {
                _isSkipOnceTick = false;
                return;
            }
            PlayProgress = _fileReader.CurrentTime;
            PlayProgressSlider.Value = Math.Round(_fileReader.CurrentTime.TotalMilliseconds, 0);
            // The elapsed text shows whole seconds, e.g. 12.9 s as 00:00:12.
            var total = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
            UsedDurationTBK.Text = TimeSpan.FromSeconds(total).ToString(@"hh\:mm\:ss");
            bool isNotifyProgressChanged = true;
            if (_playEndTime.HasValue && _fileReader.CurrentTime >= _playEndTime.Value)
            {
                _playEndTime = null;
                SwitchPauseStatus();
            }
            if (_fileReader.CurrentTime >= _fileReader.TotalTime)
            {
                isNotifyProgressChanged = false;
                SwitchStopStatus();
                // Cancels any rewind still pending from an earlier end before BackToBeginning
                // replaces the timer.
                _tempTimer.Stop();
                BackToBeginning();
            }

            if (isNotifyProgressChanged)
            {
                AudioPlayProgressChanged?.Invoke(this, null);
            }
            Logger.Instance.Debug(ClassName, "PlayTimer_Tick", "Timer tick end");
        }

        /// <summary>
        /// Applies the slider value as the new position. If playing, the device is stopped first,
        /// then restarted after the seek together with the timer. The skip flag keeps the first
        /// tick from overwriting the slider. Listeners get AudioPlayProgressChanged even while
        /// paused.
        /// </summary>
        private void PlayProgressChange()
        {
            PlayerOpen();
            if (IsPlaying)
            {
                Stop();
            }

            _isSkipOnceTick = true;
            _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
            PlayProgress = _fileReader.CurrentTime;
            var total = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
            UsedDurationTBK.Text = TimeSpan.FromSeconds(total).ToString(@"hh\:mm\:ss");

            AudioPlayProgressChanged?.Invoke(this, null);

            if (IsPlaying)
            {
                Play();
                _timer.Start();
            }
        }

        /// <summary>
        /// Chooses how to start. Before the Duration mark, or when paused, the device resumes from
        /// the reader. At or past Duration from a stopped state, Playback reopens the file at the
        /// slider position. Any range end set by PlayDuration is dropped, and the timer restarts.
        /// </summary>
        private void Play()
        {
            if (!CanPlay)
                return;

            PlayerOpen();
            _playEndTime = null;
            if (!IsPlaytoEnd())
            {
                _waveOut.Play();
            }
            else if (_waveOut.PlaybackState == PlaybackState.Paused)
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

        private void Pause()
        {
            // Does nothing unless playing, so AudioPlayEnded fires at most once per pause.
            if (_waveOut != null && _waveOut.PlaybackState == PlaybackState.Playing)
            {
                _waveOut.Pause();
                _timer.Stop();
                AudioPlayEnded?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Like Pause but stops the device; seeks use it before restarting playback.
        /// </summary>
        private void Stop()
        {
            if (CanPause)
            {
                _waveOut.Stop();
                _timer.Stop();
                AudioPlayEnded?.Invoke(this, null);
            }
        }

        private void Playback()
        {
            if (CanPlay)
            {
                // The device is stopped before InitWaveOut replaces its input.
                _waveOut.Stop();
                InitWaveOut();
                _waveOut.Play();
            }
        }

        private bool IsPlaytoEnd()
        {
            // Compares against the Duration property. While Duration is zero, every position
            // counts as the end, so Play goes through Playback unless the device is paused.
            return _fileReader.CurrentTime >= Duration;
        }

        private void PlayerOpen()
        {
            // Builds the pipeline once per load; later calls do nothing until Reset clears
            // _isOpened.
            if (!CanPlay) return;
            if (!_isOpened)
            {
                InitWaveOut();
                _isOpened = true;
            }
        }

        /// <summary>
        /// Each Switch method pairs a device action with IsPlaying and the toggle's checked state,
        /// so the button stays in step when playback is driven from code.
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
        /// E.g. at 40 s the slider moves from 40000 to 25000. At 10 s it moves to 0, with the timer
        /// stopped around the seek and started again even when paused.
        /// </summary>
        public void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            //获取到了当前播放的秒数，大于15s则退15秒，否则退到开头
            if (_fileReader.CurrentTime.TotalSeconds > 15)
            {
                PlayProgressSlider.Value -= (15 * 1000);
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
        /// With a 100 s file, from 90 s the jump would pass the end, so the position goes to 100 s,
        /// playback stops and the 500 ms rewind is scheduled. From 50 s it moves to 65 s.
        /// PlayProgressChange then applies the slider value in both cases.
        /// </summary>
        public void FastBtn_Click(object sender, RoutedEventArgs e)
        {
            //获取当前播放进度 + 15S
            //判断是否小于总播放时间进度是否超出总时间进度，如果超出，则默认到最后，否则+15
            if ((_fileReader.CurrentTime.TotalSeconds + 15) > _fileReader.TotalTime.TotalSeconds)
            {
                //更新总进度
                PlayProgressSlider.Value = _fileReader.TotalTime.TotalMilliseconds;
                _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);


                SwitchStopStatus();
                _tempTimer.Stop();
                BackToBeginning();
            }
            else
            {
                PlayProgressSlider.Value += (15 * 1000);
                _fileReader.CurrentTime += TimeSpan.FromSeconds(15);
            }
            PlayProgressChange();
        }
        /// <summary>
        /// 添加自动回到播放开始时的定时器
        /// </summary>
        private void BackToBeginning()
        {
            // Rewinds once, 500 ms after end of file. The System.Timers.Timer fires on a pool
            // thread, so it disposes itself there and marshals the slider, reader and text updates
            // to the control's dispatcher.
            try
            {
                _tempTimer = new System.Timers.Timer();
                _tempTimer.Interval = 500;
                _tempTimer.Elapsed += (sender, e) =>
                {
                    _tempTimer.Stop();
                    _tempTimer.Enabled = false;
                    _tempTimer.Dispose();

                    Dispatcher.Invoke(() =>
                    {
                        PlayProgressSlider.Value = 0;
                        _fileReader.CurrentTime = TimeSpan.FromMilliseconds(PlayProgressSlider.Value);
                        PlayProgress = _fileReader.CurrentTime;
                        var total = Math.Floor(_fileReader.CurrentTime.TotalSeconds);
                        UsedDurationTBK.Text = TimeSpan.FromSeconds(total).ToString(@"hh\:mm\:ss");
                    });
                };
                _tempTimer.Enabled = true;
                _tempTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.Instance.Debug(ClassName, ex.ToString());
            }
        }
        /// <summary>
        /// Holds the pending rewind timer so that a later end can stop it; each BackToBeginning
        /// call replaces it.
        /// </summary>
        private System.Timers.Timer _tempTimer = new System.Timers.Timer();

        public void SpeedBtn_Click(object sender, RoutedEventArgs e)
        {
            SpeedPopup.IsOpen = !SpeedPopup.IsOpen;
        }

        private void CloseSpeedPopupTimer_Tick(object sender, EventArgs e)
        {

            // Closes whichever popup is in the timer's Tag and stops the timer, so it fires once;
            // a Tag that is not a Popup leaves the timer running.
            if (!(_closeSpeedPopupTimer.Tag is Popup popup))
            {
                return;
            }
            popup.IsOpen = false;
            _closeSpeedPopupTimer.Stop();
        }

        private void SpeedPopup_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Takes a whole-number rate: values above 2 are ignored, so 2 sets 2.0x. It needs the
        /// pipeline to exist and does not update PlaySpeed or the label.
        /// </summary>
        public void SetSpeed(int speedRate)
        {
            if (speedRate > 2)
                return;
            _speedControl.PlaybackRate = (speedRate * 1.0f);
        }
    }
}
