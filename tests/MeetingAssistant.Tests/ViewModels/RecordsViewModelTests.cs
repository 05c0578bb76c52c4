/*
 * Drives RecordsViewModel against the real records store the base class provides as mManager. Each
 * test creates folders and finished records through the store, then loads the tree or the search
 * list. It toggles IsChecked on nodes and checks the counts, the exported files or what the store
 * still holds. The store is shared by the whole process, so the collection attribute runs these
 * tests one after another with the store tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.Meeting;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
using MeetingAssistant.Tests.HistoryStore;
using Xunit;

namespace MeetingAssistant.Tests.ViewModels
{
    /// <summary>
    /// The records page as the records view drives it: the tree of the store's records, the
    /// search by name, and deleting or exporting the checked records.
    /// The records store is one per process: these tests share the store tests' collection so
    /// that they never run at the same time.
    /// </summary>
    [Collection("Test collection for MeetingAssistant.Tests.HistoryStore.HistoryManagerTests")]
    public class RecordsViewModelTests : RecordsStoreTestBase
    {
        /// <summary>
        /// xUnit builds a new test class instance for every test, so each test starts with a fresh
        /// view model that has an empty tree and nothing checked.
        /// </summary>
        private readonly RecordsViewModel mRecords = new RecordsViewModel();

        /// <summary>
        /// Finishes a transcription with one two-second line, renames it and, when a folder is
        /// given, moves it there. The folder must already exist, so the tests call CreateFolder
        /// first.
        /// </summary>
        private HistoryProperty Transcription(string name, string folder = null)
        {
            var item = mManager.CreateMeeting(MeetingType.Transcription);
            mManager.StopTranscription(item, "zh-CN", new List<TranscriptionProperty>
            {
                new TranscriptionProperty { side = SpeechSide.Local, start = TimeSpan.Zero, end = TimeSpan.FromSeconds(2), text = "今天讨论新版本" },
            }, false);
            mManager.MeetingRename(item, name);
            if (folder != null)
            {
                mManager.Move(item, folder);
            }
            return item;
        }

        /// <summary>
        /// Searches the top level and one level of children, which covers folders and their
        /// records. Single throws when no node or more than one node carries the name, so names
        /// within a test must be unique.
        /// </summary>
        private RecordsHistoryInfo Node(string name)
        {
            return mRecords.HistoryList.Concat(mRecords.HistoryList.SelectMany(n => n.Children)).Single(n => n.Property.Name == name);
        }

        /// <summary>
        /// Both sides of each assertion get the same ordinal sort, so the checks do not depend on
        /// the order in which the tree or the search list is built.
        /// </summary>
        private static IEnumerable<string> Sorted(params string[] names)
        {
            return names.OrderBy(n => n, StringComparer.Ordinal);
        }

        [Fact]
        public void TreeHoldsFolderRecordsAndCheckingAFolderChecksThem()
        {
            mManager.CreateFolder("项目A");
            Transcription("周会", "项目A");
            Transcription("评审", "项目A");
            Transcription("访谈");

            mRecords.LoadHistoryList(MeetingType.ALL, SortBy.OPERATIONTIME);

            Assert.Equal(Sorted("周会", "评审"), Sorted(Node("项目A").Children.Select(n => n.Property.Name).ToArray()));
            Assert.Equal(0, mRecords.IteratorGetCheckedMeetingCount());
            // Checking the folder node passes the check on to its children: the count goes from 0
            // to 2 although no record was checked directly.
            Node("项目A").IsChecked = true;
            Assert.True(mRecords.IteratorHasFolderChecked());
            Assert.Equal(2, mRecords.IteratorGetCheckedMeetingCount());
            Node("访谈").IsChecked = true;
            Node("周会").IsChecked = false;
            // The count follows the records. After 访谈 is checked and 周会 unchecked, the checked
            // records are 评审 and 访谈, so the count is still 2.
            Assert.Equal(2, mRecords.IteratorGetCheckedMeetingCount());
        }

        [Fact]
        public void SearchFindsRecordsInFoldersByPartOfTheNameAndType()
        {
            mManager.CreateFolder("项目A");
            Transcription("产品周会", "项目A");
            Transcription("周会纪要");
            var recording = mManager.CreateMeeting(MeetingType.Recording);
            mManager.StopRecording(recording);
            mManager.MeetingRename(recording, "周会录音");

            // The query matches any part of the name, at the start (周会纪要, 周会录音) or later (产品周会),
            // and it reaches records inside the folder.
            mRecords.LoadSearchResultList("周会", MeetingType.ALL);
            Assert.Equal(Sorted("产品周会", "周会录音", "周会纪要"), Sorted(mRecords.SearchResultList.Select(n => n.Property.Name).ToArray()));

            mRecords.LoadSearchResultList("周会", MeetingType.RECORD);
            Assert.Equal(recording, Assert.Single(mRecords.SearchResultList).Property);
        }

        [Fact]
        public void OnlyCheckedRecordsAreDeletedOrExported()
        {
            mManager.CreateFolder("项目A");
            var kept = Transcription("周会", "项目A");
            var chosen = Transcription("评审", "项目A");
            var other = Transcription("访谈");
            mRecords.LoadHistoryList(MeetingType.ALL, SortBy.OPERATIONTIME);
            Node("评审").IsChecked = true;
            Node("访谈").IsChecked = true;

            string exportDir = Path.Combine(mRecordDir, "export");
            Directory.CreateDirectory(exportDir);
            mRecords.IteratorExportFiles(exportDir);
            // Export writes one text file per checked record, named after the record; 周会 was not
            // checked, so there is no 周会.txt.
            Assert.Equal(Sorted("访谈.txt", "评审.txt"), Sorted(Directory.GetFiles(exportDir).Select(Path.GetFileName).ToArray()));

            mRecords.IteratorDeleteFiles(false);
            // The delete does not update the tree, so it is reloaded before checking what remains.
            mRecords.RefreshHistoryList();
            // 访谈 is gone from the top level, leaving only the folder, which keeps its unchecked
            // record 周会.
            Assert.Equal(new[] { "项目A" }, mRecords.HistoryList.Select(n => n.Property.Name));
            Assert.Equal(kept, Assert.Single(Node("项目A").Children).Property);
        }

        [Fact]
        public void CheckedFolderIsDeletedWithAllItsRecordsUnderAFilter()
        {
            mManager.CreateFolder("项目A");
            Transcription("周会", "项目A");
            var recording = mManager.CreateMeeting(MeetingType.Recording);
            mManager.StopRecording(recording);
            mManager.Move(recording, "项目A");
            // With the transcription filter the recording inside the folder is not shown as a
            // node.
            mRecords.LoadHistoryList(MeetingType.TRANSCRIPTION, SortBy.OPERATIONTIME);

            Node("项目A").IsChecked = true;
            mRecords.IteratorDeleteFiles(true);

            // The store is empty afterwards: deleting the checked folder removed the folder, its
            // transcription and the recording that the filter hid.
            Assert.Empty(mManager.GetHistory());
        }

        [Fact]
        public void ListIsReloadedWhenTheStoreReloads()
        {
            mRecords.LoadHistoryList(MeetingType.ALL, SortBy.OPERATIONTIME);
            // The folder is created after the list was loaded, so it can reach HistoryList only
            // through the store's reload delegate invoked below.
            mManager.CreateFolder("项目A");

            // As the store does after a cloud sync or an offline transcription.
            ((HistoryManager.HistoryReloadHander)typeof(HistoryManager).GetField("EHistoryReloadHander", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mManager))?.Invoke();

            Assert.Equal(new[] { "项目A" }, mRecords.HistoryList.Select(n => n.Property.Name));
        }

        [Fact]
        public void RecordingThatFailsToStartLeavesNoRecord()
        {
            // No capture device: the native recorder does not start.
            Environment.SetEnvironmentVariable("NATIVEMODEL_WAV", null);

            // A start that fails returns false and must leave neither a stored record nor an
            // ongoing item behind.
            Assert.False(new RecorderViewModel().StartRecording());

            Assert.Empty(mManager.GetHistory());
            Assert.Null(HistoryListUtility.OnGoingItem);
        }
    }
}
