using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.MeetingAssistant.Upgrade;
using Evritra.Voice.VoiceEngine;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

// The records store, the engine and the settings are process-wide singletons that several test
// classes drive; the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeetingAssistant.Tests.Cloud
{
    /// <summary>
    /// The cloud jobs through the program's own classes against the cloud stand-in: the speech
    /// server and the update feed through the settings that name them (CuiBaseURL, UpdateServerURL),
    /// the offline transcription and the UDS sign-in and storage through their fixed https names.
    /// </summary>
    public class CloudJobsTests : IClassFixture<CloudServer>, IDisposable
    {
        /// <summary>
        /// The user handed to HistoryManager.Init; LoadUser's records folder holds one subfolder
        /// for them.
        /// </summary>
        private const string User = "cloud-user";
        private readonly CloudServer _server;
        /// <summary>
        /// Field initialisers run before the constructor body, so these hold the values from before
        /// this test changed them.
        /// </summary>
        private readonly string _oldCuiBaseURL = ConfigurationManager.AppSettings["CuiBaseURL"];
        private readonly string _oldRecordDir = MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.RecordDir);
        /// <summary>
        /// xunit builds a new instance per test, so each test gets a folder of its own.
        /// </summary>
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by Translate's handler while its polling loop reads it, so both sides lock on the
        /// list.
        /// </summary>
        private readonly List<ServiceTranslationEventArgs> _received = new List<ServiceTranslationEventArgs>();

        public CloudJobsTests(CloudServer server)
        {
            _server = server;
            Directory.CreateDirectory(_temp);
            CloudServer.SetAppSetting("CuiBaseURL", server.BaseUrl);
            CloudServer.SetAppSetting("UpdateServerURL", server.BaseUrl);
        }

        public void Dispose()
        {
            CloudServer.SetAppSetting("CuiBaseURL", _oldCuiBaseURL);
            CloudServer.SetAppSetting("UpdateServerURL", null);
            Environment.SetEnvironmentVariable("NATIVEMODEL_WAV", null);
            HistoryCloudSync.Instance.SetUserinfo(string.Empty, string.Empty);
            MeetingAssistantSetting.Instance.WriteSetting(MeetingAssistantSetting.SettingItem.RecordDir, _oldRecordDir);
            Directory.Delete(_temp, true);
        }

        /// <summary>
        /// The engine's sign-in to the speech server (its auth loop, asked again as on an account change).
        /// </summary>
        private static void SpeechSignIn()
        {
            using (var granted = new ManualResetEventSlim())
            {
                // Only a non-empty token counts as a granted sign-in.
                VoiceRecognizeController.CUITokenChanged handler = (anonymous, token) =>
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        granted.Set();
                    }
                };
                // Subscribed before Initial so a token raised during start-up is not missed.
                VoiceRecognizeController.Instance.ECUITokenChanged += handler;
                VoiceRecognizeController.Instance.Initial();
                VoiceRecognizeController.Instance.UpdateEvritraIdStatus();
                // The handler is removed whether or not the wait ran out, so no handler of this
                // test stays on the singleton.
                bool done = granted.Wait(TimeSpan.FromSeconds(30));
                VoiceRecognizeController.Instance.ECUITokenChanged -= handler;
                Assert.True(done, "no speech token");
            }
        }

        /// <summary>
        /// A translation from start to stop, wired as ViewModelManager wires SpeechServiceManager and
        /// the engine; ends when until() holds for the statuses received, or after 60 s.
        /// </summary>
        private void Translate(Func<List<ServiceTranslationEventArgs>, bool> until)
        {
            string wav = Path.Combine(_temp, "meeting.wav");
            File.WriteAllBytes(wav, CloudServer.StereoRecording());
            // Points the engine at the recording written above; Dispose clears the variable.
            Environment.SetEnvironmentVariable("NATIVEMODEL_WAV", wav);
            // The path of a message: the service asks the engine through toEngine, the engine's
            // "Translation" text messages come back through fromEngine to
            // ProcessTranslationMessage, and the statuses it raises land in _received.
            EventHandler<ClientMessage> toEngine = (sender, message) => VoiceEngineController.Instance.HandleClientMessage(message);
            EventHandler<EngineEventArgs> fromEngine = (sender, e) =>
            {
                if (e.Type == EngineEventType.TextMessage && e.Args is ServiceMessage message && message.Msg == "Translation")
                {
                    SpeechServiceManager.Instance.ProcessTranslationMessage(message, 0);
                }
            };
            EventHandler<ServiceTranslationEventArgs> received = (sender, e) =>
            {
                lock (_received)
                {
                    _received.Add(e);
                }
            };
            // Initial here is paired with UnInitial in the finally, and every handler added below
            // is removed there too.
            SpeechServiceManager.Instance.Initial();
            SpeechServiceManager.Instance.SendMessageToServiceEvent += toEngine;
            SpeechServiceManager.Instance.TranslationEvent += received;
            VoiceEngineController.Instance.EngineEvent += fromEngine;
            try
            {
                SpeechServiceManager.Instance.StartTranslation(new TranslationRequestData
                {
                    Source = InputSourceType.Mixing,
                    FromLanguage = "english",
                    ToLanguage = "chinese",
                    SaveingPathName = Path.Combine(_temp, "recorded.wav"),
                    CaptureDeviceName = "",
                    RenderDeviceName = "",
                });
                // 600 polls of 100 ms cap the wait at 60 s; until() runs under the lock, so the
                // list does not change while it reads.
                for (int i = 0; i < 600; i++)
                {
                    lock (_received)
                    {
                        if (until(_received))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
                // Stop is asked for whether until() held or the 60 s ran out, and must finish
                // within 30 s.
                Assert.True(SpeechServiceManager.Instance.StopTranslation().Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                SpeechServiceManager.Instance.SendMessageToServiceEvent -= toEngine;
                SpeechServiceManager.Instance.TranslationEvent -= received;
                VoiceEngineController.Instance.EngineEvent -= fromEngine;
                SpeechServiceManager.Instance.UnInitial();
            }
        }

        /// <summary>
        /// The test treats speaker "1" as the local side and "2" as the remote one.
        /// </summary>
        private static bool Final(ServiceTranslationEventArgs e, string channel) => e.IsEnd && e.SpeakerId == channel;

        [Fact]
        public void LiveTranslationRecognisesEachChannelIntoStatusMessagesUntilStopped()
        {
            _server.GiveBalance(600);
            SpeechSignIn();

            // Stopped while the other side speaks (half a second of its loud audio after the local
            // sentence): the server ends that sentence on stop and its result still arrives.
            int atStop = 0;
            Translate(received =>
            {
                // Skips to the local final sentence, then waits for five statuses louder than 5
                // from after it. atStop keeps the count at that moment: with the local final at
                // index 10 and loud statuses at 11 to 15, until() holds at 16 statuses and atStop
                // is 16.
                bool speaking = received.SkipWhile(e => !Final(e, "1")).Count(e => e.SoundIntensity > 5) >= 5;
                atStop = received.Count;
                return speaking;
            });

            Assert.Equal(EngineTranslationStatus.Running, _received.First().Data);
            // Live audio is cut into sentences at pauses, as it arrives, so the words of a sentence
            // may differ from run to run; each side gives its own final sentence.
            var local = _received.First(e => Final(e, "1"));
            var remote = _received.First(e => Final(e, "2"));
            Assert.False(string.IsNullOrEmpty(local.SourceText));
            // The test expects the target text to equal the source text, with the languages of the
            // request.
            Assert.Equal((local.SourceText, "english", "chinese"), (local.TargetText, local.SourceLang, local.TargetLang));
            Assert.False(string.IsNullOrEmpty(remote.SourceText));
            // Only a remote sentence that ended after the stop condition held passes this.
            Assert.True(_received.IndexOf(remote) >= atStop, "the remote sentence ended before the stop");
            Assert.Equal(EngineTranslationStatus.Stopped, _received.Last().Data);
            Assert.Null(_received.Last().ErrorMsg);
        }

        [Fact]
        public void TranslationWithoutBalanceEndsWithTheServersCause()
        {
            // Zero balance: the server refuses, and Translate stops at the first status that
            // carries an error.
            _server.GiveBalance(0);
            SpeechSignIn();

            Translate(received => received.Any(e => e.ErrorMsg != null));

            var error = _received.First(e => e.ErrorMsg != null);
            // The server's cause comes with the Stopped status, and no recognised text arrives at
            // all.
            Assert.Equal(("NO_BALANCE", EngineTranslationStatus.Stopped), (error.ErrorMsg, error.Data));
            Assert.DoesNotContain(_received, e => e.SourceText != null);
        }

        [Fact]
        public void BalanceIsNoneUntilTheServerGivesOne()
        {
            _server.GiveBalance(0);
            SpeechSignIn();
            // The recharge page opens and sells nothing.
            using (var client = new WebClient())
            {
                // DownloadString throws on an HTTP error status, so the recharge page must answer.
                client.DownloadString(HttpRequestAgent.GetWebpagePaymentAddress().Result);
            }
            BalanceManager.Instance.GetAvailableTimeAsync(true).Wait();
            // With no balance on the server the account shows 0.
            Assert.Equal(0, BalanceManager.Instance.CurrentAccount.BalValue);

            _server.GiveBalance(600);
            BalanceManager.Instance.GetAvailableTimeAsync(false).Wait();
            // With false the balance stays 0 even after the server gained one; the next call with
            // true reads 600 of type DEVICE_BAL.
            Assert.Equal(0, BalanceManager.Instance.CurrentAccount.BalValue);
            BalanceManager.Instance.GetAvailableTimeAsync(true).Wait();
            Assert.Equal((600, "DEVICE_BAL"), (BalanceManager.Instance.CurrentAccount.BalValue, BalanceManager.Instance.CurrentAccount.BalType));
        }

        [Fact]
        public void UpdateCheckFindsTheNewerVersionOfTheFeed()
        {
            // The feed offers 2.3.0 and the registry below is set to 2.2.9, so Check finds a newer
            // version.
            File.WriteAllText(_server.Feed, "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><meetingassistant>"
                + "<version>2.3.0</version><url>https://downloads.vendor.example/setup.exe</url><installArguments>/S</installArguments>"
                + "<forceUpdate>false</forceUpdate><updateContent lang=\"en-US\">Fixes</updateContent></meetingassistant></root>");
            // The private key name is read by reflection so the test writes the very key the
            // checker reads; writing under HKLM needs the rights to do so.
            string productKey = (string)typeof(RegistryManager).GetField("ProductKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(productKey))
            {
                object before = key.GetValue("version");
                key.SetValue("version", "2.2.9");
                try
                {
                    var checker = new UpgradeChecker();

                    Assert.True(checker.Check());
                    Assert.Equal(("2.3.0", "/S", "Fixes"), (checker.UpdateInfo.Version, checker.UpdateInfo.InstallArguments, checker.UpdateInfo.UpdateContents_en));
                }
                finally
                {
                    // Puts back the value from before the test, or removes it if there was none.
                    if (before == null)
                    {
                        key.DeleteValue("version", false);
                    }
                    else
                    {
                        key.SetValue("version", before);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the signed-in user's records from a records folder of this test, as at sign-in.
        /// </summary>
        private string LoadUser()
        {
            // A records folder inside this test's temp folder, put back by Dispose.
            MeetingAssistantSetting.Instance.WriteSetting(MeetingAssistantSetting.SettingItem.RecordDir, Path.Combine(_temp, "records"));
            using (var loaded = new ManualResetEventSlim())
            {
                // Subscribed before Init so the end of the load is not missed.
                HistoryManager.HistoryReloadHander handler = () => loaded.Set();
                HistoryManager.Instance.EHistoryLoadedHander += handler;
                HistoryManager.Instance.Init(User);
                bool done = loaded.Wait(TimeSpan.FromSeconds(30));
                HistoryManager.Instance.EHistoryLoadedHander -= handler;
                Assert.True(done);
            }
            // Single fails unless the store made exactly one user folder; the trailing slash lets
            // callers append file names.
            return Directory.GetDirectories(Path.Combine(_temp, "records")).Single() + "/";
        }

        [Fact]
        public void OfflineTranscriptionOfAStereoRecordingIsStoredAsTextOfBothSides()
        {
            _server.GiveBalance(600);
            SpeechSignIn();
            LoadUser();
            var item = HistoryManager.Instance.CreateMeeting(MeetingType.Recording);
            // StopRecording takes the recording from the temp path named by the item's ID, so the
            // stereo file is put there first.
            File.WriteAllBytes(Path.GetTempPath() + item.ItemID + ".wav", CloudServer.StereoRecording());
            Assert.Equal(HistoryErrorCode.Success, HistoryManager.Instance.StopRecording(item));
            var ended = new TaskCompletionSource<TranscriptionStatus>();
            // Set before OfflineTranscription so no end status is missed; TrySetResult keeps only
            // the first Completed or Failed of this item.
            HistoryManager.Instance.SetTranscriptionStatusHandler((meeting, process, status) =>
            {
                if (meeting.ItemID == item.ItemID && (status == TranscriptionStatus.Completed || status == TranscriptionStatus.Failed))
                {
                    ended.TrySetResult(status);
                }
            });

            Assert.Equal(HistoryErrorCode.Success, HistoryManager.Instance.OfflineTranscription(item, "english"));

            Assert.True(ended.Task.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal(TranscriptionStatus.Completed, ended.Task.Result);
            var text = HistoryManager.Instance.GetTranscription(item, "english");
            // Each channel is recognised into its own side, the local sentence first and starting
            // earlier.
            Assert.Equal(new[] { (SpeechSide.Local, "go forward ten meters"), (SpeechSide.Remote, "ten of clubs") },
                text.Select(s => (s.side, s.text)).ToArray());
            Assert.True(text[0].start < text[1].start);
        }

        private static HistoryProperty Meeting(string text)
        {
            var item = HistoryManager.Instance.CreateMeeting(MeetingType.Transcription);
            // A zero-filled wav of fixed length stands beside the text so StopTranscription finds
            // the meeting's audio.
            File.WriteAllBytes(Path.GetTempPath() + item.ItemID + ".wav", new byte[46 + 64 * 1000]);
            var content = new List<TranscriptionProperty> { new TranscriptionProperty { side = SpeechSide.Local, end = TimeSpan.FromSeconds(1), text = text } };
            // The meeting is stored with one local sentence ending at 1 s with the given text.
            Assert.Equal(HistoryErrorCode.Success, HistoryManager.Instance.StopTranscription(item, "english", content, true));
            return item;
        }

        /// <summary>
        /// One pass of the sync loop (which runs every five minutes while the cloud switch is on).
        /// </summary>
        private static void SyncPass()
        {
            // The loop's private pass is called by reflection; it must end within 60 s and report
            // true.
            var pass = (Task<bool>)typeof(HistoryCloudSync).GetMethod("SyncOneTimeAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(HistoryCloudSync.Instance, null);
            Assert.True(pass.Wait(TimeSpan.FromSeconds(60)) && pass.Result);
        }

        [Fact]
        public void CloudSyncMergesALocalAndACloudChangeAndHonoursADeletion()
        {
            string folder = LoadUser();
            var renamed = Meeting("first");
            var deleted = Meeting("second");
            // The account's sign-in, as the sync loop does it with the Evritra ID's credential and realm.
            Assert.True(UDSAuth.Instance.AuthorizeAsync("wust-" + Guid.NewGuid().ToString("N"), "cloud-test").Result);
            // The first pass puts both meetings and MeetingNotes.txt in the cloud, which the steps
            // below read back.
            SyncPass();
            // Another device of the account renames one meeting and deletes the other.
            var notes = JObject.Parse(File.ReadAllText(folder + "MeetingNotes.txt"));
            var content = (JArray)notes["content"];
            var other = content.Single(i => (string)i["itemID"] == renamed.ItemID);
            other["name"] = "renamed elsewhere";
            // Dated a minute ahead so the cloud's rename is newer than the local entry and wins
            // the merge.
            other["modified"] = HistoryListUtility.DateTimeToString(DateTime.Now.AddMinutes(1));
            content.Single(i => (string)i["itemID"] == deleted.ItemID).Remove();
            // The deletion travels as a trash entry holding the deletion time and item ID.
            notes["trash"] = new JArray(new JObject { ["deleted"] = HistoryListUtility.DateTimeToString(DateTime.Now), ["itemID"] = deleted.ItemID });
            Directory.CreateDirectory(Path.Combine(_temp, "other"));
            string otherNotes = Path.Combine(_temp, "other", "MeetingNotes.txt");
            File.WriteAllText(otherNotes, notes.ToString());
            // Uploading with the existing resource ID replaces the cloud copy of MeetingNotes.txt
            // rather than adding a second one.
            string notesId = UDSStoreController.Instance.ListFolder().Result.Single(f => f.name == "MeetingNotes.txt").resourceId;
            Assert.NotNull(UDSStoreController.Instance.UploadFile(otherNotes, notesId).Result);
            // And this device records a new meeting.
            var added = Meeting("third");

            SyncPass();

            var merged = JObject.Parse(File.ReadAllText(folder + "MeetingNotes.txt"));
            // The merge keeps the local new meeting and the cloud rename, and drops the deleted
            // one.
            Assert.Equal(new[] { added.Name, "renamed elsewhere" }.OrderBy(n => n), merged["content"].Select(i => (string)i["name"]).OrderBy(n => n));
            Assert.Equal(deleted.ItemID, (string)merged["trash"].Single()["itemID"]);
            // The deletion also removes the deleted meeting's text file locally.
            Assert.False(File.Exists(folder + deleted.ItemID + ".txt"));
            var cloud = UDSStoreController.Instance.ListFolder().Result;
            // The cloud holds the notes and the text of the two remaining meetings only.
            Assert.Equal(new[] { "MeetingNotes.txt", added.ItemID + ".txt", renamed.ItemID + ".txt" }.OrderBy(n => n), cloud.Select(f => f.name).OrderBy(n => n));
            // Equal hashes show the merged notes were uploaded back after the merge.
            Assert.Equal(UDSStoreController.Instance.GetFileHash(folder + "MeetingNotes.txt"), cloud.Single(f => f.name == "MeetingNotes.txt").hash);
        }
    }
}
