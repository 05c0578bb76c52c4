/*
 * Holds one process-wide record of the display state: DPI scale and primary-screen size, captured
 * when first requested. The record is updated only when the display code calls OnDPIChanged or
 * OnDisplayChanged. The working-area size is not cached and is read from Windows Forms on every
 * access.
 */
using Evritra.Voice.Common;
using System;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    /// <summary>
    /// Monitor state manager
    /// </summary>
    public class MonitorStateManager
    {
        private static readonly string ClassName = nameof(MonitorStateManager);
        /// <summary>
        /// The volatile field and the lock give double-checked creation: only the first caller to
        /// reach the inner check builds the instance, and other threads see it fully constructed.
        /// </summary>
        private static volatile MonitorStateManager _instance;
        private static readonly object _sLock = new object();

        public float DPIScale { get; private set; }
        public double DisplayWidth { get; private set; }
        public double DisplayHeight { get; private set; }
        public double WorkingAreaWidth
        {
            get
            {
                return System.Windows.Forms.SystemInformation.WorkingArea.Width;
            }
        }
        public double WorkingAreaHeight
        {
            get
            {
                return System.Windows.Forms.SystemInformation.WorkingArea.Height;
            }
        }


        #region Public method
        public static MonitorStateManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new MonitorStateManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Takes the DPI scale from MonitorScaleManager and the primary screen bounds once. After
        /// that the values change only through the two On... methods.
        /// </summary>
        private MonitorStateManager()
        {
            DPIScale = MonitorScaleManager.GetDPIScale();
            DisplayWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            DisplayHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
        }

        /// <summary>
        /// The scale is stored as given, with no range check. The try covers only that assignment
        /// and logs any exception instead of rethrowing.
        /// </summary>
        public void OnDPIChanged(float scale)
        {
            Logger.Instance.Info(ClassName, nameof(OnDPIChanged), "Begin, scale={0}", scale);

            try
            {
                this.DPIScale = scale;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(OnDPIChanged), "Failed for {0}", ex.Message);
            }

            Logger.Instance.Info(ClassName, nameof(OnDPIChanged), "End");
        }

        public void OnDisplayChanged(int displayWidth, int displayHeight)
        {
            Logger.Instance.Info(ClassName, nameof(OnDisplayChanged), "Begin, displayWidth={0}, displayHeight={1}.", displayWidth, displayHeight);

            try
            {
                // A call that reports the cached size again, for example one made from a DPI
                // change at the same resolution, updates nothing and returns after logging.
                if ((DisplayWidth == displayWidth) && (DisplayHeight == displayHeight))
                {
                    Logger.Instance.Info(ClassName, nameof(OnDisplayChanged), "Display not changed, maybe invoked by DPIChangedEvent.");
                    return;
                }

                DisplayWidth = displayWidth;
                DisplayHeight = displayHeight;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(OnDisplayChanged), "Failed for {0}", ex.Message);
            }

            Logger.Instance.Info(ClassName, nameof(OnDisplayChanged), "End");
        }
        #endregion
    }

}
