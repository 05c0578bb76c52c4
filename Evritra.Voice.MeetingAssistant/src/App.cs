/*
 * Hosts the WPF application. The constructor keeps the command-line argument and hooks both the
 * dispatcher and the app-domain unhandled-exception events. OnStartup then sets up culture,
 * subscribes to system parameter changes, builds and shows MainWindow with the stored argument,
 * and registers it as the application's main window. Exceptions raised on the UI thread are logged
 * and swallowed, while app-domain ones are only logged. A change of the high-contrast setting is
 * forwarded to ThemeManager, and other system parameter changes are ignored.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel;
namespace Evritra.Voice.MeetingAssistant
{
    class App : Application
    {
        string _commandLineArg;
        public App(string args)
        {
            // catch unhandled dispatcher exception
            this._commandLineArg = args;
            // Removing before adding leaves at most one copy of each handler from this instance,
            // so the subscription is never doubled.
            DispatcherUnhandledException -= new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            // catch unhandled exception
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only Exception objects are logged, and only their stack trace; this event cannot
            // stop the process from ending.
            if (e.ExceptionObject is Exception)
            {
                Exception exception = e.ExceptionObject as Exception;
                Logger.Instance.Fatal(ClassName, "CurrentDomain_UnhandledException", "Failed for {0}", exception.StackTrace);
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running, so a UI-thread failure
            // is logged instead of closing the app.
            e.Handled = true;
            Logger.Instance.Fatal(ClassName, "App_DispatcherUnhandledException", "Failed for {0}", e.Exception.StackTrace);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            //init LanluaguageManager
            CultureInfoManager.Init();
            // Culture is set before MainWindow is constructed below, so the window is built after
            // it.
            CultureInfoManager.SetProductCulture(CultureInfoManager.CurrentUICulture);
            //catch the high contrast event
            SystemParameters.StaticPropertyChanged += new PropertyChangedEventHandler(SystemParameters_StaticPropertyChanged);
            // If constructing or showing the window throws, only the message is logged, and
            // startup still reaches base.OnStartup, possibly with no main window.
            try
            {
                MainWindow mainWindow = new MainWindow(_commandLineArg);
                mainWindow.Show();
				Application.Current.MainWindow = mainWindow;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnStartup", "Failed for {0}", ex.Message);
            }
            base.OnStartup(e);
        }

        private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if(e.PropertyName.Equals("HighContrast", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Instance.Info(ClassName, "SystemParameters_StaticPropertyChanged", "Begin and IsHighcontrast = {0}", SystemParameters.HighContrast);
                    ThemeManager.OnHighContrastChanged();
                    Logger.Instance.Info(ClassName, "SystemParameters_StaticPropertyChanged", "End");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SystemParameters_StaticPropertyChanged", "Failed for {0}", ex.Message);
            }
        }
        private static readonly string ClassName = "App";

        public static readonly string APP_EXE_NAME = "MeetingAssistant";
        public static readonly string APP_SERVICE_EXE_NAME = "MeetingAssistantDaemon";
    }
    
}
