/*
 * Code-behind for the recording screen. It draws a scrolling waveform of 100 vertical lines,
 * updates the recorded time, and switches the start/pause icon and status text on session changes.
 * It also handles leaving the recorder, choosing a sound device, and moving the current meeting to
 * another folder. The line objects are created here but stored in the view model's VoiceLineList,
 * so the intensity handler and reset code change the shapes on screen directly. Each audio
 * intensity event shifts every line left by one slot and appends the new level on the right.
 */
using Evritra.Voice.AIMeetingManagerEngine;
using Evritra.Voice.Common;
using Evritra.Voice.Localization;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.Meeting;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Evritra.Voice.MeetingAssistant.Views.MeetingViews
{
    /// <summary>
    /// RecorderView.xaml 的交互逻辑
    /// </summary>
    public partial class RecorderView : UserControl
    {
        private const String ClassName = "RecorderView";
        RecorderViewModel _viewModel;
        /// <summary>
        /// Each level is offset by minEnergy. Levels above maxEnergy are clipped with jitter.
        /// energyNum lines are drawn energyGap units apart.
        /// </summary>
        const float minEnergy = 3;
        const float maxEnergy = 50f;
        const int energyNum = 100;
        const int energyGap = 6;
        Random r = new Random();
        /// <summary>
        /// Started when the session turns Idle and stopped for any other status.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();

        public RecorderView()
        {
            Logger.Instance.Info(ClassName, "RecorderView Initial");
            InitializeComponent();
            _viewModel = ViewModelManager.Instance.RecorderViewModelInstance;
            this.DataContext = _viewModel;
            _viewModel.SessionStatusChanged += _viewModel_SessionStatusChanged;
            _viewModel.ResetAudioEvent += _viewModel_ResetAudioEvent;
            VoiceRecorder.Instance.AudioIntensityEvent += AudioIntensityEventHanlder;
            // Lines sit at x = 0, 6, …, 594, and each starts as a 2-unit stub from -1 to 1.
            for (var i = 0; i < energyNum; i++)
            {
                var line = new Line();
                line.X1 = i * energyGap;
                line.X2 = i * energyGap;
                line.Y1 = -1;
                line.Y2 = 1;
                line.Stroke = Brushes.Blue;
                line.StrokeThickness = 1;
                _viewModel.VoiceLineList.Add(line);
                // Indexing with i reaches the line just added only when VoiceLineList starts
                // empty.
                LineContainer.Children.Add(_viewModel.VoiceLineList[i]);
            }
            Logger.Instance.Info(ClassName, "After RecorderView Initial");
        }

        /// <summary>
        /// True only flattens the waveform. False also unsubscribes from the recorder and removes
        /// the lines from the screen.
        /// </summary>
        private void _viewModel_ResetAudioEvent(bool obj)
        {
            ResetAudioEnergy();
            if (!obj)
            {
                VoiceRecorder.Instance.AudioIntensityEvent -= AudioIntensityEventHanlder;
                LineContainer.Children.Clear();
            }
        }

        private void AudioIntensityEventHanlder(int obj)
        {
            // BeginInvoke followed by Wait blocks the recorder's thread until the UI thread has
            // run the update. Each event advances the duration by 100 ms.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _viewModel.RecordDuration = _viewModel.RecordDuration.AddMilliseconds(100);
                _viewModel.RecordedTime = _viewModel.RecordDuration.ToString("HH:mm:ss");
                // Shifts the waveform left, dropping the oldest value at index 0.
                for (int i = 0; i < energyNum - 1; i++)
                {
                    _viewModel.VoiceLineList[i].Y1 = _viewModel.VoiceLineList[i + 1].Y1;
                    _viewModel.VoiceLineList[i].Y2 = _viewModel.VoiceLineList[i + 1].Y2;
                }
                // Worked values: obj 0 gives 3/3 = 1. obj 10 gives 13/3 ≈ 4.3. obj 60 gives 50
                // plus 0–9, divided by 3, ≈ 16.7–19.7. obj 1–2 gives 4–5 (the else branch).
                double currEnergy = obj + minEnergy;
                if (obj == 0 || currEnergy >= 6)
                {
                    if (currEnergy > maxEnergy)
                    {
                        currEnergy = maxEnergy + r.Next(0, 10);
                    }
                    _viewModel.VoiceLineList[energyNum - 1].Y1 = (currEnergy / 3) * (-1);
                    _viewModel.VoiceLineList[energyNum - 1].Y2 = currEnergy / 3;
                }
                else
                {
                    // Small levels are not divided by 3 and get 0–2 of jitter, so obj 2 draws a
                    // half-height of 5–7.
                    currEnergy = currEnergy + r.Next(0, 3);

                    _viewModel.VoiceLineList[energyNum - 1].Y1 = (currEnergy) * (-1);
                    _viewModel.VoiceLineList[energyNum - 1].Y2 = currEnergy;
                }
            })).Wait();
        }

        private void ResetAudioEnergy()
        {
            for (int i = 0; i < energyNum; i++)
            {
                _viewModel.VoiceLineList[i].Y1 = -1;
                _viewModel.VoiceLineList[i].Y2 = 1;
            }
        }

        private void _viewModel_SessionStatusChanged(RecordSessionStatus obj)
        {
            // Idle shows the pause image and RecordPause text. Every other status shows the start
            // image and RecordStart text.
            if (obj == RecordSessionStatus.Idle)
            {
                BtnStartPause.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_Pause.png"));
                tbRecordStatus.Text = StringResources.RecordPause;
                timer.Start();
            }
            else
            {
                BtnStartPause.ImageSource = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_Start.png"));
                tbRecordStatus.Text = StringResources.RecordStart;
                timer.Stop();
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // While recording, the stop command runs first. If IsRecordQuit is then false, the
            // view stays put. Otherwise the recorder is reset and the meeting's history entry is
            // closed before navigation.
            if (_viewModel.IsRecording)
            {
                _viewModel.StopRecordingCommand.Execute(true);
                if (_viewModel.IsRecordQuit)
                {
                    ViewModelManager.Instance.RecorderViewModelInstance.Reset();
                    HistoryManager.Instance.StopRecording(_viewModel.GetCurrentMeeting());
                }
                else
                {
                    return;
                }
            }
            ResetAudioEnergy();
            ViewModelManager.Instance.MeetingAssistantViewModelInstance.CurrentViewType = MainViewType.MeetingViewType;
        }

        private void RecordsLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // The device-change overlay appears only when there is more than one device to choose
            // from.
            if(_viewModel.SoundDeviceList.Count > 1)
            {
                deviceChangeControl.Visibility = Visibility.Visible;
            }
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Hidden before the device logic, so it closes even when the switch throws.
            deviceChangeControl.Visibility = Visibility.Collapsed;
            try
            {
                Logger.Instance.Debug(ClassName, "Recorder device Changed ComboBox_DropDownClosed");
                if (_viewModel.SelectSoundDevice != null && !_viewModel.SoundDeviceList[DevList.SelectedIndex].IsDefaultDevice)
                {
                    CoreAudioWrapper.SetDefaultEndpoint(_viewModel.SoundDeviceList[DevList.SelectedIndex]?.DeviceID);
                    Logger.Instance.Debug(ClassName, "after set default device");
                    //默认设备更改更新vm状态
                    ViewModelManager.Instance.TranslateViewModelInstance.UpdateSelectDeviceIndex(DevList.SelectedIndex);
                    ViewModelManager.Instance.MainEnterViewModelInstance.UpdateSelectDeviceIndex(DevList.SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, ex.Message);
            }
        }

        private void LocationCombox_DropDownClosed( object sender, EventArgs e )
        {
            _viewModel.DisplayFolderNameErrControl = false;
            _viewModel.HorizontalAdjust = 0;
            _viewModel.ResetCreateFolder();
            if (_viewModel.GetCurrentMeeting() != null)
            {
                ComboBox cb = (ComboBox)sender;
                string newName = cb?.SelectedItem?.ToString();
                // Choosing the first location entry passes null to Move instead of that entry's
                // name.
                if(newName == _viewModel.RecordsLocationList[0]) newName = null;
                HistoryManager.Instance.Move(_viewModel.GetCurrentMeeting(), newName);
            }
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
