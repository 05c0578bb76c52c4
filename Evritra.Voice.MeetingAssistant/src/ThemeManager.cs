using System.Windows;

namespace Evritra.Voice.MeetingAssistant
{
    /// <summary>
    /// Follows the Windows high-contrast setting: while it is on, the brushes the views read from the
    /// application resources are the system colours.
    /// </summary>
    public static class ThemeManager
    {
        private static ResourceDictionary _highContrast;

        public static void OnHighContrastChanged()
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            if (_highContrast != null)
            {
                dictionaries.Remove(_highContrast);
                _highContrast = null;
            }
            if (SystemParameters.HighContrast)
            {
                _highContrast = new ResourceDictionary
                {
                    ["SettingView.CheckBox.Background"] = SystemColors.HighlightBrush,
                    ["SettingView.UpdateButton.CheckingUpdate.Background"] = SystemColors.GrayTextBrush,
                    ["TranslateView.Search.Background"] = SystemColors.HighlightBrush,
                    ["TranslateView.SearchFocus.Background"] = SystemColors.HotTrackBrush,
                    ["TranslateView.Highlight.Background"] = SystemColors.HighlightBrush
                };
                dictionaries.Add(_highContrast);
            }
        }
    }
}
