// For formatting local time in speech protocol
using System.Text.RegularExpressions;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Replaces time markers written as #-#time:...#-# inside a message with the local short date
    /// and short time. IsTimeProtocol only detects whether any #-#name:value#-# marker is present.
    /// </summary>
    public static class LocalDateTimeHelper
    {
        private const string _ClassName = "LocalDateTimeHelper";

        /// <summary>
        /// Matches a lowercase name, a colon, 1 to 16 characters of any kind, and a closing #-#. It
        /// is used only for detection, never for replacement.
        /// </summary>
        private const string _HintProtocolTimePattern = @"(#-#[a-z]{1,}:[\w\W]{1,16}#-#)";
        /// <summary>
        /// Matches HH:mm only, for example #-#time:09:30#-#; the two other patterns add month and
        /// day, then year, using their Chinese suffix characters.
        /// </summary>
        private const string _HHmmTimePattern = @"(#-#time:[\d]{2}[:][\d]{2}#-#)";
        private const string _MMDDHHmmPattern = @"(#-#time:[\d]{1,2}月[\d]{1,2}日[\d]{2}[:][\d]{2}#-#)";
        private const string _YYYYMMDDHHmmPattern = @"#-#time:[\d]{4}年[\d]{1,2}月[\d]{1,2}日[\d]{2}[:][\d]{2}#-#";

        public static bool IsTimeProtocol(string message)
        {
            if (message == null)
            {
                return false;
            }
            return Regex.IsMatch(message, _HintProtocolTimePattern);
        }

        /// <summary>
        /// Applies the three replacements in this order: HH:mm, then month-day, then
        /// year-month-day. Each pattern needs "#-#time:" directly followed by its own shape, so a
        /// marker can match only one of them. Replaced text no longer contains #-#, so later passes
        /// cannot match it again. Null, empty or whitespace input returns "".
        /// </summary>
        public static string GetTimeProtocolFormatText(string message)
        {
            return GetYYYYMMDDHHMMTimeFormatText(GetMMDDHHMMTimeFormatText(GetHHMMTimeFormatText(message)));
        }

        public static string GetHHMMTimeFormatText(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return "";
            }

            MatchEvaluator hHMMTimeFormatDelegate = new MatchEvaluator(HHMMTimeFormat);
            return Regex.Replace(message, _HHmmTimePattern, hHMMTimeFormatDelegate);
        }

        public static string GetMMDDHHMMTimeFormatText(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return "";
            }

            MatchEvaluator mMDDHHMMatchEvaluator = new MatchEvaluator(MMDDHHMMTimeFormat);
            return Regex.Replace(message, _MMDDHHmmPattern, mMDDHHMMatchEvaluator);
        }

        public static string GetYYYYMMDDHHMMTimeFormatText(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return "";
            }

            MatchEvaluator yYYYMMDDHHMMMatchEvaluator = new MatchEvaluator(YYYYMMDDHHMMTimeFormat);
            return Regex.Replace(message, _YYYYMMDDHHmmPattern, yYYYMMDDHHMMMatchEvaluator);
        }

        /// <summary>
        /// Substring(3, 4) reads the name after the leading #-#, which the pattern already fixes as
        /// "time". Characters 8 to 12 hold HH:mm: "#-#time:09:30#-#" yields "09:30", which parses
        /// as today at 09:30. The parsed value has unspecified kind, so ToLocalTime treats it as
        /// UTC; on a UTC+8 machine the text becomes today's short date, two spaces, then 17:30. If
        /// parsing fails, the marker is kept unchanged.
        /// </summary>
        private static string HHMMTimeFormat(Match match)
        {
            string item = match.Value.Substring(3, 4);
            string value = string.Empty;
            if ("time" == item)
            {
                try
                {
                    string dateStr = match.Value.Substring(8, 5);
                    var time = System.Convert.ToDateTime(dateStr);
                    time = time.ToLocalTime();
                    string date = time.ToShortDateString();
                    time = System.Convert.ToDateTime(dateStr);
                    time = time.ToLocalTime();
                    value = date + @"  " + time.ToShortTimeString();
                }
                catch
                {
                    value = match.Value;
                    Logger.Instance.Error(_ClassName, "HHMMTimeFormat parser error");
                }
            }
            return value;
        }

        /// <summary>
        /// Length - 11 removes the 8-character "#-#time:" prefix and the 3-character suffix. For
        /// "#-#time:3月5日10:30#-#" (20 characters), it takes the 9 characters starting at index 8.
        /// Parsing uses the current culture, and the UTC-to-local shift works the same way as in
        /// HHMMTimeFormat.
        /// </summary>
        private static string MMDDHHMMTimeFormat(Match match)
        {
            string item = match.Value.Substring(3, 4);
            string value = string.Empty;
            if ("time" == item)
            {
                try
                {
                    int length = match.Value.Length - 11;
                    string dateStr = match.Value.Substring(8, length);
                    var time = System.Convert.ToDateTime(dateStr);
                    time = time.ToLocalTime();
                    string date = time.ToShortDateString();
                    time = System.Convert.ToDateTime(dateStr);
                    time = time.ToLocalTime();
                    value = date + @"  " + time.ToShortTimeString();
                }
                catch
                {
                    value = match.Value;
                    Logger.Instance.Error(_ClassName, "MMDDHHMMTimeFormat parser error");
                }
            }
            return value;
        }

        /// <summary>
        /// Slices the marker the same way as the month-day form, keeping the year, month, day and
        /// HH:mm text between the prefix and the suffix. If parsing fails, the marker is returned
        /// unchanged.
        /// </summary>
        private static string YYYYMMDDHHMMTimeFormat(Match match)
        {
            string item = match.Value.Substring(3, 4);
            string value = string.Empty;
            if ("time" == item)
            {
                try
                {
                    int length = match.Value.Length - 11;
                    string dateStr = match.Value.Substring(8, length);
                    var time = System.Convert.ToDateTime(dateStr);
                    time = time.ToLocalTime();
                    string date = time.ToShortDateString();
                    time = System.Convert.ToDateTime(dateStr);
                    time = time.ToLocalTime();
                    value = date + @"  " + time.ToShortTimeString();
                }
                catch
                {
                    value = match.Value;
                    Logger.Instance.Error(_ClassName, "YYYYMMDDHHMMTimeFormat parser error");
                }
            }
            return value;
        }
    }
}
