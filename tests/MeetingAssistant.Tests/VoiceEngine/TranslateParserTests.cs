/*
 * Feeds JSON strings to the TranslateParser singleton. A speech result becomes a translation item,
 * a config becomes languages and services, and a field list becomes scene-name pairs. Bad input of
 * each kind gives null rather than an exception. The parser remembers which sentences it has seen,
 * so each test uses sentence ids that no other test uses.
 */
using System.Linq;
using Evritra.Voice.VoiceEngine;
using Xunit;

namespace MeetingAssistant.Tests.VoiceEngine
{
    /// <summary>
    /// The speech server's result payload (as VsiClient hands it on), its configuration and its
    /// field list, read by the engine's parser.
    /// </summary>
    [Collection("VoiceEngine")]
    public class TranslateParserTests
    {
        /// <summary>
        /// Builds one result payload. finished is inserted without quotes, so the default false and
        /// the value true are JSON booleans.
        /// </summary>
        private static string Result(string sentenceId, int channel, string finished = "false")
        {
            return "{\"channelId\":" + channel + ",\"sentenceId\":\"" + sentenceId + "\",\"seq\":\"2\",\"finished\":" + finished + ","
                + "\"source\":{\"language\":\"chinese\",\"text\":\"你好\"},\"target\":{\"language\":\"english\",\"text\":\"Hello\"},"
                + "\"cur_offset\":1500,\"cur_time\":636000000000000000,\"dialogid\":\"d-1\"}";
        }

        [Fact]
        public void ServerResultBecomesTranslationItemKeyedBySentenceAndChannel()
        {
            var item = TranslateParser.Instance.ParseResult(Result("s41", 2));

            Assert.Equal("你好", item.SourceText);
            Assert.Equal("Hello", item.TargetText);
            Assert.Equal("chinese", item.SourceLang);
            Assert.Equal("english", item.Targetlang);
            // The item's sentence id is the server's id with the channel appended: s41 and 2 give
            // s412, so the same sentence on two channels stays apart.
            Assert.Equal("s412", item.SentenceId);
            Assert.Equal("2", item.SpeakerId);
            Assert.Equal("2", item.SequenceID);
            Assert.Equal("d-1", item.DislodId);
            Assert.False(item.IsEnd);
            // cur_offset is read as milliseconds: 1500 gives 1.5 seconds.
            Assert.Equal(1.5, item.CurrentOffset.TotalSeconds);
            // cur_time is used directly as ticks.
            Assert.Equal(636000000000000000, item.CurrentTime.Ticks);
            Assert.True(item.IsNew);
        }

        [Fact]
        public void OnlyFirstResultOfSentenceIsNew()
        {
            // The first result for s42 on channel 1 is new. The second result for the same key is
            // not new, even though it finishes the sentence. The different sentence s43 is new
            // again.
            Assert.True(TranslateParser.Instance.ParseResult(Result("s42", 1)).IsNew);
            Assert.False(TranslateParser.Instance.ParseResult(Result("s42", 1, "true")).IsNew);
            Assert.True(TranslateParser.Instance.ParseResult(Result("s43", 1)).IsNew);
        }

        /// <summary>
        /// The cases are empty text, a finished flag that is neither true nor false, and text that
        /// is not JSON at all.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("{\"sentenceId\":\"s44\",\"finished\":\"maybe\"}")]
        [InlineData("not json")]
        public void BadResultGivesNull(string message)
        {
            Assert.Null(TranslateParser.Instance.ParseResult(message));
        }

        [Fact]
        public void ConfigKeepsChineseAndEnglishAndOneServicePerLanguagePair()
        {
            string config = "{\"language\":[{\"id\":\"chinese\",\"name\":\"Chinese\",\"nativeName\":\"中文\"},"
                + "{\"id\":\"japanese\",\"name\":\"Japanese\",\"nativeName\":\"日本語\"},{\"id\":\"English\",\"name\":\"English\",\"nativeName\":\"English\"}],"
                + "\"service\":[{\"id\":\"7\",\"type\":\"lcui\",\"description\":\"d\",\"support\":[{\"source\":\"chinese\",\"target\":\"english\"},"
                + "{\"source\":\"english\",\"target\":\"chinese\"}]},{\"id\":\"8\",\"type\":\"ms\"}],"
                + "\"defaultservice\":{\"id\":\"1\",\"type\":\"lcui\",\"description\":\"default\"}}";

            var data = TranslateParser.Instance.ParseConfigInfo(config);

            // Of the three languages only chinese and English are kept, with their ids as given;
            // japanese is dropped.
            Assert.Equal(new[] { "chinese", "English" }, data.FromLanguages.Select(l => l.ID));
            Assert.Equal("中文", data.FromLanguages[0].NativeName);
            // The target languages are the very same list object as the source languages.
            Assert.Same(data.FromLanguages, data.ToLanguages);
            // Each supported pair of service 7 becomes its own entry. Service 8 has no support
            // list and adds none.
            Assert.Equal(new[] { "chinese>english", "english>chinese" }, data.TransServices.Select(s => s.srcLang + ">" + s.dstlang));
            Assert.All(data.TransServices, s => Assert.Equal("7", s.serviceId));
            Assert.Equal("1", data.DefaultTransService.serviceId);
            // Config text that does not parse gives null.
            Assert.Null(TranslateParser.Instance.ParseConfigInfo("{broken"));
        }

        [Fact]
        public void FieldListSkipsEntriesWithoutSceneOrName()
        {
            var fields = TranslateParser.Instance.ParseTranscribeField(
                "{\"data\":[{\"scene\":\"medical\",\"name\":\"医疗\"},{\"scene\":\"law\"},{\"scene\":\"it\",\"name\":\"信息技术\"}]}");

            // The law entry has no name and is skipped; the other two keep their order.
            Assert.Equal(new[] { "medical=医疗", "it=信息技术" }, fields.Select(f => f.Key + "=" + f.Value));
            // Without a data array the result is null, not an empty list.
            Assert.Null(TranslateParser.Instance.ParseTranscribeField("{\"list\":[]}"));
        }
    }
}
