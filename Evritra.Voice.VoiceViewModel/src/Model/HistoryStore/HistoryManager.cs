/*
 * Keeps one user's meeting history: recordings, transcriptions, translations and one level of
 * folders. Entries are held in an in-memory list and saved as two JSON files under a per-user
 * folder, whose name is derived by hashing the user name. Init loads the list on a background
 * thread and wires up offline transcription and cloud sync, which reload the list through
 * LoadPorpertyFromJson. CreateMeeting marks a new item as the ongoing one, and the Stop methods
 * later save it: they move its temporary wav, store its text and rewrite the JSON. Folder, rename,
 * move and delete operations change the list in place and then call WriteToJson, which chooses the
 * file from the item type. File moves, JSON reads and JSON writes all take mFileMoveLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.Common.Settings;
using Evritra.Voice.Localization;
using Evritra.Voice.Localization.PresenterDisplay;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    /// <summary>
    /// One shared store, reached through Instance; the path-building methods depend on mRootPath,
    /// which is only set inside Init's background task or by ChangeRootFolder.
    /// </summary>
    public class HistoryManager
    {
        /// <summary>
        /// Tag passed as the first argument of every Logger call in this class.
        /// </summary>
        private static readonly string ClassName = "HistoryManager";

        /// <summary>
        /// Lazily creates the shared instance on first access, using double-checked locking on
        /// _lock.
        /// </summary>
        public static HistoryManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // Checked again inside the lock so that two threads that both saw null
                        // outside it do not each create an instance.
                        if (_instance == null)
                        {
                            _instance = new HistoryManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Drives the public API in sequence against the live store and files: creates, renames,
        /// moves and deletes items, then goes through the stop, read and offline-transcription
        /// paths for each meeting type.
        /// </summary>
        public void Test()
        {
            GetHistory();
            var item1 = CreateMeeting(MeetingType.Recording);
            GetRecordingPath(item1);

            var item2 = CreateMeeting(MeetingType.Transcription);
            GetRecordingPath(item2);

            var item3 = CreateMeeting(MeetingType.Translation);
            GetRecordingPath(item3);

            // create folder test
            var folder = CreateFolder("文件夹A").Item1;
            // Same name as the folder just created, so this call reaches the duplicate-name check
            // in CreateFolder.
            CreateFolder("文件夹A");
            var folder2 = CreateFolder("文件夹B").Item1;

            // The second folder already carries this name, so the duplicate check in FolderRename
            // applies; the next rename uses a name not yet taken.
            FolderRename(folder, "文件夹B");
            FolderRename(folder, "文件夹C");

            // meeting rename
            MeetingRename(item1, "meeting1");
            // item1 was given this name just above, so MeetingRename finds it through
            // FindMeetingByName before looking up item2.
            MeetingRename(item2, "meeting1");

            // Targets the folder renamed above; Move finds folders by their current name.
            Move(item2, "文件夹C");
            Move(item3, "文件夹C");
            // A null name sends the item back to the top level of the list.
            Move(item3, null);
            GetHistory(MeetingType.Folder);
            GetHistory(MeetingType.Recording);
            GetHistory(MeetingType.Transcription);
            GetHistory(MeetingType.Translation);
            
            // Deleting a folder also deletes the files of its sub-items and adds them to the trash
            // list.
            FolderDelete(folder2);
            MeetingDelete(item1);
            GetHistory();

            /** 模拟app运行 */
            // 语音录制
            item1 = CreateMeeting(MeetingType.Recording);
            StopRecording(item1);

            //语音转写
            item2 = CreateMeeting(MeetingType.Transcription);
            var script = new List<TranscriptionProperty>();
            script.Add(new TranscriptionProperty
            {
                side = SpeechSide.Local,
                start = TimeSpan.FromSeconds(0),
                end = TimeSpan.FromMilliseconds(3453),
                text = "知道如果我只是看看新的赛道"
            });

            script.Add(new TranscriptionProperty
            {
                side = SpeechSide.Remote,
                start = TimeSpan.FromMilliseconds(3456),
                end = TimeSpan.FromMilliseconds(8876),
                text = "我们在做边缘。"
            });
            // saveAudio is true, so the temporary wav is moved into the user folder before the
            // transcript is stored.
            StopTranscription(item2, "zh-CN", script, true);
            GetTranscription(item2, "en-US");
            //测试离线转写
            OfflineTranscription(item2, "en-US");

            ExistTranscription(item2, "en-US");
            GetTranscription(item2, "en-US");
            ExistTranscription(item2, "en-US");

            //同声传译
            item3 = CreateMeeting(MeetingType.Translation);
            var translation = new List<TranslationProperty>();
            translation.Add(new TranslationProperty
            {
                side = SpeechSide.Local,
                start = TimeSpan.FromSeconds(0),
                end = TimeSpan.FromMilliseconds(3453),
                sourceText = "知道如果我只是看看新的赛道",
                targetText = "you know If I just look at new race track"
            });

            translation.Add(new TranslationProperty
            {
                side = SpeechSide.Local,
                start = TimeSpan.FromSeconds(3456),
                end = TimeSpan.FromMilliseconds(8876),
                sourceText = "我们在做边缘。我",
                targetText = "We are doing it edge. "
            });
            // Receive the source and target language through the ref parameters of GetTranslation.
            string s1 = String.Empty,
                s2 = String.Empty;
            // Called before any translation text is stored; GetTranslation falls back to an empty
            // list when the store returns null.
            GetTranslation(item3, ref s1, ref s2);
            StopTranslation(item3, "en-US", "zh-CN", translation, true);
            GetTranslation(item3, ref s1, ref s2);
        }

        /// <summary>
        /// Merges leftover anonymous recordings, then writes and reads highlight lines for the
        /// first two history entries.
        /// </summary>
        public void Test1()
        {
            // 合并录音文件
            if (ExistAnonymousMeeting())
            {
                // Only reached when a user other than the anonymous one is active and the
                // anonymous recordings file exists.
                MergeAnonymoutMeeting();
            }

            // list[0] and list[1] are indexed directly, so the history must hold at least two
            // top-level entries here.
            var list = GetHistory();
            // 高亮测试
            SetHighlight(list[0], new List<string>()
            {
                "2_source:0,2;3,4",
                "5_target:0,2;3,4",
            });
            // GetHighlight returns null for an entry that has no highlight file, as list[1] has
            // unless it was set earlier.
            GetHighlight(list[0]);
            GetHighlight(list[1]);
        }
        
        /// <summary>
        /// User name used when Init gets none; its folder name is hashed like any other user's.
        /// </summary>
        private const string ANONYM_NAME = "anonym";
        private const string HIGHLIGHT_FOLDER = "HighLight";
        /// <summary>
        /// Recordings file, rewritten by WriteToJson for Recording changes; it is read and written
        /// with no trash list.
        /// </summary>
        private const string RECORDING_FILE = "MeetingRecordings.txt";
        /// <summary>
        /// Notes file for the other item types and the trash list; it is also the file handed to
        /// cloud sync.
        /// </summary>
        private const string NOTES_FILE = "MeetingNotes.txt";

        /// <summary>
        /// Top-level items; folders keep their meetings in SubItems, one level deep. Init and
        /// LoadPorpertyFromJson replace the whole list rather than clearing it.
        /// </summary>
        private List<HistoryProperty> mHistoryList = new List<HistoryProperty>();
        /// <summary>
        /// IDs of deleted items with their delete times, saved with the notes file and capped at
        /// 100 entries by AddToTrashList.
        /// </summary>
        private List<TrashProperty> mTrashList = new List<TrashProperty>();
        /// <summary>
        /// User folder from GetUserFolder, always ending in a backslash, so file names are appended
        /// by plain concatenation.
        /// </summary>
        private string mRootPath;
        private string mUserName;
        /// <summary>
        /// Serialises file moves, JSON reads and JSON writes, and the root folder change, so none
        /// of them runs while another touches the same files.
        /// </summary>
        private object mFileMoveLock = new object();
        /// <summary>
        /// Progress subscribers for offline transcription, invoked from OfflineTransHandler.
        /// </summary>
        private TranscriptionProcess mTranscriptionHandler;
        
        /// <summary>
        /// Signature shared by the reload and loaded events; neither carries arguments, so
        /// listeners call GetHistory again.
        /// </summary>
        public delegate void HistoryReloadHander();
        /// <summary>
        /// 云端更新时主动回调
        /// </summary>
        public event HistoryReloadHander EHistoryReloadHander;
        /// <summary>
        /// 初始化完成时的回调，先调用init再注册
        /// </summary>
        public event HistoryReloadHander EHistoryLoadedHander;
        /// <summary>
        /// Guards creation of _instance in Instance.
        /// </summary>
        private static readonly object _lock = new object();
        private static HistoryManager _instance = null;

        /// <summary>
        /// Does no setup; all state is built by Init.
        /// </summary>
        public HistoryManager()
        {
        }

        /// <summary>
        /// 初始化，账户登陆时调用，或用于同声传译界面初始化
        /// </summary>
        public void Init(string userName = null)
        {
            // Init returns at once; the loading below runs on a thread-pool thread, so both events
            // are raised on that thread.
            Task.Run(() =>
            {
                Logger.Instance.Info(ClassName, "Init", "Start");
                UDSAuth.Instance.Unauth();
                if (string.IsNullOrEmpty(userName))
                {
                    userName = ANONYM_NAME;
                }

                Logger.Instance.Info(ClassName, "Init", $"userName = {userName}");
                // With no root given, GetUserFolder reads the configured record directory from
                // settings.
                mRootPath = GetUserFolder(userName);
                mUserName = userName;

                // 检查文件夹是否存在
                if (!Directory.Exists(mRootPath))
                {
                    Directory.CreateDirectory(mRootPath);
                }

                // 缓存清理
                // A new list, so a thread still reading the old one does not see it cleared.
                mHistoryList = new List<HistoryProperty>();
                Logger.Instance.Info(ClassName, "Init", $"RootPath:{mRootPath}");
                try
                {
                    // 老版本兼容
                    if (!ANONYM_NAME.Equals(userName))
                    {
                        Logger.Instance.Info(ClassName, "Init", $"Read1stMeetingNotes start");
                        // Old-format notes are converted first and written to both JSON files,
                        // then removed, so the load below reads the converted entries back.
                        if (HistoryConvert1st.Instance.Read1stMeetingNotes(mHistoryList, userName, mRootPath))
                        {
                            WriteToJson(MeetingType.ALL);
                            HistoryConvert1st.Instance.RemoveMeetingNotes();
                        }

                        Logger.Instance.Info(ClassName, "Init", $"Read1stMeetingNotes end");
                    }

                    Logger.Instance.Info(ClassName, "Init", $"LoadPorpertyFromJson");
                    // Replaces mHistoryList with what is read from both JSON files, keeping any
                    // ongoing item.
                    LoadPorpertyFromJson();
                    if (!ANONYM_NAME.Equals(userName))
                    {
                        Logger.Instance.Info(ClassName, "Init", $"HistoryOfflineTrans");
                        // Registers OfflineTransHandler as the callback for offline transcription
                        // results under this user's folder.
                        HistoryOfflineTrans.Instance.UserInit(mRootPath, OfflineTransHandler);
                        // Given the freshly loaded list so that jobs still pending for its items
                        // can be checked.
                        HistoryOfflineTrans.Instance.CheckAllTranscribing(mHistoryList);
                        Logger.Instance.Info(ClassName, "Init", $"HistoryCloudSync");
                        // Sync works on the user folder and the notes file; the recordings file is
                        // not passed.
                        HistoryCloudSync.Instance.SetUserinfo(mRootPath, mRootPath + NOTES_FILE);
                        // After each sync the list is read again from disk and
                        // EHistoryReloadHander tells the UI to refresh.
                        HistoryCloudSync.Instance.SetSyncedCallback(() =>
                        {
                            Logger.Instance.Info(ClassName, "Init", "SyncOneTimeAsync Callback");
                            LoadPorpertyFromJson();
                            EHistoryReloadHander?.Invoke();
                        });
                    }
                    else
                    {
                        // The anonymous user gets empty sync paths.
                        HistoryCloudSync.Instance.SetUserinfo(string.Empty, string.Empty);
                    }

                    // Skipped when anything above throws, because the catch only logs.
                    EHistoryLoadedHander?.Invoke();
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "Init", e.Message);
                }
                Logger.Instance.Info(ClassName, "Init", "Finish");
            });
        }

        /// <summary>
        ///  切换root path，配置改变时调用
        /// </summary>
        /// <param name="newFolder"></param>
        public void ChangeRootFolder(string newFolder)
        {
            Logger.Instance.Info(ClassName, "ChangeRootFolder", "New folder:" + newFolder);
            lock (mFileMoveLock)
            {
                // Same user name under the new root, so the hashed folder name stays the same and
                // only its parent changes.
                string dest = GetUserFolder(mUserName, newFolder);
                try
                {
                    // Directory.Move only works within one volume, so roots on different drives go
                    // through MoveDirectory, which moves file by file.
                    if (string.Equals(Path.GetPathRoot(mRootPath), Path.GetPathRoot(dest)))
                    {
                        Directory.Move(mRootPath, dest);
                    }
                    else
                    {
                        MoveDirectory(mRootPath, dest);
                    }

                    // mRootPath changes only when the move succeeds. Any exception is logged,
                    // and the old root stays in use.
                    mRootPath = dest;
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, "ChangeRootFolder", e.Message);
                }
            }
        }

        /// <summary>
        /// 获取历史记录，并排序
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public List<HistoryProperty> GetHistory(MeetingType filter = MeetingType.ALL,
            SortBy sort = SortBy.None)
        {
            // 按类型过滤，获取记录
            var outputList = FilterHistory(mHistoryList, filter);

            // 按时间排序
            outputList = SortHistory(outputList, sort);

            // With filter ALL, FilterHistory returns mHistoryList itself, so any sort other than
            // None reorders the live list and each folder's SubItems in place. With filter Folder
            // the returned folders share their original SubItems lists, which are sorted in place
            // as well.
            return outputList;
        }

        /// <summary>
        /// 是否存在匿名记录
        /// </summary>
        /// <returns></returns>
        public bool ExistAnonymousMeeting()
        {
            // False for the anonymous user itself; otherwise true when the anonymous folder under
            // the configured root still has a recordings file.
            return !ANONYM_NAME.Equals(mUserName) && File.Exists(GetUserFolder(ANONYM_NAME) + RECORDING_FILE);
        }

        /// <summary>
        /// 合并匿名用户录音记录
        /// </summary>
        /// <returns></returns>
        public HistoryErrorCode MergeAnonymoutMeeting()
        {
            Logger.Instance.Info(ClassName, "Init", $"MergeAnonymoutMeeting start");
            try
            {
                string anonymDir = GetUserFolder(ANONYM_NAME);
                // Equal when the active user is the anonymous one, as both folders come from the
                // same name.
                if (string.Equals(anonymDir, mRootPath))
                {
                    return HistoryErrorCode.ParamIncorrect;
                }

                if (!File.Exists(anonymDir + RECORDING_FILE))
                {
                    return HistoryErrorCode.TxtFileNotExist;
                }

                // Adds the anonymous recordings to the current list in memory; nothing is written
                // until the wav files are moved.
                HistoryNotes.Instance.ReadToList(anonymDir + RECORDING_FILE, mHistoryList, null, true);
                DirectoryInfo folderInfo = new DirectoryInfo(anonymDir);
                // Wav files keep their names, which are item IDs, so they match GetWavPathName
                // under the new root.
                foreach (FileInfo nextFile in folderInfo.GetFiles())
                {
                    if (nextFile.Name.EndsWith(".wav"))
                    {
                        File.Move(nextFile.FullName, mRootPath + nextFile.Name);
                    }
                }

                // Only the recordings file is rewritten, since only Recording entries were merged.
                WriteToJson(MeetingType.Recording);
                // The recursive delete also removes anything that was not moved, such as text or
                // highlight files.
                Directory.Delete(anonymDir, true);
                return HistoryErrorCode.Success;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "MergeAnonymoutMeeting", e.Message);
            }

            // Reached only after an exception; entries already added to the list and wav files
            // already moved stay where they are.
            return HistoryErrorCode.Failed;
        }

        /// <summary>
        /// 获取高亮
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public List<string> GetHighlight(HistoryProperty item)
        {
            // FindMeeting returns a pair: the stored item matching the argument, and the folder
            // holding it, or null at the top level.
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "GetHighlight", "Can't find");
                return null;
            }

            try
            {
                // Highlights are stored per item in HighLight\ItemID.txt under the user folder.
                string fileName = mRootPath + $"HighLight\\{recordItem.ItemID}.txt";
                if (!File.Exists(fileName))
                {
                    return null;
                }

                // Each line of the file becomes one entry, in order, exactly as SetHighlight wrote
                // it.
                return File.ReadAllLines(fileName).ToList();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "GetHighlight", e.Message);
            }

            return null;
        }

        /// <summary>
        /// 添加高亮
        /// </summary>
        /// <param name="item"></param>
        /// <param name="highlight"></param>
        /// <returns></returns>
        public HistoryErrorCode SetHighlight(HistoryProperty item, List<string> highlight)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "SetHighlight", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "SetHighlight", $"Item:{recordItem.Name}");
            try
            {
                // Checked only after the lookup, so an unknown item reports IDNotExist even when
                // highlight is also null.
                if (highlight == null)
                {
                    return HistoryErrorCode.ParamIncorrect;
                }

                // The highlight folder is created on first use.
                string fileFolder = mRootPath + "HighLight\\";
                if (!Directory.Exists(fileFolder))
                {
                    Directory.CreateDirectory(fileFolder);
                }

                string fileName = fileFolder + $"{recordItem.ItemID}.txt";
                // Replaces the whole file; an empty list leaves an empty file, not a missing one.
                File.WriteAllLines(fileName, highlight);

                return HistoryErrorCode.Success;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "SetHighlight", e.Message);
            }

            return HistoryErrorCode.Failed;
        }

        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="name"></param>
        /// <returns>历史记录、HistoryErrorCode</returns>
        public (HistoryProperty, HistoryErrorCode) CreateFolder(string name)
        {
            Logger.Instance.Info(ClassName, "CreateFolder", "name:" + name);
            // Null and empty names are rejected before the duplicate check.
            if (string.IsNullOrEmpty(name))
            {
                return (null, HistoryErrorCode.NameEmpty);
            }

            // 检查同名
            var duplicateFolder = HistoryListUtility.FindFolderByName(mHistoryList, name);
            if (duplicateFolder != null)
            {
                return (null, HistoryErrorCode.NameExist);
            }

            DateTime nowTime = DateTime.Now;

            // The new folder starts with an empty SubItems list because Move inserts into it.
            // Folder type makes WriteToJson rewrite both JSON files, and the folder is placed
            // first in the list.
            HistoryProperty item = new HistoryProperty
            {
                Type = MeetingType.Folder,
                CreateTime = nowTime,
                ModifyTime = nowTime,
                TxtModifyTime = nowTime,
                Name = name,
                IsSynced = false,
                Duration = new TimeSpan(0),
                ItemID = Guid.NewGuid().ToString(),
                SubItems = new List<HistoryProperty>()
            };

            // 插入到最前面
            mHistoryList.Insert(0, item);

            // 写入文件
            WriteToJson(MeetingType.Folder);

            return (item, HistoryErrorCode.Success);
        }

        /// <summary>
        /// 创建会议记录
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns></returns>
        public HistoryProperty CreateMeeting(MeetingType type)
        {
            DateTime nowTime = DateTime.Now;
            var title = string.Empty;
            // Any type without a case, such as Folder, gets an empty title, so the name starts
            // with the dash.
            switch (type)
            {
                case MeetingType.Recording:
                    title = StringResources.Records_TypeRecord;
                    break;
                case MeetingType.Transcription:
                    title = StringResources.Records_TypeTranscription;
                    break;
                case MeetingType.Translation:
                    title = StringResources.Records_TypeTranslation;
                    break;
                default:
                    break;
            }

            // Title, then the creation time as two-digit year, month, day and hour-minute-second,
            // separated by dashes.
            string nowName = title + "-" + nowTime.ToString(@"yy-MM-dd-HHmmss");
            // 重命名检测
            string defaultName = nowName;
            int index = 1;
            // When the name is taken, -1, -2 and so on are appended to the base name until one is
            // free; if both the base and -1 exist, the item gets -2.
            while (HistoryListUtility.FindMeetingByName(mHistoryList, defaultName) != null)
            {
                defaultName = nowName + String.Format("-{0}", index);
                ++index;
            }

            Logger.Instance.Info(ClassName, "CreateMeeting", string.Format("type:{0},Name:{1}", type, defaultName));
            HistoryProperty item = new HistoryProperty
            {
                Type = type,
                CreateTime = nowTime,
                ModifyTime = nowTime,
                TxtModifyTime = nowTime,
                Name = defaultName,
                IsSynced = false,
                Duration = new TimeSpan(0),
                ItemID = Guid.NewGuid().ToString(),
                SubItems = null
            };

            // 插入到最前面
            mHistoryList.Insert(0, item);

            // 设置进行中的item
            HistoryListUtility.OnGoingItem = item;

            // Nothing is written to disk here: the item exists only in mHistoryList and as
            // OnGoingItem until a Stop method saves it, and LoadPorpertyFromJson puts it back
            // after each reload.
            return item;
        }

        /// <summary>
        /// 是否为无效item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsInvaildItem(HistoryProperty item)
        {
            // A null item counts as valid.
            if (item == null)
            {
                return false;
            }
            
            if (item.Type == MeetingType.Translation ||
                item.Type == MeetingType.Transcription)
            {
                // A transcription or translation is invalid only when it is neither synced nor has
                // its text file in the user folder; recordings and folders are always valid here.
                if (!item.IsSynced && !File.Exists(GetTextPathName(item)))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// 获取录音文件路径，最终通过播放界面播放录音
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string GetRecordingPath(HistoryProperty item)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "GetRecordingPath", "Can't find");
                return null;
            }

            // While the meeting is still ongoing its audio is still in the temporary file, so that
            // path is returned instead of the final one.
            if (HistoryListUtility.IsOngoingItem(recordItem))
            {
                return GetTempWavPathName(recordItem);
            }
            
            return GetWavPathName(recordItem);
        }

        public bool ExistAudioFile(HistoryProperty item)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "ExistAudioFile", "Can't find");
                return false;
            }
            
            // Checks only the final file in the user folder, never the temporary one.
            return File.Exists(GetWavPathName(recordItem));
        }

        /// <summary>
        /// 文件夹重命名
        /// </summary>
        /// <param name="item"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public HistoryErrorCode FolderRename(HistoryProperty item, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return HistoryErrorCode.NameEmpty;
            }

            // 重命名检测
            var renameItem = HistoryListUtility.FindFolderByName(mHistoryList, name);
            // Checked before the item lookup, so renaming a folder to its current name also
            // returns NameExist.
            if (renameItem != null)
            {
                return HistoryErrorCode.NameExist;
            }

            // FindFolder looks only among folders, so a meeting passed here gives IDNotExist.
            renameItem = HistoryListUtility.FindFolder(mHistoryList, item);
            if (renameItem == null)
            {
                Logger.Instance.Error(ClassName, "FolderRename", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "FolderRename", "Item:" + renameItem.Name + " name to " + name);
            renameItem.Name = name;
            renameItem.ModifyTime = DateTime.Now;
            // For a folder, WriteToJson rewrites both JSON files.
            WriteToJson(item.Type);
            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// 会议记录重命名
        /// </summary>
        /// <param name="item"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public HistoryErrorCode MeetingRename(HistoryProperty item, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return HistoryErrorCode.NameEmpty;
            }

            // 重命名检测
            var renameItem = HistoryListUtility.FindMeetingByName(mHistoryList, name);
            // A meeting renamed to its own current name is also rejected, since the lookup finds
            // the meeting itself.
            if (renameItem != null)
            {
                return HistoryErrorCode.NameExist;
            }

            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            renameItem = mas.Item1;
            if (renameItem == null)
            {
                Logger.Instance.Error(ClassName, "MeetingRename", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "MeetingRename", "Item:" + renameItem.Name + " name to " + name);
            renameItem.Name = name;
            renameItem.ModifyTime = DateTime.Now;
            // An ongoing meeting is not saved yet; its new name is written when its Stop method
            // calls WriteToJson.
            if (!HistoryListUtility.IsOngoingItem(renameItem))
            {
                WriteToJson(renameItem.Type);
            }

            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// 获取文件夹信息
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public HistoryProperty GetFolder(HistoryProperty item)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            var prevFolder = mas.Item2;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "GetFolder", "Can't find");
                return null;
            }

            // Null for an item at the top level and also for an unknown item; only the error log
            // tells them apart.
            return prevFolder;
        }

        /// <summary>
        /// 将会议记录/文件夹移动到指定文件夹，若指定文件夹为null则移动到根目录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public HistoryErrorCode Move(HistoryProperty item, string name = null)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            var prevFolder = mas.Item2;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "Move", "Can't find item");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "Move", "Item:" + recordItem.Name + " to " + name);

            // An empty or null name means the top level; an item already there returns Success
            // with no change and no write.
            if (string.IsNullOrEmpty(name))
            {
                if (prevFolder == null)
                {
                    return HistoryErrorCode.Success;
                }

                // The top-level insert at index 0 happens before the removal below, while the item
                // is still in its old folder.
                recordItem.ModifyTime = DateTime.Now;
                // 列表第一层插入
                mHistoryList.Insert(0, recordItem);
            }
            else
            {
                // Targets are looked up by folder name, not by ID.
                var folder = HistoryListUtility.FindFolderByName(mHistoryList, name);
                if (folder == null)
                {
                    Logger.Instance.Error(ClassName, "Move", "Can't find folder");
                    return HistoryErrorCode.FolderNotExist;
                }

                // Moving into the folder that already holds the item changes nothing and writes
                // nothing.
                if (folder == prevFolder)
                {
                    return HistoryErrorCode.Success;
                }

                recordItem.ModifyTime = DateTime.Now;
                // 第一层插入
                folder.SubItems.Insert(0, recordItem);
            }

            // The item is taken out of the list it was found in, after the insert, so it is never
            // absent from both places.
            if (prevFolder == null)
            {
                mHistoryList.Remove(recordItem);
            }
            else
            {
                prevFolder.SubItems.Remove(recordItem);
            }

            // An ongoing meeting is saved later by its Stop method, so only finished items are
            // written here.
            if (!HistoryListUtility.IsOngoingItem(recordItem))
            {
                WriteToJson(recordItem.Type);
            }

            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public HistoryErrorCode FolderDelete(HistoryProperty item)
        {
            var deleteItem = HistoryListUtility.FindFolder(mHistoryList, item);
            if (deleteItem == null)
            {
                Logger.Instance.Error(ClassName, "FolderDelete", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "FolderDelete", "Item:" + deleteItem.Name);
            // One ongoing meeting in the folder blocks the delete of the whole folder before any
            // file is removed.
            if (deleteItem.SubItems.Exists(i => HistoryListUtility.IsOngoingItem(i)))
            {
                return HistoryErrorCode.MeetingIsRecording;
            }

            // 需要删除子item相关文件
            foreach (var subitem in deleteItem.SubItems)
            {
                // Each sub-item's text, wav and highlight files are deleted and its ID goes to the
                // trash list before the folder itself is removed.
                RemoveMeetingFiles(subitem);
                AddToTrashList(subitem.ItemID);
            }

            // Folders live only at the top level, so the folder is removed from mHistoryList
            // directly.
            mHistoryList.Remove(deleteItem);
            AddToTrashList(deleteItem.ItemID);

            // Folder type makes WriteToJson save both files, covering sub-items of any type.
            WriteToJson(deleteItem.Type);

            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// 删除会议记录
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public HistoryErrorCode MeetingDelete(HistoryProperty item)
        {
            // 需要删除会议相关文件
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var deleteItem = mas.Item1;
            var prevFolder = mas.Item2;
            if (deleteItem == null)
            {
                Logger.Instance.Error(ClassName, "MeetingDelete", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "MeetingDelete", "Item:" + deleteItem.Name);
            // The meeting being recorded cannot be deleted; the caller must stop it first.
            if (HistoryListUtility.IsOngoingItem(deleteItem))
            {
                return HistoryErrorCode.MeetingIsRecording;
            }

            // The item is removed from whichever list held it: the top level, or its folder's
            // SubItems.
            if (prevFolder == null)
            {
                mHistoryList.Remove(deleteItem);
            }
            else
            {
                prevFolder.SubItems.Remove(deleteItem);
            }

            // Files are removed after the list update; errors deleting them are swallowed inside
            // RemoveMeetingFiles.
            RemoveMeetingFiles(deleteItem);
            AddToTrashList(deleteItem.ItemID);
            WriteToJson(deleteItem.Type);
            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// 完成录音
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public HistoryErrorCode StopRecording(HistoryProperty item)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "StopRecording", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            // 将临时录音转移到最终文件
            HistoryListUtility.OnGoingItem = null;
            // OnGoingItem is cleared first, so the item counts as finished even if the move below
            // fails. The duration is read from the temporary file's size before that file is moved
            // away.
            recordItem.Duration = GetFileDurationFromTempWav(recordItem);

            try
            {
                lock (mFileMoveLock)
                {
                    // Moves the temporary file from the system temp folder to ItemID.wav in the
                    // user folder.
                    File.Move(GetTempWavPathName(recordItem), GetWavPathName(recordItem));
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "StopRecording", e.Message);
                // On failure nothing is saved to JSON, yet OnGoingItem is already cleared and
                // Duration already set.
                return HistoryErrorCode.Failed;
            }

            recordItem.ModifyTime = DateTime.Now;
            WriteToJson(recordItem.Type);
            // Reports the finished recording's duration through LudpWapper.
            LudpWapper.Instance.MeetingEndRecording(recordItem.Duration);
            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// 完成转写
        /// </summary>
        /// <param name="item"></param>
        /// <param name="language"></param>
        /// <param name="content"></param>
        /// <param name="saveAudio"></param>
        /// <returns></returns>
        public HistoryErrorCode StopTranscription(HistoryProperty item, string language,
            List<TranscriptionProperty> content, bool saveAudio)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "StopTranscription", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "StopTranscription",
                "Item:" + recordItem.Name + ", language: " + language);

            // 录制处理
            HistoryListUtility.OnGoingItem = null;
            // As in StopRecording, the item stops being ongoing and gets its duration from the
            // temporary file before that file is moved or deleted.
            recordItem.Duration = GetFileDurationFromTempWav(recordItem);
            bool audioSaved = true;
            try
            {
                // With saveAudio true the temporary wav becomes the final file; otherwise it is
                // deleted, and the meeting keeps only its text.
                if (saveAudio)
                {
                    lock (mFileMoveLock)
                    {
                        File.Move(GetTempWavPathName(recordItem), GetWavPathName(recordItem));
                    }
                }
                else
                {
                    File.Delete(GetTempWavPathName(recordItem));
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "StopTranscription", e.Message);
                // The result fails only when a requested save failed: saveAudio true with a failed
                // move gives audioSaved false and Failed, while a failed delete with saveAudio
                // false still returns Success.
                audioSaved = !saveAudio;
            }

            // The transcript and the JSON below are written whatever happened to the audio.
            LudpWapper.Instance.MeetingEndTranscribing(recordItem.Duration);

            // 转写信息文件记录
            HistoryTranscription.Instance.AddTranscription(GetTextPathName(recordItem), language, content);

            // 会议记录配置文件
            recordItem.ModifyTime = DateTime.Now;
            recordItem.TxtModifyTime = DateTime.Now;
            WriteToJson(recordItem.Type);
            // Failed here still means the transcript and the JSON entry were saved.
            return audioSaved ? HistoryErrorCode.Success : HistoryErrorCode.Failed;
        }

        /// <summary>
        /// 会议转写编辑
        /// </summary>
        /// <param name="item"></param>
        /// <param name="language"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public HistoryErrorCode EditTranscription(HistoryProperty item, string language,
            List<TranscriptionProperty> content)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "EditTranscription", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "EditTranscription",
                "Item:" + recordItem.Name + ", language: " + language);

            // 转写信息文件记录
            HistoryTranscription.Instance.AddTranscription(GetTextPathName(recordItem), language, content);
            // 会议记录配置文件
            recordItem.TxtModifyTime = DateTime.Now;
            // Only TxtModifyTime changes on an edit, so sorting by Modified picks it up through
            // the later of the two times.
            WriteToJson(recordItem.Type);
            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// Progress callback given the stored item, a progress value and the engine's status.
        /// </summary>
        public delegate void TranscriptionProcess(HistoryProperty item, int process,
            VoiceEngine.TranscriptionStatus status);

        public void SetTranscriptionStatusHandler(TranscriptionProcess handler)
        {
            // Removing before adding keeps a handler that is registered twice from being invoked
            // twice.
            mTranscriptionHandler -= handler;
            mTranscriptionHandler += handler;
        }

        public HistoryErrorCode OfflineTranscription(HistoryProperty item, string language)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "OfflineTranscription", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            // Reports the start with the language before the job is handed over.
            LudpWapper.Instance.MeetingStartOfflineTranscribing(language);
            // The job reads the final wav in the user folder, so it needs audio that was saved
            // when the meeting stopped.
            return HistoryOfflineTrans.Instance.StartTranscribing(recordItem, language, GetWavPathName(recordItem));
        }

        public bool IsTranscribing(HistoryProperty item)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "IsTranscribing", "Can't find");
                return false;
            }

            // Asks HistoryOfflineTrans about the stored item; an unknown item is reported as not
            // transcribing.
            return HistoryOfflineTrans.Instance.IsTranscribing(recordItem);
        }

        /// <summary>
        /// 查找转写记录是否存在指定语言转写
        /// </summary>
        /// <param name="item"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool ExistTranscription(HistoryProperty item, string language)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "ExistTranscription", "Can't find");
                return false;
            }

            // Looks for the language inside the item's text file; an unknown item gives false.
            return HistoryTranscription.Instance.ExistTranscription(GetTextPathName(recordItem), language);
        }

        /// <summary>
        /// 查找转写记录存在的转写语言
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string[] ExistTranscriptionList(HistoryProperty item)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "ExistTranscriptionList", "Can't find");
                return null;
            }

            // Null for an unknown item; otherwise the languages found in the item's text file.
            return HistoryTranscription.Instance.ExistTranscriptionList(GetTextPathName(recordItem));
        }

        /// <summary>
        /// 获取转写记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="language">语言，会议类型为转写时不必传，回调正确的</param>
        /// <returns></returns>
        public List<TranscriptionProperty> GetTranscription(HistoryProperty item, string language)
        {
            List<TranscriptionProperty> content = null;
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            // Text is read only for Transcription items; a translation or recording falls through
            // to the empty result.
            if (recordItem != null && recordItem.Type == MeetingType.Transcription)
            {
                content = HistoryTranscription.Instance.GetTranscription(GetTextPathName(recordItem), language);
            }

            // The caller always gets a list, empty when nothing was found.
            if (content == null)
            {
                Logger.Instance.Error(ClassName, "GetTranscription", "Can't find");
                content = new List<TranscriptionProperty>();
            }

            return content;
        }

        /// <summary>
        /// 完成同声传译录制
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceLanguage"></param>
        /// <param name="targetLanguage"></param>
        /// <param name="content"></param>
        /// <param name="saveAudio"></param>
        /// <returns></returns>
        public HistoryErrorCode StopTranslation(HistoryProperty item, string sourceLanguage, string targetLanguage,
            List<TranslationProperty> content, bool saveAudio)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "StopTranslation", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "StopTranslation",
                "Item:" + recordItem.Name + ", language: " + sourceLanguage + " - " + targetLanguage);
            // 录制处理
            HistoryListUtility.OnGoingItem = null;
            // Same sequence as StopTranscription: clear the ongoing item and take the duration
            // before moving or deleting the temporary file.
            recordItem.Duration = GetFileDurationFromTempWav(recordItem);
            bool audioSaved = true;
            try
            {
                if (saveAudio)
                {
                    lock (mFileMoveLock)
                    {
                        File.Move(GetTempWavPathName(recordItem), GetWavPathName(recordItem));
                    }
                }
                else
                {
                    File.Delete(GetTempWavPathName(recordItem));
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "StopTranslation", e.Message);
                // Same rule as StopTranscription: only a failed save with saveAudio true makes the
                // result Failed.
                audioSaved = !saveAudio;
            }

            // 转写信息文件记录
            recordItem.ModifyTime = DateTime.Now;
            recordItem.TxtModifyTime = DateTime.Now;
            // Stores both languages with the segments in the item's text file.
            HistoryTranslation.Instance.SetTranslation(GetTextPathName(recordItem), sourceLanguage, targetLanguage,
                content);

            // 会议记录配置文件
            WriteToJson(recordItem.Type);
            // The end of the session is reported after the JSON is written.
            LudpWapper.Instance.MeetingEndTranslating(recordItem.Duration);
            Logger.Instance.Info(ClassName, "StopTranslation", "Success");
            return audioSaved ? HistoryErrorCode.Success : HistoryErrorCode.Failed;
        }

        /// <summary>
        /// 同声传译编辑
        /// </summary>
        /// <param name="item"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public HistoryErrorCode EditTranslation(HistoryProperty item, List<TranslationProperty> content)
        {
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                Logger.Instance.Error(ClassName, "EditTranslation", "Can't find");
                return HistoryErrorCode.IDNotExist;
            }

            Logger.Instance.Info(ClassName, "EditTranslation", "Item:" + recordItem.Name);
            // 仅需要更新文本修改时间
            recordItem.TxtModifyTime = DateTime.Now;
            // 重写翻译内容
            HistoryTranslation.Instance.SetTranslation(GetTextPathName(recordItem), null, null, content);

            // 会议记录配置文件
            WriteToJson(recordItem.Type);
            // Reports the end again using the Duration stored when the translation was stopped.
            LudpWapper.Instance.MeetingEndTranslating(recordItem.Duration);
            Logger.Instance.Info(ClassName, "EditTranslation", "Success");
            return HistoryErrorCode.Success;
        }

        /// <summary>
        /// 获取同声传译记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public List<TranslationProperty> GetTranslation(HistoryProperty item, ref string source, ref string target)
        {
            List<TranslationProperty> content = null;
            var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
            var recordItem = mas.Item1;
            if (recordItem != null && recordItem.Type == MeetingType.Translation)
            {
                // Fills source and target through the ref parameters; both keep their values when
                // the item is missing or is not a Translation.
                content = HistoryTranslation.Instance.GetTranslation(GetTextPathName(recordItem), ref source,
                    ref target);
            }

            // The caller always gets a list, empty when nothing was found.
            if (content == null)
            {
                Logger.Instance.Error(ClassName, "GetTranslation", "Can't find");
                content = new List<TranslationProperty>();
            }

            return content;
        }

        /// <summary>
        /// 导出音频与文本
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public HistoryErrorCode ExportFile(string filePath, HistoryProperty item)
        {
            try
            {
                var mas = HistoryListUtility.FindMeeting(mHistoryList, item);
                var recordItem = mas.Item1;
                if (recordItem == null)
                {
                    Logger.Instance.Error(ClassName, "ExportFile", "Can't find");
                    return HistoryErrorCode.IDNotExist;
                }

                // filePath is a directory; exported files are named after the item's display name.
                string path = filePath + "\\";
                // An ongoing meeting gives the temporary wav path, so its audio so far is what
                // gets exported.
                string recordPath = GetRecordingPath(recordItem);
                if (File.Exists(recordPath))
                {
                    string fileWav = path + recordItem.Name + ".wav";
                    // An existing export with the same name is overwritten; a missing audio file
                    // just skips this step.
                    File.Copy(recordPath, fileWav, true);
                }

                string fileWords = path + recordItem.Name + ".txt";
                // The text export decides the result, so audio that was copied can still come with
                // a TxtFileNotExist result.
                return ExportTxtFile(fileWords, recordItem);
            }
            catch (Exception)
            {
                // Any exception, including one from the copy, becomes Failed; files already
                // written stay on disk.
                return HistoryErrorCode.Failed;
            }
        }

        /// <summary>
        /// 导出文本记录文件
        /// </summary>
        /// <param name="filePath">导出的文件目录</param>
        /// <param name="item"></param>
        /// <returns></returns>
        private HistoryErrorCode ExportTxtFile(string filePath, HistoryProperty item)
        {
            try
            {
                // Only translations and transcriptions have text to export.
                if (item.Type == MeetingType.Translation)
                {
                    //导出同声传译记录
                    string s1 = String.Empty,
                        s2 = String.Empty;
                    // Reads with GetTranslation, which looks the item up again in mHistoryList.
                    var translation = GetTranslation(item, ref s1, ref s2);
                    // 文件不存在，返回
                    if (translation == null)
                    {
                        return HistoryErrorCode.TxtFileNotExist;
                    }

                    // CreateText replaces any existing file at that path.
                    StreamWriter file = File.CreateText(filePath);
                    file.AutoFlush = true;
                    foreach (var content in translation)
                    {
                        //SpeechSide
                        string info = "我方";
                        if (content.side == SpeechSide.Remote)
                        {
                            info = "对方";
                        }

                        // The header line is the speaker label followed by the segment's start and
                        // end, joined by " - ".
                        info = info + HistoryListUtility.TimeSpanToString(content.start) + " - " +
                               HistoryListUtility.TimeSpanToString(content.end);
                        file.WriteLine(info);
                        file.WriteLine(content.sourceText);
                        // Each translation segment takes three lines: header, source text, target
                        // text.
                        file.WriteLine(content.targetText);
                    }

                    file.Close();
                }
                else if (item.Type == MeetingType.Transcription)
                {
                    //导出转写记录
                    var script = GetTranscription(item, null);
                    if (script == null)
                    {
                        return HistoryErrorCode.TxtFileNotExist;
                    }

                    StreamWriter file = File.CreateText(filePath);
                    file.AutoFlush = true;
                    foreach (var content in script)
                    {
                        //SpeechSide
                        string info = "我方";
                        if (content.side == SpeechSide.Remote)
                        {
                            info = "对方";
                        }

                        info = info + HistoryListUtility.TimeSpanToString(content.start) + " - " +
                               HistoryListUtility.TimeSpanToString(content.end);

                        file.WriteLine(info);
                        // Each transcription segment takes two lines: header and text.
                        file.WriteLine(content.text);
                    }

                    file.Close();
                }
                else
                {
                    // Recordings and folders write no text file.
                    return HistoryErrorCode.TxtFileNotExist;
                }

                return HistoryErrorCode.Success;
            }
            catch (Exception)
            {
                return HistoryErrorCode.Failed;
            }
        }

        // 处理离线转写结果
        private void OfflineTransHandler(string meetingID, int process, VoiceEngine.TranscriptionStatus status,
            string language, List<TranscriptionProperty> result)
        {
            // The callback only gets the meeting ID, so the stored item is looked up by ID; a
            // deleted meeting ends the call quietly.
            var mas = HistoryListUtility.FindMeetingByID(mHistoryList, meetingID);
            var recordItem = mas.Item1;
            if (recordItem == null)
            {
                // 会议记录已被删除
                return;
            }

            Logger.Instance.Info(ClassName, $"OfflineTransHandler {process}, {status}");
            // Only a completed job saves text; other statuses are only forwarded to subscribers.
            if (status == VoiceEngine.TranscriptionStatus.Completed)
            {
                HistoryTranscription.Instance.AddTranscription(GetTextPathName(recordItem), language, result);
                if (recordItem.Type == MeetingType.Recording)
                {
                    // A recording that gets a transcript becomes a Transcription item.
                    recordItem.Type = MeetingType.Transcription;
                    recordItem.ModifyTime = DateTime.Now;
                    // The recordings file is rewritten because the item changed type; the reload
                    // event is raised after that write.
                    WriteToJson(MeetingType.Recording);
                    EHistoryReloadHander?.Invoke(); // 没有文件夹的情况下会重置列表界面，只能放下面
                }

                // 会议记录配置文件
                recordItem.TxtModifyTime = DateTime.Now;
                // With the new type this writes the notes file, so a converted recording ends up
                // saved in both files.
                WriteToJson(recordItem.Type);
            }

            // Every status is forwarded, including progress updates, to the handlers set through
            // SetTranscriptionStatusHandler.
            mTranscriptionHandler?.Invoke(recordItem, process, status);

            // The end is reported both for a completed job and for one in progress with an error.
            if (status == VoiceEngine.TranscriptionStatus.Completed ||
                status == VoiceEngine.TranscriptionStatus.InProgressWithError)
            {
                LudpWapper.Instance.MeetingEndOfflineTranscribing(recordItem.Duration);
            }
        }

        private void MoveDirectory(string sourceDir, string destDIr)
        {
            // Destination folders are created as needed at every level.
            if (!Directory.Exists(destDIr))
            {
                Directory.CreateDirectory(destDIr);
            }

            var subDirs = new DirectoryInfo(sourceDir);
            var files = subDirs.GetFiles();
            foreach (var item in files)
            {
                var objPath = Path.Combine(destDIr, item.Name);
                // Files already at the destination are deleted so that MoveTo does not fail on
                // them.
                if (File.Exists(objPath))
                {
                    File.Delete(objPath);
                }

                item.MoveTo(objPath);
            }

            // Subfolders are handled by recursion, which creates each one under the destination.
            var folders = subDirs.GetDirectories();
            foreach (var folder in folders)
            {
                MoveDirectory(folder.FullName, Path.Combine(destDIr, folder.Name));
            }

            // Non-recursive delete; by now every file and subfolder has been moved out, so the
            // source is empty.
            Directory.Delete(sourceDir);
        }

        private string GetUserFolder(string userName, string root = null)
        {
            if (root == null)
            {
                // With no root given, the configured record directory is used.
                root = MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.RecordDir);
            }

            // The folder name is the lowercase hex SHA-256 of the user name's bytes in the system
            // default encoding, cut to its first 32 characters, so the same name always maps to
            // the same folder.
            SHA256Managed hash = new SHA256Managed();
            string folder = BitConverter
                .ToString(hash.ComputeHash(Encoding.Default.GetBytes(userName)))
                .Replace("-", "").ToLower().Substring(0, 32);
            // The trailing backslash lets callers append file names directly.
            return root + "\\" + folder + "\\";
        }

        private void LoadPorpertyFromJson()
        {
            // The ongoing item is not in the JSON files, so it and its folder's ID are kept aside
            // to be put back after the reload.
            string backupOngoingTopFolderId = string.Empty;
            // 备份正在进行的会议记录
            if (HistoryListUtility.OnGoingItem != null)
            {
                Logger.Instance.Info(ClassName, "LoadPorpertyFromJson",
                    "Save ongoing " + HistoryListUtility.OnGoingItem.Name);
                var mas = HistoryListUtility.FindMeeting(mHistoryList, HistoryListUtility.OnGoingItem);
                var recordItem = mas.Item1;
                var prevFolder = mas.Item2;
                // An ongoing item that is no longer in the list is dropped, so it is not put back
                // below.
                if (recordItem == null)
                {
                    Logger.Instance.Error(ClassName, "LoadPorpertyFromJson",
                        "OnGoingItem invalid, why!!");
                    HistoryListUtility.OnGoingItem = null;
                }

                // Only the folder ID is kept, because the folder objects are rebuilt by the
                // reload.
                if (prevFolder != null)
                {
                    backupOngoingTopFolderId = prevFolder.ItemID;
                }
            }

            // The history and the trash are read into new lists, which replace the old ones only
            // once they are complete, so a thread reading the old list never sees it cleared or
            // half read.
            var historyList = new List<HistoryProperty>();
            var trashList = new List<TrashProperty>();

            lock (mFileMoveLock)
            {
                // Both files are read into the same list under the lock, so no write can happen in
                // between; only the notes file fills the trash list.
                HistoryNotes.Instance.ReadToList(mRootPath + NOTES_FILE, historyList, trashList, false);
                HistoryNotes.Instance.ReadToList(mRootPath + RECORDING_FILE, historyList, null, true);
            }

            // 还原正在进行的会议记录
            if (HistoryListUtility.OnGoingItem != null)
            {
                HistoryProperty prevFolder = null;
                // The folder is found by ID in the new list.
                if (!string.IsNullOrEmpty(backupOngoingTopFolderId))
                {
                    prevFolder = HistoryListUtility.FindFolderByID(historyList, backupOngoingTopFolderId);
                }

                // If its folder is gone, the ongoing item is added at the end of the top level,
                // not at the front.
                if (prevFolder == null)
                {
                    historyList.Add(HistoryListUtility.OnGoingItem);
                }
                else
                {
                    prevFolder.SubItems.Add(HistoryListUtility.OnGoingItem);
                }
            }

            // The new lists replace the old ones only here, after both files were read.
            mHistoryList = historyList;
            mTrashList = trashList;

            Logger.Instance.Info(ClassName, "LoadPorpertyFromJson",
                string.Format("Load count = {0}", mHistoryList.Count));
        }

        private string GetTempWavPathName(HistoryProperty item)
        {
            // Temporary audio lives in the system temp folder under the item ID until a Stop
            // method moves or deletes it.
            return Path.GetTempPath() + item.ItemID + ".wav";
        }

        private string GetWavPathName(HistoryProperty item)
        {
            // Final audio lives in the user folder under the item ID.
            return mRootPath + item.ItemID + ".wav";
        }

        private string GetTextPathName(HistoryProperty item)
        {
            // The transcription or translation text lives next to the audio, under the same ID.
            return mRootPath + item.ItemID + ".txt";
        }

        //根据item删除文件
        private void RemoveMeetingFiles(HistoryProperty item)
        {
            //text文件
            try
            {
                // Each of the three deletes has its own try, so failing to delete one file still
                // lets the others go; errors are dropped silently.
                string textPath = GetTextPathName(item);
                if (File.Exists(textPath))
                {
                    File.Delete(textPath);
                }
            }
            catch (Exception)
            {
            }

            //wav文件
            try
            {
                string wavPath = GetWavPathName(item);
                if (File.Exists(wavPath))
                {
                    File.Delete(wavPath);
                }
            }
            catch (Exception)
            {
            }

            //高亮文件
            try
            {
                // Same highlight path as GetHighlight and SetHighlight.
                string highlightPath = mRootPath + $"HighLight\\{item.ItemID}.txt";
                if (File.Exists(highlightPath))
                {
                    File.Delete(highlightPath);
                }
            }
            catch (Exception)
            {
            }
        }

        // 添加到回收区列表
        private void AddToTrashList(string id)
        {
            // Only the ID and delete time are kept; callers save the list through WriteToJson.
            TrashProperty tempTrashItem = new TrashProperty()
            {
                DeleteTime = DateTime.Now,
                ItemID = id,
            };
            mTrashList.Add(tempTrashItem);
            // The list holds at most 100 entries: adding the 101st drops the oldest, at index 0.
            if (mTrashList.Count > 100)
            {
                mTrashList.RemoveAt(0);
            }

            //最大回收区会议记录数量暂时定为100
        }

        // 从temp.wav中获取录音时间
        private TimeSpan GetFileDurationFromTempWav(HistoryProperty item)
        {
            // Zero is returned when the temporary file does not exist.
            long duration = 0;

            //根据文件大小估算
            FileInfo fileInfo = new FileInfo(GetTempWavPathName(item)); //实例化文件流记录器
            // The size is turned into milliseconds: 16000 samples per second, 2 bytes each, 2
            // channels gives 64 bytes per millisecond. After subtracting the header, a 640046-byte
            // file gives (640046 - 46) / 64 = 10000 ms, which is 10 seconds.
            if (fileInfo != null && fileInfo.Exists)
            {
                //采样率 16000 位宽16bit 双通道，44byte为头信息  16000 * 2 * 2
                //降低精度，不需要秒以下
                duration = (fileInfo.Length - 46) / (64);
            }

            // The value computed above is in milliseconds, not seconds.
            return TimeSpan.FromMilliseconds(duration);
        }

        //将 _historyList写入Json
        private void WriteToJson(MeetingType type)
        {
            // Writes happen under the same lock as file moves and JSON reads.
            lock (mFileMoveLock)
            {
                // Folder and ALL changes may affect entries of any type, so both files are
                // rewritten.
                if (type == MeetingType.Folder || type == MeetingType.ALL)
                {
                    HistoryNotes.Instance.WriteToJson(mHistoryList, null, mRootPath + RECORDING_FILE, true);
                    HistoryNotes.Instance.WriteToJson(mHistoryList, mTrashList, mRootPath + NOTES_FILE, false);
                }
                else if (type == MeetingType.Recording)
                {
                    // Recording changes touch only the recordings file.
                    HistoryNotes.Instance.WriteToJson(mHistoryList, null, mRootPath + RECORDING_FILE, true);
                }
                else
                {
                    // Transcription and Translation changes go to the notes file together with the
                    // trash list.
                    HistoryNotes.Instance.WriteToJson(mHistoryList, mTrashList, mRootPath + NOTES_FILE, false);
                }
            }
        }

        private void SortOneFolder(List<HistoryProperty> list, SortBy sort)
        {
            // With None, each list keeps its stored order.
            if (sort != SortBy.None)
            {
                list.Sort(delegate(HistoryProperty x, HistoryProperty y)
                {
                    if (sort == SortBy.Modified)
                    {
                        DateTime x1 = x.ModifyTime;
                        DateTime y1 = y.ModifyTime;
                        // The key is the later of ModifyTime and TxtModifyTime: an item whose text
                        // was edited after its last rename or move is ranked by the edit time.
                        if (DateTime.Compare(x.TxtModifyTime, x.ModifyTime) > 0)
                        {
                            x1 = x.TxtModifyTime;
                        }

                        if (DateTime.Compare(y.TxtModifyTime, y.ModifyTime) > 0)
                        {
                            y1 = y.TxtModifyTime;
                        }

                        // y is compared with x, so the newest item comes first.
                        return y1.CompareTo(x1);
                    }
                    else if (sort == SortBy.Created)
                    {
                        return y.CreateTime.CompareTo(x.CreateTime);
                    }

                    // Sort values with no rule here leave pairs equal.
                    return 0;
                });
            }
        }

        // 根据指定的排序规则进行排序
        private List<HistoryProperty> SortHistory(List<HistoryProperty> list, SortBy sort)
        {
            // The top level is sorted first, then each folder's own list.
            SortOneFolder(list, sort);
            foreach (var nextItem in list)
            {
                if (nextItem.Type == MeetingType.Folder)
                {
                    // Only one level is sorted, matching the one level of folders the list holds.
                    SortOneFolder(nextItem.SubItems, sort);
                }
            }

            return list;
        }

        // 按类型进行过滤
        private List<HistoryProperty> FilterHistory(List<HistoryProperty> list, MeetingType filter)
        {
            // ALL returns the same list object, not a copy.
            if (filter == MeetingType.ALL)
            {
                return list;
            }

            var outputList = new List<HistoryProperty>();
            // Folder returns only the top-level folders, each with its full SubItems list.
            if (filter == MeetingType.Folder)
            {
                // 文件夹只返回一级结果
                outputList = list.FindAll((item) => { return item.Type == MeetingType.Folder; });
            }
            else
            {
                // Top-level items of the wanted type are kept; folders are replaced by copies that
                // hold only matching sub-items.
                foreach (var nextItem in list)
                {
                    // 其他类型的结果添加文件夹类型
                    if (nextItem.Type == filter)
                    {
                        outputList.Add(nextItem);
                    }

                    // A folder with no matching sub-item is left out of the result.
                    if (nextItem.Type == MeetingType.Folder)
                    {
                        var sutItem = nextItem.SubItems.FindAll(i => i.Type == filter);
                        if (sutItem.Count <= 0)
                        {
                            continue;
                        }

                        //浅拷贝 - 构造一个文件夹用于展示
                        var sendItemTemp = new HistoryProperty(nextItem);
                        // The copy gets a new list from FindAll, so the stored folder's SubItems
                        // is untouched by the filter.
                        sendItemTemp.SubItems = sutItem;
                        outputList.Add(sendItemTemp);
                    }
                }
            }

            // Top-level items and the sub-items in folder copies are the stored objects, so
            // changes to them show in mHistoryList.
            return outputList;
        }
    }
}
