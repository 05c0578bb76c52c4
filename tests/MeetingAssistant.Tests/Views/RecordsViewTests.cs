using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Evritra.Voice.Common;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
using MeetingAssistant.Tests.HistoryStore;
using Xunit;

namespace MeetingAssistant.Tests.Views
{
    /// <summary>
    /// What the records view and its name dialogs rest on, below the windows: the filter and sort
    /// choices of MeetingRecordsView (the enum names its combo boxes map to) loading the records
    /// page, and the name rule of the rename, new-folder and device-rename windows.
    /// The records store is one per process, so these share the store tests' collection.
    /// </summary>
    [Collection("Test collection for MeetingAssistant.Tests.HistoryStore.HistoryManagerTests")]
    public class RecordsViewTests : RecordsStoreTestBase
    {
        // MeetingRecordsView.FilterSelected and SortSelected, in combo-box order.
        private static readonly MeetingType[] FilterSelected = { MeetingType.ALL, MeetingType.RECORD, MeetingType.TRANSCRIPTION, MeetingType.TRANSLATION };
        private static readonly SortBy[] SortSelected = { SortBy.OPERATIONTIME, SortBy.CREATETIME };

        private HistoryProperty Transcription()
        {
            var item = mManager.CreateMeeting(MeetingType.Transcription);
            mManager.StopTranscription(item, "zh-CN", new List<TranscriptionProperty>
            {
                new TranscriptionProperty { side = SpeechSide.Local, start = TimeSpan.Zero, end = TimeSpan.FromSeconds(2), text = "今天讨论新版本" },
            }, false);
            return item;
        }

        [Fact]
        public void FilterAndSortChoicesLoadTheMatchingRecordsInTheirOrder()
        {
            var recording = mManager.CreateMeeting(MeetingType.Recording);
            mManager.StopRecording(recording);
            var older = Transcription();
            Thread.Sleep(20);
            var newer = Transcription();
            Thread.Sleep(20);
            // Editing the older one makes it the last operated on.
            mManager.EditTranscription(older, "zh-CN", new List<TranscriptionProperty>
            {
                new TranscriptionProperty { side = SpeechSide.Remote, start = TimeSpan.Zero, end = TimeSpan.FromSeconds(1), text = "好的" },
            });

            var records = new RecordsViewModel();
            IEnumerable<HistoryProperty> Load(int filter, int sort)
            {
                records.LoadHistoryList(FilterSelected[filter], SortSelected[sort]);
                return records.HistoryList.Select(n => n.Property);
            }

            Assert.Equal(new[] { older, newer, recording }, Load(0, 0));
            Assert.Equal(new[] { newer, older, recording }, Load(0, 1));
            Assert.Equal(new[] { recording }, Load(1, 0));
            Assert.Equal(new[] { newer, older }, Load(2, 1));
            Assert.Empty(Load(3, 0));
        }

        [Fact]
        public void NameRuleRefusesTheCharactersWindowsForbidsInFileNames()
        {
            foreach (char c in "\\/:*?\"<>|")
            {
                Assert.True(WindowHelper.IfExistIllegalChar("周会" + c + "纪要"), c.ToString());
            }
            Assert.False(WindowHelper.IfExistIllegalChar("周会 纪要-2024.v2 (终版)_#1"));
            // An empty name passes this rule; the store refuses it (NameEmpty).
            Assert.False(WindowHelper.IfExistIllegalChar(string.Empty));
            Assert.Equal(HistoryErrorCode.NameEmpty, mManager.CreateFolder(string.Empty).Item2);
        }
    }
}
