/*
 * Checks that LocalDateTimeHelper rewrites #-#time:...#-# tags into the local short date and time,
 * and that a three-field LanguagesConfigItem survives a parse and print round trip.
 */
using System;
using System.Globalization;
using System.Threading;
using Evritra.Voice.Common;
using Xunit;

namespace MeetingAssistant.Tests.Common
{
    public class TextFormatTests
    {
        [Fact]
        public void TimeTagsAreReplacedByLocalDateAndTime()
        {
            // The tags are written for a Chinese system; dates are read in its culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Set before anything is parsed; the finally block restores the thread's culture so
            // later tests on this thread keep their own.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            try
            {
                string text = "会议定在#-#time:08:30#-#开始，#-#time:2024年3月5日14:05#-#结束";

                Assert.True(LocalDateTimeHelper.IsTimeProtocol(text));
                string formatted = LocalDateTimeHelper.GetTimeProtocolFormatText(text);

                // Convert.ToDateTime gives a time-only string today's date, so the expected text
                // is built the same way: converted to local time, then short date, two spaces,
                // short time.
                DateTime start = Convert.ToDateTime("08:30").ToLocalTime();
                DateTime end = new DateTime(2024, 3, 5, 14, 5, 0).ToLocalTime();
                Assert.Equal("会议定在" + start.ToShortDateString() + "  " + start.ToShortTimeString() + "开始，"
                    + end.ToShortDateString() + "  " + end.ToShortTimeString() + "结束", formatted);
                Assert.False(LocalDateTimeHelper.IsTimeProtocol("08:30 开始"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LanguageItemRoundTripsAndShortTextGivesEmptyItem()
        {
            var item = LanguagesConfigItem.Parse("zh-CN,Chinese,中文");
            Assert.Equal("zh-CN", item.ID);
            Assert.Equal("中文", item.NativeName);
            Assert.Equal("zh-CN,Chinese,中文", item.ToString());

            // With two fields instead of three, Parse gives an item with a null ID that prints as
            // an empty string.
            var partial = LanguagesConfigItem.Parse("en-US,English");
            Assert.Null(partial.ID);
            Assert.Equal("", partial.ToString());
        }
    }
}
