/*
 * Sets the app up for Windows toast notifications by placing a Start Menu shortcut that carries
 * the app user model ID and a toast activator CLSID. It also registers the running executable as
 * the local COM server for that CLSID. Create is the only public entry: it does the shortcut and
 * registry work first, then calls NotificationActivator.Initialize. The shortcut file, named from
 * DefaultHeader in the per-user Start Menu folder, marks that setup has already run.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Evritra.Voice.VoiceViewModel.Common
{
    public class ShortCutCreator
    {
        public const string APP_ID = "evritra.mta";
        public static string DefaultHeader = StringResources.ApplicationName;
        public const string DefaultImagePath = "";
        
        public static void Create()
        {
            RegisterAppForNotificationSupport();
            NotificationActivator.Initialize();
        }

        private static void RegisterAppForNotificationSupport()
        {
            var shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\Evritra\";
            var directoryInfo = new DirectoryInfo(shortcutPath);
            if(!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            // The file name comes from DefaultHeader, so a different application name creates a
            // new shortcut and repeats the registration.
            shortcutPath += DefaultHeader + ".lnk";
            // Both the shortcut and the COM registration happen only when the .lnk is missing, so
            // an existing shortcut skips both steps.
            if (!File.Exists(shortcutPath))
            {
                // MainModule.FileName is the full path of the running executable, so the shortcut
                // target and the LocalServer32 entry both point at the copy that ran setup.
                string rootPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                InstallShortcut(shortcutPath, rootPath);
                RegisterComServer(rootPath);
            }
        }

        private static void RegisterComServer(string exePath)
        {
            try
            {
                // The doubled braces emit literal braces around the GUID, giving a key of the form
                // CLSID\{guid}\LocalServer32.
                var regString = String.Format("SOFTWARE\\Classes\\CLSID\\{{{0}}}\\LocalServer32", typeof(NotificationActivator).GUID);
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString);
                key.SetValue(null, exePath);
            }
            catch (Exception ex)
            {
                // Registry failures are logged and swallowed, so Create still goes on to
                // initialize the activator.
                Logger.Instance.Error("ShortCutCreator", "RegisterComServer", "Failed for {0}", ex.Message);
            }
        }

        private static void InstallShortcut(string shortcutPath, string exePath)
        {
            var shellLink = (IShellLinkW)new CShellLink();
            shellLink.SetPath(exePath);

            // Get property store 
            var propertyStore = (IPropertyStore)shellLink;

            var appUserModelId = new PropVariantHelper();
            appUserModelId.SetValue(APP_ID);
            var propertyKey = PROPERTYKEY.AppUserModel_ID;
            var propVariant = appUserModelId.Propvariant;
            propertyStore.SetValue(ref propertyKey, ref propVariant);

            var tip = new PropVariantHelper()
            {
                VarType = VarEnum.VT_CLSID
            };
            tip.SetValue(typeof(NotificationActivator).GUID);
            propertyKey = PROPERTYKEY.AppUserModel_ToastActivatorCLSID;
            propVariant = tip.Propvariant;
            // Windows reads this CLSID from the shortcut to start the COM activator when the user
            // clicks a toast.
            propertyStore.SetValue(ref propertyKey, ref propVariant);

            // Commit the shortcut to disk 
            var file = (IPersistFile)shellLink;
            // Passing true to Save makes the saved path the link object's current file.
            file.Save(shortcutPath, true);
        }
    }
}
