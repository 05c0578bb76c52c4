using System.Collections.Generic;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceEngine;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    /// <summary>
    /// Offline (server) transcriptions of recordings, one VoiceTranscription job per meeting.
    /// Every progress report of a job is handed to the handler given by UserInit, with the
    /// result converted to transcript sentences.
    /// </summary>
    public class HistoryOfflineTrans
    {
        private const string ClassName = nameof(HistoryOfflineTrans);
        private static readonly object _lock = new object();
        private static HistoryOfflineTrans _instance;

        public delegate void TranscriptionHandler(string meetingID, int process, TranscriptionStatus status,
            string language, List<TranscriptionProperty> result);

        private string mRootPath;
        private TranscriptionHandler mHandler;

        /// <summary>
        /// Progress of the running jobs by meeting ID.
        /// </summary>
        private readonly Dictionary<string, int> mProcess = new Dictionary<string, int>();

        public static HistoryOfflineTrans Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from creating two instances.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new HistoryOfflineTrans();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Must run before CheckAllTranscribing or StartTranscribing, because every job is created
        /// with mRootPath. A null handler drops progress reports silently.
        /// </summary>
        public void UserInit(string rootPath, TranscriptionHandler handler)
        {
            mRootPath = rootPath;
            mHandler = handler;
        }

        /// <summary>
        /// Resumes the jobs of recordings whose task file is still in the user folder.
        /// </summary>
        public void CheckAllTranscribing(List<HistoryProperty> list)
        {
            foreach (var item in list)
            {
                if (item.Type == MeetingType.Folder)
                {
                    CheckAllTranscribing(item.SubItems);
                }
                else if (item.Type == MeetingType.Recording && !IsTranscribing(item))
                {
                    // Recordings already in mProcess are skipped, so a running job is not resumed
                    // a second time. The entry is added only when ContinueTranscription reports
                    // true.
                    if (new VoiceTranscription(OnStatusChanged, mRootPath).ContinueTranscription(item.ItemID))
                    {
                        Logger.Instance.Info(ClassName, "CheckAllTranscribing", "Continue " + item.ItemID);
                        SetProcess(item.ItemID, 0);
                    }
                }
            }
        }

        public HistoryErrorCode StartTranscribing(HistoryProperty item, string language, string wavPath)
        {
            if (IsTranscribing(item))
            {
                return HistoryErrorCode.MeetingIsTranscribing;
            }

            Logger.Instance.Info(ClassName, "StartTranscribing", item.ItemID + ", " + language);
            // The entry is added before the job starts, so a final status reported during
            // CreateTranscription removes it and is not overwritten afterward.
            SetProcess(item.ItemID, 0);
            new VoiceTranscription(OnStatusChanged, mRootPath).CreateTranscription(item.ItemID, wavPath, item.Duration, language);
            return HistoryErrorCode.Success;
        }

        public bool IsTranscribing(HistoryProperty item)
        {
            lock (mProcess)
            {
                return item != null && mProcess.ContainsKey(item.ItemID);
            }
        }

        public int GetProcess(HistoryProperty item)
        {
            lock (mProcess)
            {
                // Returns 0 both for an unknown item and for a job that has just started.
                return item != null && mProcess.TryGetValue(item.ItemID, out int process) ? process : 0;
            }
        }

        private void SetProcess(string id, int process)
        {
            lock (mProcess)
            {
                mProcess[id] = process;
            }
        }

        private void OnStatusChanged(string id, int progress, TranscriptionStatus status, string language,
            TranscriptionResult[] result)
        {
            // A job ends with its result (Completed) or with an error (InProgressWithError).
            if (status == TranscriptionStatus.Completed || status == TranscriptionStatus.InProgressWithError)
            {
                lock (mProcess)
                {
                    mProcess.Remove(id);
                }
            }
            else
            {
                SetProcess(id, progress);
            }

            List<TranscriptionProperty> sentences = null;
            if (result != null)
            {
                sentences = new List<TranscriptionProperty>();
                foreach (var sentence in result)
                {
                    // The side value is cast numerically, so its numbering must match SpeechSide.
                    sentences.Add(new TranscriptionProperty
                    {
                        side = (SpeechSide)sentence.side,
                        start = sentence.start,
                        end = sentence.end,
                        text = sentence.text
                    });
                }
            }

            // Called after mProcess is updated and outside the lock, so for a finished job the
            // handler already sees IsTranscribing as false.
            mHandler?.Invoke(id, progress, status, language, sentences);
        }
    }
}
