/*
 * Code-behind for the meeting start screen. It builds a row of banner indicator dots and restyles
 * them when a dot is selected, saves the chosen transcription and translation languages, makes the
 * picked sound device the system default, and scales the content grid when the control is resized.
 * Its view model comes from the shared ViewModelManager and drives both dot handlers through
 * events. The static dot count and start flag outlive any one instance, so a view created later
 * can rebuild the dots it would otherwise miss.
 */
using Evritra.Voice.Common;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Evritra.Voice.MeetingAssistant.Controls;
using Evritra.Voice.VoiceViewModel.ViewModel.Meeting;
using Evritra.Voice.VoiceViewModel.ViewModel.Transcribe;
using Evritra.Voice.VoiceViewModel;
using Application = System.Windows.Application;

namespace Evritra.Voice.MeetingAssistant.Views.MeetingViews
{
    /// <summary>
    /// MainEnterView.xaml 的交互逻辑
    /// </summary>
    public partial class MainEnterView : UserControl
    {
        private const String ClassName = "MainEnterView";
        private const int SelectBtnWidth = 19;
        private const int UnSelectBtnWidth = 7;
        /// <summary>
        /// Both dot images are static, so every instance and every dot shares the same two bitmaps.
        /// </summary>
        private static BitmapImage ShortDotBp = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_SmallDot.png", UriKind.RelativeOrAbsolute));
        private static BitmapImage LongDotBp = new BitmapImage(new Uri("pack://application:,,,/MeetingAssistant;component/Themes/Images/LeftMenu/img_LongDot.png", UriKind.RelativeOrAbsolute));
        /// <summary>
        /// Static so a later instance knows an earlier one already ran and can rebuild dots from
        /// the saved count.
        /// </summary>
        private static Boolean _isStarted = false;
        private static int _btnNum = 0;

        private MainEnterViewModel _viewModel;

        /// <summary>
        /// Baseline sizes, captured on the first size change and used as the 1.0 scale reference
        /// afterwards.
        /// </summary>
        double minRootWidth;
        double minRootHeight;
        double minContentWidth;
        double minContentHeight;

        public MainEnterView()
        {
            Logger.Instance.Info(ClassName, "MainEnterView Initial");
            InitializeComponent();
            _viewModel = ViewModelManager.Instance.MainEnterViewModelInstance;
            // Removing before adding keeps this instance from being subscribed twice to the same
            // event.
            _viewModel.UpdateButtonOpacity -= UpdateButtonOpacityHandler;
            _viewModel.UpdateButtonOpacity += UpdateButtonOpacityHandler;
            _viewModel.UpdateBanner -= UpdateBannerHandler;
            _viewModel.UpdateBanner += UpdateBannerHandler;
            this.DataContext = _viewModel;
            // A new instance starts with an empty ButtonContainer while _btnNum already holds the
            // last count, so the rebuild is forced past the repeat check.
            if (_isStarted)
            {
                UpdateBannerHandler(_btnNum, true);
            }
            else
            {
                _isStarted = true;
            }
            Logger.Instance.Info(ClassName, "After MainEnterView Initial");
        }

        /// <summary>
        /// Out-of-range indexes change nothing. The cast assumes each child is an ImgButton, which
        /// is all UpdateBannerHandler adds. The chosen dot becomes long (width 19, opacity 1), and
        /// every other dot becomes short (width 7, opacity 0.5).
        /// </summary>
        private void UpdateButtonOpacityHandler(int index)
        {
            if (ButtonContainer.Children.Count <= index)
            {
                return;
            }
            ImgButton selectedButton = (ImgButton)ButtonContainer.Children[index];
            selectedButton.Opacity = 1;
            selectedButton.Width = SelectBtnWidth;
            selectedButton.ImageSource = LongDotBp;
            for (int i = 0; i < ButtonContainer.Children.Count; i++)
            {
                if(i != index)
                {
                    ImgButton otherBtn = (ImgButton)ButtonContainer.Children[i];
                    otherBtn.Opacity = 0.5;
                    otherBtn.Width = UnSelectBtnWidth;
                    otherBtn.ImageSource = ShortDotBp;
                }
            }
        }

        /// <summary>
        /// A repeated count is skipped unless forced. A new count replaces the dots already there.
        /// </summary>
        private void UpdateBannerHandler(int num, bool force = false)
        {
            if (_btnNum == num && !force) return;
            // The count is stored before the zero check, so a count of 0 is remembered but leaves
            // any existing dots in place.
            _btnNum = num;
            // 未找到广告
            if(num == 0)
            {
                return;
            }
            // Invoke runs the rebuild synchronously on the UI thread, so the event may be raised
            // from any thread. Example: num 3 gives dots with CommandParameter 0, 1 and 2, and
            // only the first is styled as selected.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ButtonContainer.Children.Clear();
                ImgButton btn = new ImgButton();
                btn.HorizontalAlignment = HorizontalAlignment.Left;
                btn.Width = SelectBtnWidth;
                btn.Height = 5;
                btn.ImageSource = LongDotBp;
                btn.CommandParameter = 0;
                btn.Opacity = 1;
                // The style comes from application resources. The Command is bound to
                // SwitchBannerCommand, which receives the dot's index.
                btn.SetValue(StyleProperty, Application.Current.Resources["ImgBtnStyle"]);
                btn.Command = _viewModel.SwitchBannerCommand;
                ButtonContainer.Children.Add(btn);
                for (int i = 1; i < num; i++)
                {
                    btn = new ImgButton();
                    // Dots after the first are spaced 3 units apart. The first dot has no margin.
                    btn.Margin = new Thickness(3, 0, 0, 0);
                    btn.HorizontalAlignment = HorizontalAlignment.Left;
                    btn.Width = UnSelectBtnWidth;
                    btn.Height = 5;
                    btn.ImageSource = ShortDotBp;
                    btn.Opacity = 0.5;
                    btn.SetValue(StyleProperty, Application.Current.Resources["ImgBtnStyle"]);
                    btn.Command = _viewModel.SwitchBannerCommand;
                    btn.CommandParameter = i;
                    ButtonContainer.Children.Add(btn);
                }
            }));
        }

        private void TranscribeLangCmb_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Stores the language ID under the "Translator" section. When no language is selected,
            // the ?. passes null.
            _viewModel.LanguageConfig.SaveSpecificConfig("Translator", "Transfer_SourceLanguage", _viewModel.LanguageConfig.CurrentTranscribeLanguage?.ID);
        }

        private void TranslateSourceLangCmb_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            _viewModel.LanguageConfig.SaveSpecificConfig( "Translator", "FromLanguage", _viewModel.LanguageConfig.CurrentSourceLanguage?.ID );

        }

        private void TranslateTargetLangCmb_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            _viewModel.LanguageConfig.SaveSpecificConfig( "Translator", "ToLanguage", _viewModel.LanguageConfig.CurrentTargetLanguage?.ID );
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                Logger.Instance.Debug(ClassName, "MainEnter device Changed ComboBox_DropDownClosed");
                // Relies on DevList.SelectedIndex matching SoundDeviceList order. The default
                // endpoint changes only when the pick is not already the default. Any exception,
                // such as one from an index of -1, is logged and swallowed.
                if (_viewModel.SelectSoundDevice!=null&& !_viewModel.SoundDeviceList[DevList.SelectedIndex].IsDefaultDevice)
                {
                    CoreAudioWrapper.SetDefaultEndpoint(_viewModel.SoundDeviceList[DevList.SelectedIndex]?.DeviceID);
                    Logger.Instance.Debug(ClassName, "after set default device");
                    //默认设备更改更新vm状态
                    ViewModelManager.Instance.RecorderViewModelInstance.UpdateSelectDeviceIndex(DevList.SelectedIndex);
                    ViewModelManager.Instance.TranslateViewModelInstance.UpdateSelectDeviceIndex(DevList.SelectedIndex);
                }
            }catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, ex.Message);
            }

        }
        private void MainEnterSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first layout pass grows from 0x0, and its size becomes the baseline with no
            // scaling.
            if (e.PreviousSize.Width == 0 && e.PreviousSize.Height == 0)
            {
                minRootWidth = e.NewSize.Width;
                minRootHeight = e.NewSize.Height;
                minContentWidth = ContentGrid.Width;
                minContentHeight = ContentGrid.Height;
                return;
            }
            double scaleFator;
            // When the new size is relatively wider than the baseline, height limits the scale,
            // and otherwise width does. Example: baseline 800x600 and new size 1600x900 give 1.78
            // >= 1.33, so the factor is 900/600 = 1.5.
            if (e.NewSize.Width / e.NewSize.Height >= minRootWidth / minRootHeight)
            {
                scaleFator = e.NewSize.Height / minRootHeight;
            }
            else
            {
                scaleFator = e.NewSize.Width / minRootWidth;
            }
            // Caps growth so the content is at most 1.8 times its baseline size.
            if(scaleFator > 1.8)
            {
                scaleFator = 1.8;
            }
            ContentGrid.Width = scaleFator * minContentWidth;
            ContentGrid.Height = scaleFator * minContentHeight;
        }
    }
}
