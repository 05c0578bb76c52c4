using System;
using System.Drawing;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// The scale of the primary screen: its DPI over the 96 DPI of 100 %.
    /// </summary>
    public static class MonitorScaleManager
    {
        public static float GetDPIScale()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiX / 96f;
            }
        }
    }
}
