/*
 * Drives the process-wide ViewModelManager as the main window does. Parse sets the setup flag,
 * hooks ChangeViewEvent and MainWindowEvent, runs ParseCommandLineArg, unhooks them again and
 * returns what it saw. The tests check which arguments open a view, which raise a window event and
 * which do nothing, and how start items reach the tray tooltip. They also check how BalInformation
 * turns seconds of balance into text, and that BalanceManager reports no balance when no server
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.ViewModel.Setting;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Xunit;

namespace MeetingAssistant.Tests.ViewModels
{
    /// <summary>
    /// The command line as the main window hands it to ViewModelManager (start and WM_COPYDATA), and
    /// what the manager raises for the window; the balance text and the balance gate.
    /// </summary>
    public class ViewModelManagerTests
    {
        /// <summary>
        /// Instance is one singleton for every test, so anything a test attaches to it must be
        /// taken off again, as Parse does in its finally block.
        /// </summary>
        private readonly ViewModelManager mManager = ViewModelManager.Instance;

        /// <summary>
        /// Runs the argument with setup complete (as Initial leaves it) and collects what the
        /// windows would be told.
        /// </summary>
        private (List<ViewType> views, List<MainWindowEventArgs> events) Parse(string args, bool setupComplete = true)
        {
            var views = new List<ViewType>();
            var events = new List<MainWindowEventArgs>();
            System.EventHandler<MainWindowEventArgs> onMainWindow = (s, e) => events.Add(e);
            // The manager keeps this flag between calls, so it is set on every parse; otherwise a
            // test passing false would change what later tests see.
            mManager.UpdateOOBEInfo(setupComplete);
            // ChangeViewEvent is a single delegate that is assigned rather than added to. It is
            // reset to null afterwards so that nothing writes into a finished list.
            mManager.ChangeViewEvent = e => views.Add(e.ToView);
            mManager.MainWindowEvent += onMainWindow;
            try
            {
                mManager.ParseCommandLineArg(args);
            }
            finally
            {
                mManager.MainWindowEvent -= onMainWindow;
                mManager.ChangeViewEvent = null;
            }
            return (views, events);
        }

        [Fact]
        public void NoArgumentOpensTheMainTranscriptionView()
        {
            // An empty argument opens exactly one view and raises no window event, and a null
            // argument opens the same view.
            var (views, events) = Parse("");

            // The main window shows every view it has no own case for as its home window.
            Assert.Equal(ViewType.TranscribeMain, Assert.Single(views));
            Assert.Empty(events);
            Assert.Equal(ViewType.TranscribeMain, Assert.Single(Parse(null).views));
        }

        [Fact]
        public void RestartShowsTheTrayMenuAndSilentShowsNothing()
        {
            // amm:restart opens no view and only asks the window to show the tray icon menu;
            // amm:silent gives neither a view nor an event.
            var restart = Parse("amm:restart");
            Assert.Empty(restart.views);
            Assert.Equal(MainWindowEventType.ShowNotifyIconContextMenu, Assert.Single(restart.events).Type);

            var silent = Parse("amm:silent");
            Assert.Empty(silent.views);
            Assert.Empty(silent.events);
        }

        [Fact]
        public void UpdaterResultSetsTheUpdateBadge()
        {
            // The update flag lives on the manager's settings view model, so one must exist before
            // the updater arguments are parsed; an existing instance is reused.
            mManager.SettingViewModelInstance = mManager.SettingViewModelInstance ?? new SettingViewModel();

            // The main window shows the badge on HasUnreadMessageChanged with Args true.
            MainWindowEventArgs found = Assert.Single(Parse("newversiondetected").events);
            Assert.Equal(MainWindowEventType.HasUnreadMessageChanged, found.Type);
            Assert.Equal(true, found.Args);
            Assert.True(mManager.SettingViewModelInstance.HasNewUpdatePackage);

            // newversionnotdetected raises the same event type with Args false and clears the flag
            // again.
            Assert.Equal(false, Assert.Single(Parse("newversionnotdetected").events).Args);
            Assert.False(mManager.SettingViewModelInstance.HasNewUpdatePackage);
        }

        [Fact]
        public void TrayButtonStartItemsReachTheTrayTooltip()
        {
            var events = new List<MainWindowEventArgs>();
            EventHandler<MainWindowEventArgs> onMainWindow = (s, e) => events.Add(e);
            // Setting the start items raises the tray tooltip events through the manager, so the
            // handler has to be attached before the setters run.
            var settings = new SettingViewModel();
            mManager.MainWindowEvent += onMainWindow;
            try
            {
                settings.CurrentStartItem = Tuple.Create("AiSubtitle", "QuickStart");
                // No start item stored is the menu.
                settings.CurrentStartItem_RightBtn = Tuple.Create((string)null, "QuickStart_RightBtn");
            }
            finally
            {
                mManager.MainWindowEvent -= onMainWindow;
            }

            // The left button's tooltip is the first item of its tuple. The right button's null
            // item comes out as the text Menu.
            Assert.Equal(new[] { (MainWindowEventType.ChangeNotifyIconTextLeftBtn, (object)"AiSubtitle"), (MainWindowEventType.ChangeNotifyIconTextRightBtn, (object)"Menu") },
                events.Select(e => (e.Type, e.Args)));
        }

        [Fact]
        public void BeforeSetupIsCompleteTheSetupWindowOpensInsteadOfAView()
        {
            var (views, events) = Parse("", setupComplete: false);

            Assert.Empty(views);
            Assert.Equal(MainWindowEventType.ShowOOBE, Assert.Single(events).Type);
        }

        [Fact]
        public void BalanceTextShowsHoursAndMinutesOfTheSummedPools()
        {
            // (7200 + 7320) / 2 = 7260 s: 2 hours 1 minute.
            var balance = new BalInformation { FreeBalValue = 7200, BalValue = 7320 };

            // 7260 s is 7200 s for two hours plus 60 s for one minute. Each number is followed by
            // a space and its unit text, which leaves a trailing space.
            Assert.Equal("2 " + StringResources.HourStr + "1 " + StringResources.MinutesStr + " ", balance.AllBalance);
            Assert.Equal(7260, balance.AllBalanceValue);
        }

        [Fact]
        public void BalanceTextUnderAMinute()
        {
            // BalValue 60 alone gives the under-a-minute text, with no spaces around the number.
            // An empty balance gives 0, a space and the minutes text.
            Assert.Equal(StringResources.Setting_LessThan + "1" + StringResources.MinutesStr, new BalInformation { BalValue = 60 }.AllBalance);
            Assert.Equal("0 " + StringResources.MinutesStr, new BalInformation().AllBalance);
        }

        [Fact]
        public void BalanceTextIsTheServerMessageWhenTheServerAsksForIt()
        {
            var balance = new BalInformation { BalValue = 7200, ShowMessage = "true", BalanceMessage = "不限时长" };

            // When ShowMessage is the string true, the server's message replaces the computed
            // hours and minutes.
            Assert.Equal("不限时长", balance.AllBalance);
        }

        [Fact]
        public async Task WithoutAnAnswerFromTheBalanceServerThereIsNoBalance()
        {
            // The tests' config points the servers at this machine, where nothing answers.
            await BalanceManager.Instance.GetAvailableTimeAsync(true);

            // After the unanswered request, the current account's balance value is 0.
            Assert.Equal(0, BalanceManager.Instance.CurrentAccount.AllBalanceValue);
        }
    }
}
