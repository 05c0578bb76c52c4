using Evritra.Voice.Common;
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.VoiceViewModel.Common
{
    /// <summary>
    /// The VoIP hot key (Ctrl+Alt+M) of the main window: registered while VoIP is on, it reaches
    /// the window as WM_HOTKEY with id 0x123, the id the window's message hook names.
    /// </summary>
    public class HotKeyManager
    {
        private const string ClassName = nameof(HotKeyManager);
        private const string MainWindowTitle = "MeetingAssistantMainWindow";
        private const int VoIPHotKeyId = 0x123;
        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;
        private const uint MOD_NOREPEAT = 0x4000;
        private const uint VK_M = 0x4D;

        private static readonly HotKeyManager _instance = new HotKeyManager();
        private IntPtr _windowHandle = IntPtr.Zero;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public static HotKeyManager Instance => _instance;

        public void Initial()
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin");
            _windowHandle = IntPtr.Zero;
        }

        public void UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Begin");
            StopVoIP();
        }

        public bool StartVoIP()
        {
            _windowHandle = NativeHelper.FindWindow(null, MainWindowTitle);
            bool started = _windowHandle != IntPtr.Zero && RegisterHotKey(_windowHandle, VoIPHotKeyId, MOD_CONTROL | MOD_ALT | MOD_NOREPEAT, VK_M);
            Logger.Instance.Info(ClassName, "StartVoIP", "Registered={0}, error={1}", started, Marshal.GetLastWin32Error());
            return started;
        }

        public bool StopVoIP()
        {
            if (_windowHandle == IntPtr.Zero)
            {
                return false;
            }
            bool stopped = UnregisterHotKey(_windowHandle, VoIPHotKeyId);
            _windowHandle = IntPtr.Zero;
            Logger.Instance.Info(ClassName, "StopVoIP", "Unregistered={0}", stopped);
            return stopped;
        }
    }
}
