/*
 * Exercises the service end of the pipe. JSON built from ClientMessage objects is parsed by
 * ServerMessageController.ParseStringToMessage, then private handlers are reached by reflection to
 * check routing. A launch request for an unsigned file is followed into WinServiceController
 * through its log output, which an in-memory log4net appender captures. A message from a context
 * that never completed registration is checked not to reach MessageEventV2 subscribers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evritra.Voice.Common;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using MeetingAssistantService;
using Newtonsoft.Json;
using Xunit;

namespace MeetingAssistant.Tests.Service
{
    /// <summary>
    /// The service's side of the pipe: the app's messages as ServerMessageController parses and
    /// routes them, and WinServiceController's LaunchAppInUser behind the signature check.
    /// </summary>
    public class ServiceMessageTests
    {
        /// <summary>
        /// The message the app's updater sends to launch TMAUpdate.exe, on the wire as JSON.
        /// </summary>
        private static string LaunchAppInUserJson(string commandLine)
        {
            // The command line travels in Msg, and the content carries only the UnSerializable
            // flag.
            return JsonConvert.SerializeObject(new ClientMessage
            {
                Msg = commandLine,
                Content = new ContentData { UnSerializable = true },
                Command = "LaunchAppInUser"
            });
        }

        private static object Invoke(object target, string method, params object[] args)
        {
            // Looks up a non-public instance method by name on the target's runtime type and calls
            // it with the given arguments.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void ParseStringToMessage_ReadsTheAppsLaunchAppInUserMessage()
        {
            string json = LaunchAppInUserJson(@"C:\Users\u\AppData\Local\Evritra\Meeting Assistant\TMAUpdate.exe update_direct");

            Assert.True(ServerMessageController.ParseStringToMessage(json, out ClientMessage message));

            Assert.Equal("LaunchAppInUser", message.Command);
            // Parsing keeps the whole command line, path and arguments together, in Msg.
            Assert.Equal(@"C:\Users\u\AppData\Local\Evritra\Meeting Assistant\TMAUpdate.exe update_direct", message.Msg);
            Assert.True(message.Content.UnSerializable);
        }

        [Fact]
        public void ParseStringToMessage_RebuildsRegisterContentAsItsClientType()
        {
            string json = JsonConvert.SerializeObject(new ClientMessage
            {
                Msg = "Connect",
                Command = "Connect_Register",
                Content = new ContentData { Name = "ChannelClient", Content = ClientType.MeetingAssistant, ContentType = typeof(ClientType) }
            });

            Assert.True(ServerMessageController.ParseStringToMessage(json, out ClientMessage message));

            Assert.Equal(ClientType.MeetingAssistant, Assert.IsType<ClientType>(message.Content.Content));
        }

        [Fact]
        public void ParseStringToMessage_RefusesTypedContentWithoutItsType()
        {
            // Content is present but has no ContentType; the parse is expected to fail and to
            // leave message null.
            string json = "{\"Msg\":\"x\",\"Command\":\"LaunchAppInUser\",\"Content\":{\"Content\":\"y\"}}";

            Assert.False(ServerMessageController.ParseStringToMessage(json, out ClientMessage message));
            Assert.Null(message);
        }

        [Fact]
        public void LaunchAppInUser_SplitsPathFromArgumentsAndRefusesAnUntrustedFile()
        {
            // The folder name contains spaces, so when the logged path matches exe below, it shows
            // the path was split from update_direct at the right place.
            string folder = Path.Combine(Path.GetTempPath(), "Meeting Assistant " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(folder, "TMAUpdate.exe");
            // A two-byte file that carries no signature, so verification has to fail.
            File.WriteAllBytes(exe, new byte[] { 0x4D, 0x5A });
            var log = new MemoryAppender();
            // The appender goes on the log4net logger named after Evritra.Voice.Common.Logger in
            // that assembly's repository. Marking the hierarchy configured and setting the level
            // to All lets every event reach the MemoryAppender.
            var logger = (log4net.Repository.Hierarchy.Logger)((Hierarchy)log4net.LogManager.GetRepository(typeof(Evritra.Voice.Common.Logger).Assembly)).GetLogger(typeof(Evritra.Voice.Common.Logger).FullName);
            logger.Hierarchy.Configured = true;
            logger.Level = Level.All;
            logger.AddAppender(log);
            try
            {
                Assert.True(ServerMessageController.ParseStringToMessage(LaunchAppInUserJson(exe + " update_direct"), out ClientMessage message));
                object service = typeof(ServerMessageController).Assembly.GetType("MeetingAssistantService.WinServiceController").GetProperty("Instance").GetValue(null);

                // Calls the service's private handler as if the registered app had sent the
                // message with serial 1.
                Invoke(service, "OnClientMessageV2", ClientType.MeetingAssistant, message, (ushort)1);

                string[] lines = log.GetEvents().Select(e => e.RenderedMessage).ToArray();
                Assert.Contains(lines, l => l.EndsWith("Signature verification failed, filePath=" + exe));
                // Any logged line containing Result=true fails the test, in addition to the
                // required signature failure line.
                Assert.DoesNotContain(lines, l => l.Contains("Result=true"));
            }
            finally
            {
                logger.RemoveAppender(log);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OnlyARegisteredClientReachesTheService()
        {
            var refused = new ClientContext();
            var neverRegistered = new ClientContext();
            int forwarded = 0;
            // Counts every message the controller passes on to MessageEventV2 subscribers.
            MessageEventHanderV2 count = (type, msg, serial) => forwarded++;
            ServerMessageController.Instance.MessageEventV2 += count;
            try
            {
                Assert.True(ServerMessageController.ParseStringToMessage(JsonConvert.SerializeObject(new ClientMessage
                {
                    Msg = "Connect",
                    Command = "Connect_Register",
                    Content = new ContentData { Content = ClientType.MeetingAssistant, ContentType = typeof(ClientType) }
                }), out ClientMessage register));
                Assert.True(ServerMessageController.ParseStringToMessage(LaunchAppInUserJson("/tmp/TMAUpdate.exe update_direct"), out ClientMessage launch));

                // No signed program stands behind this context's pipe, so its registration is refused.
                Invoke(ServerMessageController.Instance, "ParseChannelMessageV2", refused, register, (ushort)1);
                // This context sends a launch request without ever registering, and it must not be
                // forwarded either.
                Invoke(ServerMessageController.Instance, "ParseChannelMessageV2", neverRegistered, launch, (ushort)2);

                Assert.False(refused.IsRegistered);
                Assert.Equal(0, forwarded);
            }
            finally
            {
                // Detached in finally so the shared singleton stops counting for later tests.
                ServerMessageController.Instance.MessageEventV2 -= count;
            }
        }
    }
}
