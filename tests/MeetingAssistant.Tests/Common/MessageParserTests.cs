/*
 * Serializes ClientMessage objects with Json.NET and parses them back with
 * MessageParser.ParseStringToMessage, which uses ContentData.ContentType to rebuild the content.
 * An accepted type comes back as itself, and a type the parser does not accept makes the parse
 * return false with a null message.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using Xunit;

namespace MeetingAssistant.Tests.Common
{
    public class MessageParserTests
    {
        [Fact]
        public void ClientMessageWithTypedContentIsParsedBack()
        {
            var request = new TranslationRequestData { FromLanguage = "zh-CN", ToLanguage = "en-US" };
            var message = new ClientMessage
            {
                Msg = "Translation",
                Command = "Translation_Start",
                Content = new ContentData { Name = "Start", Content = request, ContentType = typeof(TranslationRequestData) },
            };

            Assert.True(MessageParser.ParseStringToMessage(JsonConvert.SerializeObject(message), out ClientMessage parsed));

            Assert.Equal("Translation_Start", parsed.Command);
            // IsType proves that Content was rebuilt as the type named by ContentType, not only
            // that its fields match.
            var content = Assert.IsType<TranslationRequestData>(parsed.Content.Content);
            Assert.Equal("zh-CN", content.FromLanguage);
            Assert.Equal("en-US", content.ToLanguage);
        }

        [Fact]
        public void PlainTextContentIsParsedBack()
        {
            var message = new ClientMessage
            {
                Msg = "Connect",
                Content = new ContentData { Content = "meeting notes", ContentType = typeof(string) },
            };

            Assert.True(MessageParser.ParseStringToMessage(JsonConvert.SerializeObject(message), out ClientMessage parsed));
            // String content comes back as a plain string.
            Assert.Equal("meeting notes", parsed.Content.Content);
        }

        [Fact]
        public void ContentTypeOutsideTheAllowListIsRefused()
        {
            var message = new ClientMessage
            {
                Msg = "Connect",
                Content = new ContentData { Content = "x", ContentType = typeof(System.IO.FileInfo) },
            };

            // FileInfo is not an accepted content type, so the parse returns false and sets the
            // out message to null.
            Assert.False(MessageParser.ParseStringToMessage(JsonConvert.SerializeObject(message), out ClientMessage parsed));
            Assert.Null(parsed);
        }
    }
}
