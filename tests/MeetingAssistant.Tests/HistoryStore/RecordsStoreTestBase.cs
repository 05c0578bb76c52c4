/*
 * Gives each derived test an empty temporary records folder. The constructor saves the configured
 * folder, points the setting at a new one, clears the ongoing item and waits for HistoryManager to
 * load. Dispose writes the old setting back and deletes the folder with everything in it.
 */
using System;
using System.IO;
using System.Threading;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Xunit;

namespace MeetingAssistant.Tests.HistoryStore
{
    /// <summary>
    /// A records store of its own for each test, as the program sets one up: the records folder
    /// comes from the settings (set back afterwards), then HistoryManager.Init loads the store.
    /// </summary>
    public abstract class RecordsStoreTestBase : IDisposable
    {
        /// <summary>
        /// The singleton instance; all tests share it and depend on Init reloading it from the new
        /// folder.
        /// </summary>
        protected readonly HistoryManager mManager = HistoryManager.Instance;
        protected readonly string mRecordDir;
        private readonly string mOldRecordDir;

        protected RecordsStoreTestBase()
        {
            mOldRecordDir = MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.RecordDir);
            mRecordDir = Path.Combine(Path.GetTempPath(), "records-" + Guid.NewGuid().ToString("N"));
            MeetingAssistantSetting.Instance.WriteSetting(MeetingAssistantSetting.SettingItem.RecordDir, mRecordDir);
            HistoryListUtility.OnGoingItem = null;
            Load();
        }

        public void Dispose()
        {
            MeetingAssistantSetting.Instance.WriteSetting(MeetingAssistantSetting.SettingItem.RecordDir, mOldRecordDir);
            Directory.Delete(mRecordDir, true);
        }

        protected void Load()
        {
            using (var loaded = new ManualResetEventSlim())
            {
                // The handler is attached before Init so a load event raised during Init is not
                // missed. It is detached before the assert so a timed-out wait leaves no handler
                // behind.
                HistoryManager.HistoryReloadHander handler = () => loaded.Set();
                mManager.EHistoryLoadedHander += handler;
                mManager.Init();
                bool done = loaded.Wait(TimeSpan.FromSeconds(30));
                mManager.EHistoryLoadedHander -= handler;
                Assert.True(done);
            }
        }
    }
}
