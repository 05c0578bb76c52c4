/*
 * Drives the records store through HistoryManager as the program does, using mManager, mRecordDir
 * and Load inherited from RecordsStoreTestBase. Tests create folders and meetings and stop
 * transcriptions, recordings and translations. They then check the returned error codes, the
 * in-memory tree, the files in the user's folder and the MeetingNotes.txt index. Transcription()
 * is the shared step: it creates a meeting, writes audio named by the item ID to the temp path and
 * stops the meeting. Later tests reload with Load and compare trees, or read the list while
 * another thread reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MeetingAssistant.Tests.HistoryStore
{
    /// <summary>
    /// The records store as the program drives it: the records folder comes from the settings,
    /// HistoryManager.Init loads the (anonymous) user's store, then the jobs run on it.
    /// Each test gets its own records folder.
    /// </summary>
    public class HistoryManagerTests : RecordsStoreTestBase
    {
        /// <summary>
        /// Init loads one user's store, so the records folder holds a single user folder and Single
        /// throws otherwise; the trailing slash lets file names be appended directly.
        /// </summary>
        private string UserFolder => Directory.GetDirectories(mRecordDir).Single() + "/";

        /// <summary>
        /// One sentence per side, with millisecond timings the read-back and export checks rely on.
        /// </summary>
        private static List<TranscriptionProperty> Sentences() => new List<TranscriptionProperty>
        {
            new TranscriptionProperty { side = SpeechSide.Local, start = TimeSpan.Zero, end = TimeSpan.FromMilliseconds(3453), text = "今天讨论新版本" },
            new TranscriptionProperty { side = SpeechSide.Remote, start = TimeSpan.FromMilliseconds(3456), end = TimeSpan.FromMilliseconds(8876), text = "好的，我们先看进度。" },
        };

        /// <summary>
        /// A live transcription as the meeting view ends it: audio recorded to the temp WAV, then stopped.
        /// </summary>
        private HistoryProperty Transcription()
        {
            var item = mManager.CreateMeeting(MeetingType.Transcription);
            // A 46-byte header plus 64,000 data bytes; at 16 kHz, 16-bit stereo (64,000 bytes per
            // second) that is the one second of duration the first test expects.
            File.WriteAllBytes(Path.GetTempPath() + item.ItemID + ".wav", new byte[46 + 64 * 1000]);
            // The audio file must already exist, since the stop is expected to store it with the
            // meeting.
            Assert.Equal(HistoryErrorCode.Success, mManager.StopTranscription(item, "zh-CN", Sentences(), true));
            return item;
        }

        [Fact]
        public void TranscriptionIsStoredWithItsAudioAndReadBack()
        {
            var item = Transcription();

            Assert.StartsWith(StringResources.Records_TypeTranscription + "-", item.Name);
            // Stopping the transcription leaves no meeting marked as ongoing.
            Assert.Null(HistoryListUtility.OnGoingItem);
            Assert.Equal(TimeSpan.FromSeconds(1), item.Duration);
            Assert.True(mManager.ExistAudioFile(item));
            Assert.Equal(new[] { "zh-CN" }, mManager.ExistTranscriptionList(item));
            var read = mManager.GetTranscription(item, "zh-CN");
            Assert.Equal(new[] { SpeechSide.Local, SpeechSide.Remote }, read.Select(s => s.side).ToArray());
            Assert.Equal(new[] { "今天讨论新版本", "好的，我们先看进度。" }, read.Select(s => s.text));
            Assert.Equal(TimeSpan.FromMilliseconds(3456), read[1].start);
            Assert.Equal(TimeSpan.FromMilliseconds(8876), read[1].end);
        }

        [Fact]
        public void MeetingIsRenamedMovedIntoFolderAndDeletedToTrash()
        {
            var (folder, code) = mManager.CreateFolder("项目A");
            Assert.Equal(HistoryErrorCode.Success, code);
            var item = Transcription();

            Assert.Equal(HistoryErrorCode.Success, mManager.MeetingRename(item, "周会"));
            Assert.Equal(HistoryErrorCode.Success, mManager.Move(item, "项目A"));
            // Same, not Equal: the meeting's folder is the very object CreateFolder returned.
            Assert.Same(folder, mManager.GetFolder(item));
            // Moving takes the meeting off the top level, so only the folder remains there.
            Assert.Equal(new[] { folder }, mManager.GetHistory());
            Assert.Equal("周会", folder.SubItems.Single().Name);

            // Files are named by item ID, not display name, so the rename left them in place.
            string text = UserFolder + item.ItemID + ".txt";
            string audio = UserFolder + item.ItemID + ".wav";
            Assert.True(File.Exists(text) && File.Exists(audio));
            Assert.Equal(HistoryErrorCode.Success, mManager.MeetingDelete(item));
            Assert.False(File.Exists(text) || File.Exists(audio));
            Assert.Empty(folder.SubItems);
            var notes = JObject.Parse(File.ReadAllText(UserFolder + "MeetingNotes.txt"));
            // Deleting removes both files and the folder entry and records the meeting's ID under
            // trash in the notes index.
            Assert.Equal(item.ItemID, (string)notes["trash"].Single()["itemID"]);
        }

        [Fact]
        public void TakenEmptyOrUnknownNamesAreRefusedWithTheirCodes()
        {
            mManager.CreateFolder("项目A");
            mManager.CreateFolder("项目B");
            var first = Transcription();
            var second = Transcription();

            // Item2 is the code half of the returned tuple.
            Assert.Equal(HistoryErrorCode.NameEmpty, mManager.CreateFolder("").Item2);
            Assert.Equal(HistoryErrorCode.NameExist, mManager.CreateFolder("项目A").Item2);
            var folderB = mManager.GetHistory(MeetingType.Folder).Single(f => f.Name == "项目B");
            Assert.Equal(HistoryErrorCode.NameExist, mManager.FolderRename(folderB, "项目A"));
            Assert.Equal(HistoryErrorCode.NameExist, mManager.MeetingRename(second, first.Name));
            // A null name is refused with the same code as an empty one.
            Assert.Equal(HistoryErrorCode.NameEmpty, mManager.MeetingRename(second, null));
            Assert.Equal(HistoryErrorCode.FolderNotExist, mManager.Move(second, "项目C"));

            var ongoing = mManager.CreateMeeting(MeetingType.Recording);
            Assert.Equal(HistoryErrorCode.MeetingIsRecording, mManager.MeetingDelete(ongoing));
            // The refused rename left folder B's name unchanged.
            Assert.Equal("项目B", folderB.Name);
            Assert.Contains(ongoing, mManager.GetHistory());

            // A folder holding the ongoing meeting behind a finished one is refused before any
            // of its meetings lose their files.
            var folderA = mManager.GetHistory(MeetingType.Folder).Single(f => f.Name == "项目A");
            mManager.Move(ongoing, "项目A");
            mManager.Move(first, "项目A");
            Assert.Equal(HistoryErrorCode.MeetingIsRecording, mManager.FolderDelete(folderA));
            Assert.True(mManager.ExistAudioFile(first));
            // SubItems lists first before ongoing although ongoing was moved in earlier.
            Assert.Equal(new[] { first, ongoing }, folderA.SubItems);
        }

        [Fact]
        public void FilterShowsFoldersWithOnlyTheTypeAndSortPutsNewestFirst()
        {
            var (folder, _) = mManager.CreateFolder("项目A");
            var recording = mManager.CreateMeeting(MeetingType.Recording);
            // Stopped before the move so the folder holds a finished recording.
            mManager.StopRecording(recording);
            mManager.Move(recording, "项目A");
            var inFolder = Transcription();
            mManager.Move(inFolder, "项目A");
            var older = Transcription();
            var newer = Transcription();

            // A type filter keeps loose meetings of that type and each folder holding one, showing
            // only its matching sub-items.
            var transcriptions = mManager.GetHistory(MeetingType.Transcription);
            Assert.Equal(new[] { newer, older }, transcriptions.Where(i => i.Type == MeetingType.Transcription));
            Assert.Equal(new[] { inFolder }, transcriptions.Single(i => i.Type == MeetingType.Folder).SubItems);
            Assert.Equal(new[] { recording }, mManager.GetHistory(MeetingType.Recording).Single().SubItems);
            // The filter returns views; the folder itself still holds both meetings.
            Assert.Equal(2, folder.SubItems.Count);

            // Created sort is newest first, and newer was made after older.
            Assert.Equal(new[] { newer, older }, mManager.GetHistory(MeetingType.ALL, SortBy.Created).Take(2));
            // Editing the text of the older meeting makes it the most recently modified one.
            Thread.Sleep(20);
            mManager.EditTranscription(older, "zh-CN", Sentences());
            Assert.Equal(new[] { older, newer }, mManager.GetHistory(MeetingType.ALL, SortBy.Modified).Take(2));
        }

        [Fact]
        public void ExportWritesAudioAndTextWithSpeakerLabels()
        {
            var item = Transcription();
            string exportDir = Path.Combine(mRecordDir, "export");
            Directory.CreateDirectory(exportDir);

            // Exported files take the meeting's display name, not its item ID.
            Assert.Equal(HistoryErrorCode.Success, mManager.ExportFile(exportDir, item));

            Assert.True(File.Exists(Path.Combine(exportDir, item.Name + ".wav")));
            // Each sentence is a side label (我方 local, 对方 remote) with start and end cut to whole
            // seconds, e.g. 3456 ms to 00:00:03 and 8876 ms to 00:00:08, followed by its text.
            Assert.Equal(new[]
            {
                "我方00:00:00 - 00:00:03", "今天讨论新版本",
                "对方00:00:03 - 00:00:08", "好的，我们先看进度。",
            }, File.ReadAllLines(Path.Combine(exportDir, item.Name + ".txt")));
        }

        [Fact]
        public void ReloadFromDiskSeesTheSameTree()
        {
            var (folder, _) = mManager.CreateFolder("项目A");
            var recording = mManager.CreateMeeting(MeetingType.Recording);
            mManager.StopRecording(recording);
            mManager.Move(recording, "项目A");
            var transcription = Transcription();
            var translation = mManager.CreateMeeting(MeetingType.Translation);
            mManager.StopTranslation(translation, "zh-CN", "en-US", new List<TranslationProperty>
            {
                new TranslationProperty { side = SpeechSide.Remote, start = TimeSpan.Zero, end = TimeSpan.FromSeconds(2), sourceText = "你好", targetText = "Hello" },
            }, false);
            // Described before the reload so the tree rebuilt from disk can be compared with the
            // in-memory one.
            var before = Describe(mManager.GetHistory());

            Load();

            var reloaded = mManager.GetHistory();
            Assert.Equal(before, Describe(reloaded));
            // The folder's membership survives the reload by item ID.
            Assert.Equal(recording.ItemID, reloaded.Single(i => i.ItemID == folder.ItemID).SubItems.Single().ItemID);
            string source = null, target = null;
            // The source and target languages come back through the ref parameters.
            var text = mManager.GetTranslation(reloaded.Single(i => i.ItemID == translation.ItemID), ref source, ref target);
            Assert.Equal(("zh-CN", "en-US", "Hello"), (source, target, text.Single().targetText));
            // With a null language the call still returns both stored sentences.
            Assert.Equal(2, mManager.GetTranscription(reloaded.Single(i => i.ItemID == transcription.ItemID), null).Count);
        }

        [Fact]
        public void ReloadOnAnotherThreadNeverBreaksOrHalfFillsTheListBeingRead()
        {
            // 200 folders make each reload long enough to overlap many reads.
            for (int i = 0; i < 200; i++)
            {
                mManager.CreateFolder("项目" + i);
            }
            var counts = new HashSet<int>();
            var reload = System.Threading.Tasks.Task.Run(() =>
            {
                for (int i = 0; i < 10; i++)
                {
                    Load();
                }
            });
            // Samples the top-level count as fast as possible while reloads run.
            while (!reload.IsCompleted)
            {
                counts.Add(mManager.GetHistory().Count);
            }

            // Wait rethrows any exception from a reload.
            reload.Wait();
            // Every count seen must be 0 or 200, so a reader never sees a partly filled list.
            Assert.Subset(new HashSet<int> { 0, 200 }, counts);
        }

        /// <summary>
        /// Sorted by item ID so order does not matter; sub-items nest in brackets, giving one
        /// string per tree.
        /// </summary>
        private static string Describe(List<HistoryProperty> list) => string.Join(";", list.OrderBy(i => i.ItemID).Select(i =>
            $"{i.Type}|{i.Name}|{i.ItemID}|{HistoryListUtility.DateTimeToString(i.CreateTime)}|{i.Duration}"
            + (i.SubItems == null ? "" : "[" + Describe(i.SubItems) + "]")));
    }
}
