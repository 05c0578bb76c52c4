using System.Globalization;
using System.Threading;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The UI language of the program: the one stored in the settings, else the system's.
    /// </summary>
    public static class CultureInfoManager
    {
        private static CultureInfo _currentUICulture = CultureInfo.CurrentUICulture;

        public static CultureInfo CurrentUICulture => _currentUICulture;

        public static void Init()
        {
            string language = ClientConfigManager.Instance.Read(ConfigStrings.SettingSection, ConfigStrings.Key_Language);
            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    _currentUICulture = new CultureInfo(language);
                }
                catch (CultureNotFoundException)
                {
                    Logger.Instance.Warn(nameof(CultureInfoManager), "Init", $"unknown language {language}");
                }
            }
        }

        public static void SetProductCulture(CultureInfo culture)
        {
            _currentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
