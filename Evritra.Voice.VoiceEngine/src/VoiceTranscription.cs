/*
 * Turns a recorded two-channel WAV file into a time-ordered transcript through a remote
 * transcription service. CreateTranscription splits the recording into two mono files and uploads
 * each one to get a task ID. It saves both IDs and the language in a three-line file under the
 * user folder, then polls until both tasks return text, which MergeResult interleaves by start
 * time; ContinueTranscription resumes polling from that saved file. The work runs in a background
 * task, while a second task started by StartProgressTimer reads the shared mStatus, mTotalSecond,
 * mLeftSecond and mResult fields and reports progress to the handler until the status becomes
 * Failed or TranscribeFinished.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.Http;
using Evritra.Voice.VoiceEngine.Setting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.Voice.VoiceEngine
{
    public static class TranscrptionConstants
    {
        static readonly string PVT_TRANSCRIBE = @"https://dev-transcribe.example/musicSearch/voice/";

        static readonly string PRD_TRANSCRIBE = @"https://transcribe.example/audioservice/voice/";

        static readonly string TRANSCRIBE_NEW = @"wav2txt";

        static readonly string TRANSCRIBE_READ = @"getTaskStatus";

        /// <summary>
        /// Maps the language name given to CreateTranscription to the code sent on upload;
        /// UploadAudioFile indexes it directly, so a name not listed here throws
        /// KeyNotFoundException there.
        /// </summary>
        static readonly Dictionary<string, string> LANGUAGE_MAP = new Dictionary<string, string>()
        {
            {"chinese", "cn"},
            {"english", "en"},
            {"ja-JP", "ja"},
            {"ko-KR", "ko"},
        };

        /// <summary>
        /// Both URLs re-check ServerSetting.IsPVT() on every access, joining the chosen base
        /// address with the endpoint name.
        /// </summary>
        public static string TranscribeNewURL => ServerSetting.IsPVT() ? PVT_TRANSCRIBE + TRANSCRIBE_NEW : PRD_TRANSCRIBE + TRANSCRIBE_NEW;
        public static string TranscribeReadURL => ServerSetting.IsPVT() ? PVT_TRANSCRIBE + TRANSCRIBE_READ : PRD_TRANSCRIBE + TRANSCRIBE_READ;
        public static Dictionary<string, string> LanguageMap => LANGUAGE_MAP;
    }

    /// <summary>
    /// One transcript segment; side is 0 for text from the first uploaded file and 1 for the
    /// second, and start and end come from millisecond offsets that the service returns.
    /// </summary>
    public class TranscriptionResult
    {
        public int side { get; set; }
        public TimeSpan start { get; set; }
        public TimeSpan end { get; set; }
        public string text { get; set; }
    }

    public class VoiceTranscription
    {
        /// <summary>
        /// Invoked from the progress task on every tick; result is null until both tasks have
        /// finished and been merged.
        /// </summary>
        public delegate void StatusChangedHandler(string id, int progress, TranscriptionStatus status, string language, TranscriptionResult[] result);

        static readonly string ClassName = nameof(VoiceTranscription);

        StatusChangedHandler mStatusChangedHandler;
        TranscriptionStatus mStatus;

        string mKey;
        string mAudio;
        TimeSpan mDuration = TimeSpan.Zero;
        string mLanguage;

        string mTempFolder;
        string mLocalAudio;
        string mRemoteAudio;

        string mTaskFolder;
        string mtaskFile;

        /// <summary>
        /// Estimated total and remaining seconds of work. They start from a duration table or a
        /// fixed guess, are replaced by server figures while a task is still running, and are
        /// counted down between polls.
        /// </summary>
        int mTotalSecond;
        int mLeftSecond;
        int mProgress;
        TranscriptionResult[] mResult;

        class CommonResponse
        {
            public string status { get; set; }

            public Res res { get; set; }

            public class Res
            {
                public string taskId { get; set; }
            }
        }

        /// <summary>
        /// Shape of the status reply; asrTxt holds the transcript as a JSON array of ResText once
        /// res.status is 9.
        /// </summary>
        class TaskCheckResponse
        {
            public string status { get; set; }

            public Res res { get; set; }

            public class Res
            {
                public int totalSecond { get; set; }

                public int leftSecond { get; set; }

                public int status { get; set; }

                public string asrTxt { get; set; }
            }
        }

        /// <summary>
        /// One segment of asrTxt; bg and ed are millisecond offsets carried as strings.
        /// </summary>
        class ResText
        {
            public string bg { get; set; }
            public string ed { get; set; }
            public string onebest { get; set; }
        }

        /// <summary>
        /// userFolder is joined without a separator, so it must end with one for the task files to
        /// land inside it.
        /// </summary>
        public VoiceTranscription(StatusChangedHandler statusHandler, string userFolder)
        {
            mTaskFolder = userFolder + @"Transcription\";
            if (!Directory.Exists(mTaskFolder))
            {
                Directory.CreateDirectory(mTaskFolder);
            }

            mStatusChangedHandler = statusHandler;
        }

        /// <summary>
        /// Resumes from the task file left by an earlier CreateTranscription with the same id, and
        /// returns false when that file lacks either task ID. Polling starts without splitting or
        /// uploading, and mTempFolder stays unset, so cleanup skips the temp folder. Progress
        /// starts from a 180-second guess until the server reports its own figures.
        /// </summary>
        public bool ContinueTranscription(string id)
        {
            mtaskFile = mTaskFolder + id + @".txt";
            var (taskID1, taskID2) = GetTaskID();
            if (taskID1 == null || taskID2 == null)
            {
                return false;
            }

            mKey = id;
            mLanguage = GetLanguage();
            Task.Run(() => { TranscriptionTask(false, taskID1, taskID2); });
            mLeftSecond = mTotalSecond = 3 * 60;
            StartProgressTimer();
            return true;
        }

        /// <summary>
        /// Sets every path before starting the background task, which reads them. The temp folder
        /// is named after the audio file, so two recordings with the same file name share one
        /// folder.
        /// </summary>
        public void CreateTranscription(string id, string pathName, TimeSpan duration, string language)
        {
            Logger.Instance.Info(ClassName, nameof(CreateTranscription), pathName);

            mKey = id;
            mAudio = pathName;
            mDuration = duration;
            mLanguage = language;
            mTempFolder = Path.GetTempPath() + Path.GetFileNameWithoutExtension(pathName) + @"\";
            mLocalAudio = mTempFolder + @"local.wav";
            mRemoteAudio = mTempFolder + @"remote.wav";
            mtaskFile = mTaskFolder + id + @".txt";
            Task.Run(() => { TranscriptionTask(true); });

            // Picks a progress estimate from the duration: a 25-minute recording falls in the
            // under-30 band and gets 6 minutes, so mTotalSecond is 360 and the timer ticks every
            // 4500 ms.
            var durationMin = (int)duration.TotalMinutes;
            int needMinute = 0;
            if (durationMin < 10)
            {
                needMinute = 3;
            }
            else if (durationMin < 30)
            {
                needMinute = 6;
            }
            else if (durationMin < 60)
            {
                needMinute = 10;
            }
            else
            {
                needMinute = 20;
            }

            mLeftSecond = mTotalSecond = needMinute * 60;
            StartProgressTimer();
        }

        /// <summary>
        /// Runs the whole job on a background thread and moves mStatus forward, so the progress
        /// task can cap its figure for each phase. Every failure path ends in TranscriptionStopped,
        /// which also ends the progress task.
        /// </summary>
        void TranscriptionTask(bool isCreate, string taskID1 = null, string taskID2 = null)
        {
            if (isCreate)
            {
                mStatus = TranscriptionStatus.GettingReady;
                if (!Directory.Exists(mTempFolder))
                {
                    Directory.CreateDirectory(mTempFolder);
                }

                mStatus = TranscriptionStatus.GettingAudio;
                if (!GenerateAudioFile())
                {
                    TranscriptionStopped(TranscriptionStatus.Failed);
                    return;
                }

                (taskID1, taskID2) = GetTaskID();
                // Task IDs saved by an earlier run with the same id are reused, so a recording is
                // uploaded only once. The file is written only after both uploads succeed, so it
                // never holds just one ID.
                if ((taskID1 == null) || (taskID2 == null))
                {
                    mStatus = TranscriptionStatus.UploadingAudio1;
                    taskID1 = UploadAudioFile(mLocalAudio, 0);
                    if (taskID1 == null)
                    {
                        TranscriptionStopped(TranscriptionStatus.Failed);
                        return;
                    }

                    mStatus = TranscriptionStatus.UploadingAudio2;
                    taskID2 = UploadAudioFile(mRemoteAudio, 2);
                    if (taskID2 == null)
                    {
                        TranscriptionStopped(TranscriptionStatus.Failed);
                        return;
                    }

                    WriteTaskID(taskID1, taskID2, mLanguage);
                }
            }

            // Polls both tasks each round, skipping any task that has already returned text, until
            // both are done or one reports failure.
            mStatus = TranscriptionStatus.Transcribing;
            string asr1 = null;
            string asr2 = null;
            while (true)
            {
                int code;
                if (asr1 == null)
                {
                    (code, asr1) = CheckTranscrption(taskID1);
                    if (code == -1)
                    {
                        TranscriptionStopped(TranscriptionStatus.Failed);
                        return;
                    }
                }
                if (asr2 == null)
                {
                    (code, asr2) = CheckTranscrption(taskID2);
                    if (code == -1)
                    {
                        TranscriptionStopped(TranscriptionStatus.Failed);
                        return;
                    }
                }

                // Merging waits for both texts; a null merge, as when either text is not a JSON
                // array of segments, counts as failure.
                if ((asr1 != null) && (asr2 != null))
                {
                    mResult = MergeResult(asr1, asr2);
                    if (mResult == null)
                    {
                        TranscriptionStopped(TranscriptionStatus.Failed);
                        return;
                    }
                    else
                    {
                        TranscriptionStopped(TranscriptionStatus.TranscribeFinished);
                        return;
                    }
                }

                // Waits 10 seconds between polls when under a minute is estimated to remain,
                // otherwise 30, counting mLeftSecond down each second so progress keeps moving
                // between server updates.
                var leftSecond = mLeftSecond < 60 ? 10 : 30;
                for (var i = 0; i < leftSecond; i++)
                {
                    Thread.Sleep(1000);
                    mLeftSecond--;
                }
            }
        }

        /// <summary>
        /// Setting mStatus first lets the progress task see the end state. Deleting the task file
        /// means a finished or failed job cannot be resumed by ContinueTranscription. File and
        /// folder errors are swallowed.
        /// </summary>
        void TranscriptionStopped(TranscriptionStatus status)
        {
            try
            {
                mStatus = status;
                File.Delete(mtaskFile);
                if (!string.IsNullOrEmpty(mTempFolder))
                {
                    Directory.Delete(mTempFolder, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Converts both segment lists and interleaves them by start time, as in a merge step;
        /// equal starts take the second side first. With side-0 starts of 0 and 5000 ms and a
        /// side-1 start of 2000 ms, the order is 0, 2000, 5000. The output is ordered only as far
        /// as each input list already is, and a non-numeric bg or ed makes Convert.ToInt32 throw.
        /// </summary>
        TranscriptionResult[] MergeResult(string asr1, string asr2)
        {
            var task1 = ParseString<ResText[]>(asr1);
            var task2 = ParseString<ResText[]>(asr2);
            if (task1 == null || task2 == null)
            {
                return null;
            }

            var result1 = new TranscriptionResult[task1.Length];
            for (var i = 0; i < task1.Length; i++)
            {
                result1[i] = new TranscriptionResult()
                {
                    side = 0,
                    start = TimeSpan.FromMilliseconds(Convert.ToInt32(task1[i].bg)),
                    end = TimeSpan.FromMilliseconds(Convert.ToInt32(task1[i].ed)),
                    text = task1[i].onebest
                };
            }
            var result2 = new TranscriptionResult[task2.Length];
            for (var i = 0; i < task2.Length; i++)
            {
                result2[i] = new TranscriptionResult()
                {
                    side = 1,
                    start = TimeSpan.FromMilliseconds(Convert.ToInt32(task2[i].bg)),
                    end = TimeSpan.FromMilliseconds(Convert.ToInt32(task2[i].ed)),
                    text = task2[i].onebest
                };
            }

            int index1 = 0;
            int index2 = 0;
            var mergedResult = new TranscriptionResult[task1.Length + task2.Length];
            for (var i = 0; i < mergedResult.Length; i++)
            {
                if ((index1 < result1.Length) && (index2 < result2.Length))
                {
                    if (result1[index1].start < result2[index2].start)
                    {
                        mergedResult[i] = result1[index1++];
                    }
                    else
                    {
                        mergedResult[i] = result2[index2++];
                    }
                }
                else if (index1 < result1.Length)
                {
                    mergedResult[i] = result1[index1++];
                }
                else if (index2 < result2.Length)
                {
                    mergedResult[i] = result2[index2++];
                }
                else
                {
                    break;
                }
            }

            return mergedResult;
        }

        (int code, string haueResult) CheckTranscrption(string taskID)
        {
            // Returns code -1 for a missing ID or a task the service marks with status 10, 1 with
            // the text when it reports status 9, and 0 otherwise. Code 0 includes a request or
            // parse that yields no usable reply, so such an error just means another poll; a
            // status-9 reply with no text also leaves that task to be polled again.
            if (string.IsNullOrEmpty(taskID))
            {
                return (-1, null);
            }

            var param = new Dictionary<string, string>()
            {
                { "taskId", taskID },
            };
            var headers = new Dictionary<string, string>()
            {
                { "tokenCUI", VoicePropertyManager.Instance._vsiProperty.AuthToken }
            };
            var result = new HttpUtil().GetAsync(TranscrptionConstants.TranscribeReadURL, param, headers).Result;
            var response = ParseString<TaskCheckResponse>(result);
            if ((response != null) && (string.Equals(response.status, "Y")) && (response.res != null))
            {
                if (response.res.status == 9)
                {
                    return (1, response.res.asrTxt);
                }
                else if (response.res.status == 10)
                {
                    return (-1, null);
                }
                else
                {
                    // Server figures replace the local estimate, and the progress task reads them
                    // on its next tick.
                    mTotalSecond = response.res.totalSecond;
                    mLeftSecond = response.res.leftSecond;
                    return (0, null);
                }
            }
            else
            {
                return (0, null);
            }
        }

        /// <summary>
        /// Sends the file as the multipart field file, along with the recording length in
        /// milliseconds, the mapped language code and the given rate value. Returns the task ID, or
        /// null when the reply is missing or its status is not Y.
        /// </summary>
        string UploadAudioFile(string pathName, int rate)
        {
            var param = new Dictionary<string, string>()
            {
                { "period", mDuration.TotalMilliseconds.ToString() },
                { "language", TranscrptionConstants.LanguageMap[mLanguage] },
                { "rate", rate.ToString() }
            };
            var headers = new Dictionary<string, string>()
            {
                { "tokenCUI", VoicePropertyManager.Instance._vsiProperty.AuthToken }
            };
            var result = new HttpUtil().PostFileAsync(TranscrptionConstants.TranscribeNewURL, param, @"file", pathName, headers).Result;
            var response = ParseString<CommonResponse>(result);
            if ((response != null) && (string.Equals(response.status, "Y")) && (response.res != null))
            {
                Logger.Instance.Debug(ClassName, nameof(UploadAudioFile), @"Upload:taskId=" + response.res.taskId);
                return response.res.taskId;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns default(T), which is null for the reference types used here, when the text is
        /// empty or fails to parse; parse errors are logged.
        /// </summary>
        T ParseString<T>(string jsonStr)
        {
            if (!string.IsNullOrEmpty(jsonStr))
            {
                try
                {
                    using (var reader = new JsonTextReader(new StringReader(jsonStr)))
                    {
                        return JsonSerializer.Create().Deserialize<T>(reader);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, nameof(ParseString), e.Message);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Split files left in the temp folder are reused only when both exist; if just one exists,
        /// WavFileSplit cannot create it again and this returns false.
        /// </summary>
        bool GenerateAudioFile()
        {
            if (File.Exists(mLocalAudio) && File.Exists(mRemoteAudio))
            {
                return true;
            }
            else
            {
                return VoiceWavReader.WavFileSplit(mAudio, mLocalAudio, mRemoteAudio);
            }
        }

        /// <summary>
        /// Returns the third line of the task file, or an empty string when the file is unreadable
        /// or does not have exactly three lines.
        /// </summary>
        string GetLanguage()
        {
            try
            {
                var lines = File.ReadAllLines(mtaskFile);
                if (lines.Length == 3)
                {
                    return lines[2];
                }
            }
            catch { }
            return string.Empty;
        }

        (string, string) GetTaskID()
        {
            // Yields the two saved task IDs only when the file has exactly the three lines
            // WriteTaskID writes and the first two are non-empty; any other case, including a read
            // error, gives (null, null).
            try
            {
                if (File.Exists(mtaskFile))
                {
                    var lines = File.ReadAllLines(mtaskFile);
                    if ((lines.Length == 3) && !string.IsNullOrEmpty(lines[0]) && !string.IsNullOrEmpty(lines[1]))
                    {
                        return (lines[0], lines[1]);
                    }
                }
            }
            catch { }
            return (null, null);
        }

        /// <summary>
        /// Writes task ID 1, task ID 2 and the language as three lines, the layout GetTaskID and
        /// GetLanguage expect. A write error is only logged, so the job keeps running but cannot be
        /// resumed.
        /// </summary>
        void WriteTaskID(string taskID1, string taskID2, string language)
        {
            try
            {
                var lines = new string[3] { taskID1, taskID2, language };
                File.WriteAllLines(mtaskFile, lines);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(WriteTaskID), e.Message);
            }
        }

        void StartProgressTimer()
        {
            // Splits the estimated total into 80 ticks; for example, 180 seconds gives one tick
            // every 2250 ms. The period is fixed here, even if the server later reports another
            // total. Each tick reports to the handler, and the loop ends right after reporting
            // Failed or TranscribeFinished.
            var period = mTotalSecond * 1000 / 80;
            mProgress = 0;

            Task.Run(() =>
            {
                do
                {
                    Thread.Sleep(period);
                    mProgress++;
                    // Checks compare statuses by the enum's order. Failed resets the count to 0;
                    // up to UploadingAudio1 it is capped at 10, up to UploadingAudio2 at 20, and
                    // while transcribing it is derived from the seconds left.
                    if (mStatus == TranscriptionStatus.Failed)
                    {
                        mProgress = 0;
                    }
                    else if (mStatus <= TranscriptionStatus.UploadingAudio1)
                    {
                        if (mProgress >= 10)
                        {
                            mProgress = 10;
                        }
                    }
                    else if (mStatus <= TranscriptionStatus.UploadingAudio2)
                    {
                        if (mProgress >= 20)
                        {
                            mProgress = 20;
                        }
                    }
                    else if (mStatus <= TranscriptionStatus.Transcribing)
                    {
                        // Uses integer arithmetic, e.g. total 360 and 180 left gives 180*80/360+20
                        // = 60. A server total of 0 skips the calculation for that tick.
                        var totalSecond = mTotalSecond;
                        if (totalSecond > 0)
                        {
                            mProgress = ((totalSecond - mLeftSecond) * 80 / totalSecond) + 20;
                        }
                        // A countdown past zero can push the derived figure above 99, for example
                        // 360 total and -20 left gives 104; the cap keeps 100 for the finished
                        // state alone.
                        if (mProgress > 99)
                        {
                            mProgress = 99;
                        }
                    }
                    else if (mStatus == TranscriptionStatus.TranscribeFinished)
                    {
                        mProgress = 100;
                    }

                    mStatusChangedHandler?.Invoke(mKey, mProgress, mStatus, mLanguage, mResult);
                } while ((mStatus != TranscriptionStatus.Failed) && (mStatus != TranscriptionStatus.TranscribeFinished));
            });
        }
    }
}
