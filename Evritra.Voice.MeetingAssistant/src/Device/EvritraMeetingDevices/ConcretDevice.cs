/*
 * Runs a firmware update through a native library loaded at run time. The library is loaded by
 * path, its named exports are resolved with GetProcAddress and turned into delegates, and managed
 * handlers are registered before the update export is called. Results come back through the
 * library's callbacks, or through HandlerError with code -1 when the update fails here, and both
 * are raised as the static ECallbackResult event. The isUpdating flag allows only one update at a
 * time and makes VersionToStr return empty while one runs. The handle in _pSDK is shared with
 * ForceStopUpgrade, which a system suspend triggers.
 */
using Evritra.Voice.Common;
using Microsoft.Win32;
using NAudio.Utils;
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Evritra.Voice.MeetingAssistant.Device.EvritraMeetingDevices
{
    internal class ConcretDevice : DeviceInterface
    {
        #region Singleton definition

        /// <summary>
        /// isSuccess tells which handler raised the event; code and text are passed on as the
        /// library sent them, or are -1 and a message for failures raised here.
        /// </summary>
        public delegate void CallbackResult(bool isSuccess, int code, string text);

        public const string ClassName = "ConcretDevice";
        private static ConcretDevice _instance;
        private static object _lock = new object();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static ConcretDevice Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ConcretDevice();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion
        /// <summary>
        /// Module handle of the library loaded for an update; zero means none is loaded, and every
        /// path that frees it resets it to zero so a later free never reuses a stale handle.
        /// </summary>
        IntPtr _pSDK = IntPtr.Zero;
        #region non concret

        /// <summary>
        /// Ticks every five seconds while an update runs; its handler only reads the callback
        /// fields.
        /// </summary>
        DispatcherTimer KeepAliveMonitor = new DispatcherTimer();

        /// <summary>
        /// The constructor is private and runs once through Instance, so the power-mode handler is
        /// subscribed once.
        /// </summary>
        private ConcretDevice()
        {
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        /*
        * Define unmanaged callback
        */

        public SetCallbackSuccess setCallbackSuccess { get; set; }
        /// <summary>
        /// Delegates over the library's setter exports; they are kept in properties so the suspend
        /// handler can clear the registered callbacks.
        /// </summary>
        public SetCallbackProgress setCallbackProgress { get; set; }
        public SetCallbackError setCallbackError { get; set; }

        /*
         * End unmanaged callback
         */
        private GCHandle setCallbackSuccessGCHandle;
        private GCHandle setCallbackProgressHandle;
        private GCHandle setCallbackErrorHandle;

        /// <summary>
        /// Static, so subscribers need no reference to the instance.
        /// </summary>
        public static event CallbackResult ECallbackResult;
        #endregion

        /// <summary>
        /// Set for the whole of _UpdateVersion; it makes a second update return at once and
        /// VersionToStr return "".
        /// </summary>
        private bool isUpdating = false;
        /// <summary>
        /// These fields hold the delegates handed to native code, since a delegate passed to
        /// unmanaged code stays callable only while managed code still references it.
        /// </summary>
        CallbackSuccess cbSuccess;
        CallbackProgress cbProgress;
        CallbackError cbError;
        public void ForceStopUpgrade()
        {
            bool freeLibrary = false;

            // No library is loaded, so no update holds one and there is nothing to stop or free.
            if (_pSDK == IntPtr.Zero)
            {
                Logger.Instance.Info(ClassName, "ForceStopUpgrade", ", case: _pSDK == IntPtr.Zero");
                return;
            }

            try
            {
                IntPtr closeFiringUpgradeAddress = NativeMethods.GetProcAddress(_pSDK, "CloseFiringUpgrade");
                if (closeFiringUpgradeAddress == IntPtr.Zero)
                {
                    Logger.Instance.Info(ClassName, "ForceStopUpgrade", ", case: pCloseFiringUpgrade == IntPtr.Zero");
                    goto ERROR_HANDLE;
                }

                var closeFiringUpgrade = (CloseFiringUpgrade)Marshal.GetDelegateForFunctionPointer(closeFiringUpgradeAddress, typeof(CloseFiringUpgrade));
                if (closeFiringUpgrade == null)
                {
                    Logger.Instance.Info(ClassName, "ForceStopUpgrade", ", case: closeFiringUpgrade == null");
                    goto ERROR_HANDLE;
                }

                Logger.Instance.Info(ClassName, "ForceStopUpgrade", ", before closeFiringUpgrade()");
                /*
                 * Stop thread
                 */
                closeFiringUpgrade();
                Logger.Instance.Info(ClassName, "ForceStopUpgrade", ", after closeFiringUpgrade()");

                // The library is freed only after the stop export has returned.
                if (_pSDK != IntPtr.Zero)
                {
                    freeLibrary = NativeMethods.FreeLibrary(_pSDK);
                    _pSDK = IntPtr.Zero;
                    Logger.Instance.Info(ClassName, "ForceStopUpgrade", ", FreeLibrary() done");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ForceStopUpgrade", string.Format(", Failed for: {0}, result for FreeLibrary: {1}, message: {2}", 0, freeLibrary, ex.Message));
                if (_pSDK != IntPtr.Zero)
                {
                    freeLibrary = NativeMethods.FreeLibrary(_pSDK);
                    _pSDK = IntPtr.Zero;
                    Logger.Instance.Error(ClassName, "ForceStopUpgrade", ", FreeLibrary() done in exception");
                }
            }
            return;

        // Reached when the stop export or its delegate is missing; the library is still freed, so
        // every path leaves _pSDK at zero.
        ERROR_HANDLE:
            if (_pSDK != IntPtr.Zero)
            {
                freeLibrary = NativeMethods.FreeLibrary(_pSDK);
                _pSDK = IntPtr.Zero;
                Logger.Instance.Info(ClassName, "ForceStopUpgrade", ", FreeLibrary() done in ERROR_HANDLE");
            }
            return;
        }
        /// <summary>
        /// Loads the library into a local handle, separate from _pSDK, reads its version string and
        /// frees it again. It returns "" during an update, for a missing or empty file, a failed
        /// load, a missing export, a null result or an exception.
        /// </summary>
        public string VersionToStr(string sdkPath)
        {
            if (this.isUpdating)
            {
                return "";
            }
            string version = "";
            bool freeLibrary = false;
            IntPtr pSDK = IntPtr.Zero;

            try
            {
                if (!File.Exists(sdkPath))
                {
                    return "";
                }

                // A zero-length file is rejected before LoadLibrary is tried.
                if (new FileInfo(sdkPath).Length <= 0)
                {
                    return "";
                }

                pSDK = NativeMethods.LoadLibrary(sdkPath);
                if (pSDK == IntPtr.Zero)
                {
                    return "";
                }

                IntPtr versiontostrAddress = NativeMethods.GetProcAddress(pSDK, "VersionToStr");
                if (versiontostrAddress == IntPtr.Zero)
                {
                    goto ERROR_HANDLE;
                }

                var versiontostr = (VersionToStr)Marshal.GetDelegateForFunctionPointer(versiontostrAddress, typeof(VersionToStr));
                if (versiontostr == null)
                {
                    goto ERROR_HANDLE;
                }

                IntPtr pVersion = versiontostr();
                if (pVersion == IntPtr.Zero)
                {
                    goto ERROR_HANDLE;
                }

                // The string is copied and trimmed before the library is freed below, because the
                // pointer was returned by that library; for example " 2.1 " becomes "2.1".
                version = Marshal.PtrToStringAnsi(pVersion).Trim();

                /*
                 * kz760_msr5_house_keeping require this lib, if we always opened it, that developer could not upgrade
                 */
                if (pSDK != IntPtr.Zero)
                {
                    freeLibrary = NativeMethods.FreeLibrary(pSDK);
                    pSDK = IntPtr.Zero;
                    Logger.Instance.Info(ClassName, "VersionToStr", ", FreeLibrary() done");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "VersionToStr", string.Format("Failed for: {0}, result for FreeLibrary: {1}, message: {2}", 0, freeLibrary, ex.Message));
                if (pSDK != IntPtr.Zero)
                {
                    freeLibrary = NativeMethods.FreeLibrary(pSDK);
                    pSDK = IntPtr.Zero;
                    Logger.Instance.Info(ClassName, "VersionToStr", ", FreeLibrary() done in exception");
                }
                return "";
            }

            return version;

        ERROR_HANDLE:
            /*
             * kz760_msr5_house_keeping require this lib, if we always opened it, that developer could not upgrade
             */
            if (pSDK != IntPtr.Zero)
            {
                freeLibrary = NativeMethods.FreeLibrary(pSDK);
                pSDK = IntPtr.Zero;
                Logger.Instance.Info(ClassName, "VersionToStr", ", FreeLibrary() done in ERROR_HANDLE");
            }

            return "";
        }
        /// <summary>
        /// This starts the update on a thread-pool thread and returns at once. The outcome arrives
        /// later through ECallbackResult, from the library or, when the update fails here, with
        /// code -1.
        /// </summary>
        public void UpdateVersion(string sdkPath, string fwPath)
        {
            Task.Run(() => { _UpdateVersion(sdkPath, fwPath); });
        }
        /// <summary>
        /// Runs the whole update on the calling thread, so UpdateVersion wraps it in Task.Run.
        /// </summary>
        public void _UpdateVersion(string sdkPath, string fwPath)
        {
            if (this.isUpdating)
            {
                return;
            }

            // Set before any check, so each exit path below must clear it again.
            this.isUpdating = true;

            try
            {
                /*
                 * Set condition
                 */
                KeepAliveMonitor.Interval = new TimeSpan(0 /*hours*/, 0 /*minutes*/, 5 /*seconds*/);
                // Removing the handler before adding it means a repeated call never attaches it
                // twice.
                KeepAliveMonitor.Tick -= KeepAliveMonitor_Tick;
                KeepAliveMonitor.Tick += KeepAliveMonitor_Tick;
                KeepAliveMonitor.Start();

                // Both the library and the firmware file must exist and be non-empty before
                // anything is loaded.
                if (!File.Exists(sdkPath))
                {
                    goto ERROR_HANDLE;
                }

                if (new FileInfo(sdkPath).Length <= 0)
                {
                    goto ERROR_HANDLE;
                }

                if (!File.Exists(fwPath))
                {
                    goto ERROR_HANDLE;
                }

                if (new FileInfo(fwPath).Length <= 0)
                {
                    goto ERROR_HANDLE;
                }

                // A handle left from an earlier load is reused instead of loading again.
                if (_pSDK == IntPtr.Zero)
                {
                    _pSDK = NativeMethods.LoadLibrary(sdkPath);
                }

                if (_pSDK == IntPtr.Zero)
                {
                    goto ERROR_HANDLE;
                }

                /*
                 * PROCESS
                 */
                string folder = Path.GetDirectoryName(fwPath);
                // Only the folder is passed to the library, not the file name, so a firmware file
                // with another name is first moved to otaUpdate.dat in its own folder. For
                // example, C:\fw\a.bin becomes C:\fw\otaUpdate.dat and the library gets "C:\fw\".
                // If that target already exists, MoveTo throws and the catch below reports -1.
                if (Path.GetFileName(fwPath) != "otaUpdate.dat")
                {
                    FileInfo fi = new FileInfo(fwPath);
                    if (fi.Exists)
                    {
                        string destFile = Path.Combine(folder, "otaUpdate.dat");
                        fi.MoveTo(destFile);
                    }
                }

                // Unmanaged ANSI copy of the folder with a trailing backslash, freed by
                // FreeHGlobal once the update export has returned.
                IntPtr pFirmwareFolderPath = Marshal.StringToHGlobalAnsi(folder + "\\");

                /*
                 * Define callback function again, because function in this lib will call it automatically
                 */

                // ---------------------------
                IntPtr setCallbackSuccessPointer = NativeMethods.GetProcAddress(_pSDK, "SetCallbackSuccess");
                if (setCallbackSuccessPointer == IntPtr.Zero)
                {
                    goto ERROR_HANDLE;
                }

                // Each setter export is resolved, a handler delegate is stored in its field, and
                // the setter registers it; all three are registered before the update export is
                // called, so the library can report while it runs.
                setCallbackSuccess = (SetCallbackSuccess)Marshal.GetDelegateForFunctionPointer(setCallbackSuccessPointer, typeof(SetCallbackSuccess));
                cbSuccess = new CallbackSuccess(HandlerSuccess);
                setCallbackSuccess(cbSuccess);

                // ---------------------------
                IntPtr setCallbackProgressPointer = NativeMethods.GetProcAddress(_pSDK, "SetCallbackProgress");
                if (setCallbackProgressPointer == IntPtr.Zero)
                {
                    goto ERROR_HANDLE;
                }

                setCallbackProgress = (SetCallbackProgress)Marshal.GetDelegateForFunctionPointer(setCallbackProgressPointer, typeof(SetCallbackProgress));
                cbProgress = new CallbackProgress(HandlerProgress);
                setCallbackProgress(cbProgress);

                // ---------------------------
                IntPtr setCallbackErrorPointer = NativeMethods.GetProcAddress(_pSDK, "SetCallbackError");
                if (setCallbackErrorPointer == IntPtr.Zero)
                {
                    goto ERROR_HANDLE;
                }

                setCallbackError = (SetCallbackError)Marshal.GetDelegateForFunctionPointer(setCallbackErrorPointer, typeof(SetCallbackError));
                cbError = new CallbackError(HandlerError);
                setCallbackError(cbError);

                // ---------------------------
                IntPtr updateVersionPointer = NativeMethods.GetProcAddress(_pSDK, "UpdateVersion");
                if (updateVersionPointer == IntPtr.Zero)
                {
                    goto ERROR_HANDLE;
                }

                var updateVersion = (UpdateVersion)Marshal.GetDelegateForFunctionPointer(updateVersionPointer, typeof(UpdateVersion));
                // The folder pointer passed here stays valid until the FreeHGlobal call below.
                updateVersion(pFirmwareFolderPath);

                /*
                 * End define callback function again
                 */

                /*
                 * Clear callback
                 */
                setCallbackSuccess(null);
                setCallbackProgress(null);
                setCallbackError(null);

                // Runs after the three setters have been called with null, so the callbacks are
                // unregistered before the library is freed.
                Marshal.FreeHGlobal(pFirmwareFolderPath);

                /*
                 * kz760_msr5_house_keeping require this lib, if we always opened it, that developer could not upgrade
                 */
                if (_pSDK != IntPtr.Zero)
                {
                    NativeMethods.FreeLibrary(_pSDK);
                    _pSDK = IntPtr.Zero;
                    Logger.Instance.Info(ClassName, "_UpdateVersion", ", FreeLibrary() done");
                }


                // On success the flag is cleared and the timer stopped only after the library is
                // freed.
                this.isUpdating = false;
                KeepAliveMonitor.Stop();
                KeepAliveMonitor.Tick -= KeepAliveMonitor_Tick;
            }
            catch (Exception ex)
            {
                // On an exception the cleanup runs in the same order as on success, and the
                // failure is then reported as code -1 with the exception message.
                Logger.Instance.Error(ClassName, "_UpdateVersion", "Failed for {0}", ex.Message);

                KeepAliveMonitor.Stop();
                KeepAliveMonitor.Tick -= KeepAliveMonitor_Tick;

                /*
                 * kz760_msr5_house_keeping require this lib, if we always opened it, that developer could not upgrade
                 */
                if (_pSDK != IntPtr.Zero)
                {
                    NativeMethods.FreeLibrary(_pSDK);
                    _pSDK = IntPtr.Zero;
                    Logger.Instance.Info(ClassName, "_UpdateVersion", ", FreeLibrary() done in exception");
                }

                this.isUpdating = false;
                HandlerError(-1, ex.Message);
            }
            return;

        // Reached for a missing or empty file, a failed load or a missing setter or update export;
        // the flag is cleared and -1 is reported through the same event the library's errors use.
        ERROR_HANDLE:
            this.isUpdating = false;
            HandlerError(-1, "update not started");
        }
        /// <summary>
        /// Touches each stored callback so they are read while the update runs.
        /// </summary>
        private void KeepAliveMonitor_Tick(object sender, EventArgs e)
        {
            // use these variable to avoid garbage collection
            cbSuccess?.ToString();
            cbProgress?.ToString();
            cbError?.ToString();
        }

        /// <summary>
        /// Raises the event with isSuccess true and returns 0 to the library.
        /// </summary>
        private int HandlerSuccess(int code, string text)
        {
            ECallbackResult?.Invoke(true, code, text);
            Logger.Instance.Info(ClassName, "HandlerSuccess" + string.Format(", code: {0}, text: {1}", code, text) + System.Environment.NewLine);
            return 0;
        }

        /// <summary>
        /// Progress values are ignored; it only returns 0 to the library.
        /// </summary>
        private int HandlerProgress(int progress, int max)
        {
            return 0;
        }

        /// <summary>
        /// Used both as the library's error callback and here for failures with code -1; it raises
        /// the event with isSuccess false.
        /// </summary>
        private int HandlerError(int code, string text)
        {
            ECallbackResult?.Invoke(false, code, text);
            Logger.Instance.Info(ClassName, "HandlerError" + string.Format(", code: {0}, text: {1}", code, text) + System.Environment.NewLine);
            return 0;
        }

        #region Events listen
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            string caseString = e.Mode.ToString();

            Logger.Instance.Info(ClassName, "SystemEvents_PowerModeChanged", ", enter status: " + caseString);

            // Only a suspend acts: the compare is on the enum's name, and every other mode is only
            // logged.
            if (caseString == "Suspend")
            {
                // The setter delegates exist only after an update has resolved them, hence the
                // null-conditional calls; each clears a registered callback before
                // ForceStopUpgrade stops the update and frees the library.
                setCallbackSuccess?.Invoke(null);
                setCallbackProgress?.Invoke(null);
                setCallbackError?.Invoke(null);


                ForceStopUpgrade();
            }
        }
        #endregion
    }
}
