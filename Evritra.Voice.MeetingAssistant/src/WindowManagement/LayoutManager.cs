using System;
using System.Windows;
using Microsoft.Win32;

namespace Evritra.Voice.WindowManagement
{
    /// <summary>
    /// Keeps the program's windows on the screen: when the displays change (a monitor is removed, the
    /// resolution drops), a window left outside the work area is moved back into it.
    /// </summary>
    public class LayoutManager
    {
        private static readonly Lazy<LayoutManager> _instance = new Lazy<LayoutManager>(() => new LayoutManager());

        public static LayoutManager Instance => _instance.Value;

        private LayoutManager()
        {
        }

        public void Initial()
        {
            // Removing first means repeated calls to Initial still leave one subscription.
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        public void UnInitial()
        {
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // This event may arrive off the UI thread, so windows are moved through the
            // dispatcher; with no current application nothing happens.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                Rect area = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
                Rect work = SystemParameters.WorkArea;
                foreach (Window window in Application.Current.Windows)
                {
                    // Only visible, laid-out windows in the normal state that lie wholly outside
                    // the virtual screen are moved; minimised and maximised ones stay put.
                    if (window.IsVisible && window.WindowState == WindowState.Normal && window.ActualWidth > 0
                        && !area.IntersectsWith(new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)))
                    {
                        // Centred in the primary work area; Math.Max keeps a window larger than
                        // the area at its left or top edge. Example: area width 1280, window 800
                        // gives Left = work.Left + 240.
                        window.Left = work.Left + Math.Max(0, (work.Width - window.ActualWidth) / 2);
                        window.Top = work.Top + Math.Max(0, (work.Height - window.ActualHeight) / 2);
                    }
                }
            }));
        }
    }
}
