/*
 * Keeps the meeting history in step with a cloud store. The history is a local JSON notes file
 * plus one text file per meeting. A background loop started by the constructor runs a pass every
 * five minutes. Each pass waits until SetUserinfo has supplied both paths, the cloud switch
 * setting is on, and authorization succeeds. A pass lists the cloud folder, loads the cloud and
 * local notes, and merges their items and trash records. It then uploads text files, writes the
 * merged notes locally and to the cloud, and deletes cloud files that no merged item refers to.
 * The merge helpers share the cached cloud listing and three work lists, and the merge clears
 * those lists at its start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Voice.Common;
using Evritra.Voice.Common.Http;
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.Common.Settings;
using Newtonsoft.Json;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    public class HistoryCloudSync
    {
        /// <summary>
        /// Double-checked locking. The outer test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from each building an instance, which
        /// matters because every construction starts another endless sync loop.
        /// </summary>
        public static HistoryCloudSync Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new HistoryCloudSync();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Called straight from the sync loop after a pass returns true, so it runs on that
        /// background task's thread.
        /// </summary>
        public delegate void SyncedCB();
        /// <summary>
        /// father is the itemID of the folder that holds item, or null for an item at the root of
        /// the list.
        /// </summary>
        private delegate void IteratorHandler(string father, MeetingItem item);

        /// <summary>
        /// Shape of the notes JSON: content holds the root-level items, and trash holds the
        /// deletion records.
        /// </summary>
        private class MeetingList
        {
            public List<MeetingItem> content { get; set; }
            public List<Trash> trash { get; set; }
        }
        /// <summary>
        /// deleted is a timestamp read by HistoryListUtility.StringToDateTime. itemID names the
        /// item that was removed, so the other side can drop it as well.
        /// </summary>
        public class Trash
        {
            public string deleted { get; set; }
            public string itemID { get; set; }
        }

        /// <summary>
        /// An item whose type is "folder" holds its children in content, one level deep. modified
        /// decides which side's record wins a merge, and txtModified decides which side's text file
        /// wins.
        /// </summary>
        public class MeetingItem
        {
            public string type { get; set; }
            public string created { get; set; }
            public string modified { get; set; }
            public string txtModified { get; set; }
            public string name { get; set; }
            public bool isSynced { get; set; }
            public string duration { get; set; }
            public string itemID { get; set; }
            public List<MeetingItem> content { get; set; }
        }

        private static readonly string ClassName = "HistoryCloudSync";
        private static readonly object _lock = new object();
        private static HistoryCloudSync _instance = null;

        private HistoryCloudSync.SyncedCB mSyncedCB;
        /// <summary>
        /// Joined directly to an item ID in GetTextFileName and RemoveLocalItem, so it must end
        /// with a path separator.
        /// </summary>
        private string mUserFolder;
        /// <summary>
        /// Both the local notes file and the name of its cloud copy, since cloud lookups match on
        /// the file name alone.
        /// </summary>
        private string mNotesPath;
        /// <summary>
        /// The cloud folder listing that FindUDSFileByName searches. It is re-read after steps that
        /// add or remove cloud files.
        /// </summary>
        private List<UDSFileInfo> mUDSFileList;
        /// <summary>
        /// IDs of items whose local text is newer than the cloud copy. The merge fills it, and
        /// UpLoadFilesToCloud uploads and trims it.
        /// </summary>
        private List<string> mBeUploadList = new List<string>();
        /// <summary>
        /// Local items that AddItem could not place because their folder was not yet in the merged
        /// list. They are retried after both passes of the merge.
        /// </summary>
        private List<MeetingItem> mLoaclUnAddedList = new List<MeetingItem>();
        private List<MeetingItem> mCloudUnAddedList = new List<MeetingItem>();

        /// <summary>
        /// Starts the endless sync loop. Any exception inside a pass is logged, and the loop still
        /// sleeps and tries again.
        /// </summary>
        public HistoryCloudSync()
        {
            Task task = new Task(() =>
            {
                while (true)
                {
                    Logger.Instance.Info(ClassName, "HistoryCloudSync", "Start");
                    try
                    {
                        // Nothing happens until SetUserinfo has given both paths, so passes before
                        // that only log and sleep.
                        if ( (!string.IsNullOrEmpty(mUserFolder)) && (!string.IsNullOrEmpty(mNotesPath)) ) 
                        {
                            // bool.Parse throws on a missing or non-boolean setting. That throw is
                            // caught by the outer try, so the loop keeps running.
                            if (bool.Parse(MeetingAssistantSetting.Instance.ReadSetting(MeetingAssistantSetting.SettingItem.CloudSwitch)))
                            {
                                Logger.Instance.Info(ClassName, "HistoryCloudSync", "Check UDS auth");
                                // Authorization is tried only when not already authorized, and it
                                // blocks on .Result. If it fails, IsAuthed stays false and the
                                // pass is skipped.
                                if ((!UDSAuth.Instance.IsAuthed) &&
                                    UDSAuth.Instance.AuthorizeAsync(EvritraIDManager.Instance.GetToken(), EvritraIDManager.Instance.GetRealm()).Result )
                                {
                                    string rootId = UDSStoreController.Instance.GetRootId().Result;
                                }
                                if (UDSAuth.Instance.IsAuthed)
                                {
                                    try
                                    {
                                        Logger.Instance.Info(ClassName, "HistoryCloudSync", "Start SyncOneTimeAsync");
                                        // RecordsStartSync and RecordsEndSync bracket the sync
                                        // pass.
                                        LudpWapper.Instance.RecordsStartSync();
                                        if (SyncOneTimeAsync().Result)
                                        {
                                            Logger.Instance.Info(ClassName, "HistoryCloudSync", "SyncOneTimeAsync successful");
                                            mSyncedCB?.Invoke();
                                        }
                                        else 
                                        {
                                            Logger.Instance.Info(ClassName, "HistoryCloudSync", "SyncOneTimeAsync failed");
                                        }
                                        LudpWapper.Instance.RecordsEndSync();
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Instance.Error(ClassName, "HistoryCloudSync", e.Message);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Error(ClassName, "HistoryCloudSync", e.Message);
                    }
                    // 300000 ms is five minutes between passes, whether or not the last pass
                    // succeeded.
                    Thread.Sleep(300000);
                }
            });
            task.Start();
        }

        /// <summary>
        /// The loop reads these fields on its next pass, and both must be non-empty before it
        /// syncs.
        /// </summary>
        public void SetUserinfo(string userFolder, string notesPath)
        {
            mUserFolder = userFolder;
            mNotesPath = notesPath;
        }

        public void SetSyncedCallback(SyncedCB cb)
        {
            mSyncedCB = cb;
        }

        /// <summary>
        /// Visits each root item, then the direct children of each folder, passing the folder's ID
        /// as father. A folder is always visited before its children, so AddItem finds the folder
        /// already placed. Anything nested deeper than one level is not visited.
        /// </summary>
        private void MeetingNotesIterator(MeetingList list, IteratorHandler handler)
        {
            foreach (MeetingItem item in list.content)
            {
                if (item != null)
                {
                    if (handler != null)
                    {
                        handler(null, item);
                    }
                    if (IsFolder(item))
                    {
                        if (item.content != null)
                        {
                            foreach (MeetingItem meeting in item.content)
                            {
                                if (meeting != null)
                                {
                                    if (handler != null)
                                    {
                                        handler(item.itemID, meeting);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when every step completes. A null listing, notes that need no sync, or
        /// any exception gives false, and the synced callback then does not fire.
        /// </summary>
        private async Task<bool> SyncOneTimeAsync()
        {
            try
            {
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "start");
                mUDSFileList = await UDSStoreController.Instance.ListFolder();
                if (mUDSFileList == null)
                {
                    return false;
                }
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "UDS file list loaded");
                // Null here means the cloud notes hash matches the local file, so the pass ends
                // with false even though nothing needed syncing.
                MeetingList cloudNotes = GetCloudMeetingNotes();
                if (cloudNotes == null)
                {
                    return false;
                }
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "UDS MeetingNotes loaded");
                MeetingList localNotes;
                // With no local file, the local side is empty, and every cloud item that is not in
                // local trash is added and downloaded.
                if (File.Exists(mNotesPath))
                {
                    string str = File.ReadAllText(mNotesPath);
                    Logger.Instance.Info(ClassName, "GetLocalMeetingNotes", str);
                    localNotes = JsonConvert.DeserializeObject<MeetingList>(str);
                }
                else
                {
                    localNotes = new MeetingList();
                    localNotes.content = new List<MeetingItem>();
                    localNotes.trash = new List<Trash>();
                }
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "Local MeetingNotes loaded");
                MeetingList finalNotes = MergeMeetingNotes(localNotes, cloudNotes);
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "MergeMeetingNotes end");
                finalNotes.trash = MergeTrash(localNotes, cloudNotes);
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "MergeTrash end");
                // Listed again because the merge may have removed cloud files. UploadCloudFile and
                // CreateFileNotOnCloud use this listing to decide whether a name already exists.
                mUDSFileList = await UDSStoreController.Instance.ListFolder();
                if (mUDSFileList == null)
                {
                    return false;
                }
                UpLoadFilesToCloud(finalNotes);
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "UpLoadFilesToCloud end");
                // The merged notes are written locally first, so the upload on the next line sends
                // the merged content.
                File.WriteAllText(mNotesPath, JsonConvert.SerializeObject(finalNotes));
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "mLocalUpdated end");
                UploadCloudFile(mNotesPath);
                Logger.Instance.Info(ClassName, "SyncOneTimeAsync", "mCloudUpdated end");
                // Listed once more so the cleanup below sees the files just created or uploaded.
                mUDSFileList = await UDSStoreController.Instance.ListFolder();
                if (mUDSFileList == null)
                {
                    return false;
                }
                await DeleteCloudRubbishFilesAsync(mUDSFileList, finalNotes);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SyncOneTimeAsync", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives an empty list when the cloud has no notes file yet or its content reads back empty
        /// or fails. Gives null when the cloud hash equals the hash of the local notes file,
        /// meaning there is nothing to merge.
        /// </summary>
        private MeetingList GetCloudMeetingNotes()
        {
            string str1 = Path.GetFileName(mNotesPath);
            UDSFileInfo info = FindUDSFileByName(str1);
            if (info == null)
            {
                MeetingList emptyList = new MeetingList();
                emptyList.content = new List<MeetingItem>();
                emptyList.trash = new List<Trash>();
                return emptyList;
            }
            else
            {
                string str2 = UDSStoreController.Instance.GetFileHash(mNotesPath);
                if (string.Equals(info.hash, str2))
                {
                    Logger.Instance.Info(ClassName, "GetCloudMeetingNotes", "cloudHash == localHash do not need sync");
                    return null;
                }
                string str = ReadCloudFile(info.resourceId);
                Logger.Instance.Info(ClassName, "GetCloudMeetingNotes", str);
                if (string.IsNullOrEmpty(str))
                {
                    MeetingList emptyList = new MeetingList();
                    emptyList.content = new List<MeetingItem>();
                    emptyList.trash = new List<Trash>();
                    return emptyList;
                }
                else
                {
                    return JsonConvert.DeserializeObject<MeetingList>(str);
                }
            }
        }

        /// <summary>
        /// Matches on the bare file name and returns the first match, or null if none matches. The
        /// cloud folder is treated as flat.
        /// </summary>
        private UDSFileInfo FindUDSFileByName(string pahtName)
        {
            string name = Path.GetFileName(pahtName);
            return this.mUDSFileList.Find(delegate (UDSFileInfo i)
            {
                return i.name == name;
            });
        }

        private string GetTextFileName(string itemID)
        {
            if (!IsValidItemID(itemID))
            {
                return null;
            }
            return mUserFolder + itemID + ".txt";
        }

        private static bool IsValidItemID(string itemID)
        {
            // Rejects null, empty, and any character that Path.GetInvalidFileNameChars lists,
            // which always includes '/', so an ID cannot point outside the user folder.
            return !string.IsNullOrEmpty(itemID) && itemID.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Blocks on the download link and on the HTTP GET. Returns null when there is no link or
        /// the request reports an error.
        /// </summary>
        private string ReadCloudFile(string resourceID)
        {
            string link = UDSStoreController.Instance.GetFileDownloadLink(resourceID).Result;
            if (!string.IsNullOrEmpty(link))
            {
                HttpRequest request = new HttpRequest(link);
                HttpResult result = request.GetRequestAsync().Result;
                if (!result.IsHasError)
                {
                    return result.Result;
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the listed resource ID when the name is already in the cloud listing, or null
        /// when it is not. It counts as success when UploadFile returns a non-null ID, and
        /// exceptions are logged as false.
        /// </summary>
        private bool UploadCloudFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            try
            {
                string fileId = null;
                UDSFileInfo info = FindUDSFileByName(fileName);
                if (info != null)
                {
                    fileId = info.resourceId;
                }
                string file_id = UDSStoreController.Instance.UploadFile(fileName, fileId).Result;
                if (file_id != null)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "UploadCloudFile", "fileName :" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Uploads only names missing from the cloud listing, so copies already in the cloud are
        /// left as they are.
        /// </summary>
        private void CreateFileNotOnCloud(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            try
            {
                UDSFileInfo info = FindUDSFileByName(fileName);
                if (info == null)
                {
                    string file_id = UDSStoreController.Instance.UploadFile(fileName, null).Result;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "CreateFileNotOnCloud", "fileName :" + e.Message);
            }
        }

        /// <summary>
        /// Writes the cloud text over the local file at the same path, and returns false without
        /// touching the disk when the name is not listed.
        /// </summary>
        private bool DownloadCloudFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                Logger.Instance.Error(ClassName, "DownloadCloudFile", "Invalid fileName");
                return false;
            }
            try
            {
                Logger.Instance.Info(ClassName, "DownloadCloudFile", "Download fileName:" + fileName);
                UDSFileInfo info = FindUDSFileByName(fileName);
                if (info == null)
                {
                    Logger.Instance.Error(ClassName, "DownloadCloudFile", "Can't found fileName");
                    return false;
                }
                string str = ReadCloudFile(info.resourceId);
                // A failed read gives null, and the local file is then left as it is.
                if (str == null)
                {
                    Logger.Instance.Error(ClassName, "DownloadCloudFile", "Read cloud file failed");
                    return false;
                }
                File.WriteAllText(fileName, str);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "DownloadCloudFile", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns false when the name is not in the cloud listing. Otherwise it returns the
        /// store's delete result.
        /// </summary>
        private bool RemoveCloudFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            try
            {
                UDSFileInfo info = FindUDSFileByName(fileName);
                if (info == null)
                {
                    return false;
                }
                return UDSStoreController.Instance.DeleteFile(info.resourceId).Result;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "RemoveCloudFile", "fileName :" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the item's .txt and .wav files. Each delete has its own catch, so a failure on
        /// one does not skip the other.
        /// </summary>
        private void RemoveLocalItem(MeetingItem item)
        {
            if (!IsValidItemID(item.itemID))
            {
                return;
            }
            try
            {
                File.Delete(mUserFolder + item.itemID + ".txt");
            }
            catch (Exception)
            { }
            try
            {
                File.Delete(mUserFolder + item.itemID + ".wav");
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Orders the merged non-folder items by created time and trims the oldest until at most
        /// MAX_TEXT_COUNT remain. It then makes sure each remaining text file exists in the cloud
        /// and uploads the ones whose local text was newer.
        /// </summary>
        private void UpLoadFilesToCloud(MeetingList finalNotes)
        {
            // Insert sort all item in final Notes
            List<MeetingItem> sortedNotes = new List<MeetingItem>();
            MeetingNotesIterator(finalNotes, delegate (string father, MeetingItem item)
            {
                if (!IsFolder(item))
                {
                    int i;
                    for (i = 0; i < sortedNotes.Count; i++)
                    {
                        // Stops at the first entry created at the same time or later, so the list
                        // stays ascending. An item is placed before items with an equal timestamp.
                        if (CompareCreated(item, sortedNotes[i]) <= 0)
                        {
                            break;
                        }
                    }
                    sortedNotes.Insert(i, item);
                }
                // Marks every visited item, folders included, as synced. Items trimmed below are
                // set back to false.
                item.isSynced = true;
            });
            // Remove the oldest item until elements count <= MAX_TEXT_COUNT
            while (sortedNotes.Count > HistoryListUtility.MAX_TEXT_COUNT)
            {
                // With 53 text items and a cap of 50, the three oldest are removed from the cloud
                // and dropped from the upload list, so they stay local only.
                RemoveCloudFile(this.GetTextFileName(sortedNotes[0].itemID));
                mBeUploadList.Remove(sortedNotes[0].itemID);
                sortedNotes[0].isSynced = false;
                sortedNotes.RemoveAt(0);
            }
            foreach (MeetingItem item in sortedNotes)
            {
                // Creates cloud copies only for missing files. Items whose text changed locally
                // are sent by the loop below.
                CreateFileNotOnCloud(this.GetTextFileName(item.itemID));
            }
            foreach (string itemID in mBeUploadList)
            {
                // Each ID left here had newer local text, and any trimmed above is gone from this
                // list.
                this.UploadCloudFile(this.GetTextFileName(itemID));
            }
        }

        /// <summary>
        /// Deletes every listed cloud file except the notes file whose name without its extension
        /// is not an item ID in the merged list. For example, "a1.txt" stays only while an item
        /// "a1" exists at the root or inside a folder.
        /// </summary>
        private async Task DeleteCloudRubbishFilesAsync(List<UDSFileInfo> files, MeetingList list)
        {
            foreach (UDSFileInfo file in files)
            {
                // The notes list file itself is kept.
                if (!mNotesPath.EndsWith(file.name))
                {
                    // Clean the rubbish of txt file in cloud.
                    if (null == FindMeetingItem(list.content, Path.GetFileNameWithoutExtension(file.name)))
                    {
                        await UDSStoreController.Instance.DeleteFile(file.resourceId);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a local pass and a cloud pass over the two lists. Each pass adds only the items
        /// whose record wins on modified time, with ties going to local, so an item present on both
        /// sides is added once. On the way it deletes files for items the other side has in trash
        /// and moves newer text files across. Items whose folder was not yet placed are put in the
        /// end.
        /// </summary>
        private MeetingList MergeMeetingNotes(MeetingList localNotes, MeetingList cloudNotes)
        {
            MeetingList targetNotes = new MeetingList
            {
                content = new List<MeetingItem>(),
                trash = null
            };
            // These lists are shared fields, so they are cleared here to drop entries from the
            // previous pass.
            mBeUploadList.Clear();
            mLoaclUnAddedList.Clear();
            mCloudUnAddedList.Clear();
            MeetingNotesIterator(localNotes, delegate (string father, MeetingItem item)
            {
                MeetingItem cloudItem = FindMeetingItem(cloudNotes.content, item.itemID);
                if (cloudItem == null)
                {
                    // Absent from the cloud and listed in cloud trash means the item was deleted
                    // elsewhere, so its local files are removed and it is left out.
                    if (IsDeletedMeetingItem(cloudNotes, item))
                    {
                        RemoveLocalItem(item);
                    }
                    else
                    {
                        // AddItem fails when the item's folder is not yet in the merged list, so
                        // the item is parked for the retry loop at the end.
                        if (!AddItem(targetNotes, father, item))
                        {
                            mLoaclUnAddedList.Add(item);
                        }
                    }
                }
                else
                {
                    string txtModified = item.txtModified;
                    if (!IsFolder(item))
                    {
                        // A positive result queues an upload. A negative one downloads the cloud
                        // text, and txtModified follows only when the download succeeded.
                        int result = CompareTextModified(item, cloudItem);
                        if (result > 0)
                        {
                            mBeUploadList.Add(item.itemID);
                        }
                        else if (result < 0)
                        {
                            if (DownloadCloudFile(GetTextFileName(item.itemID)))
                            {
                                txtModified = cloudItem.txtModified;
                            }
                            else
                            {
                                // After a failed download, the cloud record takes the local
                                // txtModified, so the cloud pass does not count the cloud text as
                                // newer.
                                cloudItem.txtModified = txtModified;
                            }
                        }
                    }
                    // Greater or equal lets local win ties, and the cloud pass below uses a strict
                    // greater-than, so an item with equal stamps is added only by this pass.
                    if (CompareModified(item, cloudItem) >= 0)
                    {
                        item.txtModified = txtModified;
                        if (!AddItem(targetNotes, father, item))
                        {
                            mLoaclUnAddedList.Add(item);
                        }
                    }
                }
            });
            // The cloud pass adds cloud-only items and the items whose cloud record is strictly
            // newer.
            MeetingNotesIterator(cloudNotes, delegate (string father, MeetingItem item)
            {
                MeetingItem localItem = FindMeetingItem(localNotes.content, item.itemID);
                if (localItem == null)
                {
                    if (IsDeletedMeetingItem(localNotes, item))
                    {
                        // The item is in local trash, so its cloud text file is deleted and it is
                        // left out of the merge.
                        RemoveCloudFile(GetTextFileName(item.itemID));
                    }
                    else
                    {
                        if (!AddItem(targetNotes, father, item))
                        {
                            mCloudUnAddedList.Add(item);
                        }
                        if (!IsFolder(item))
                        {
                            // A new cloud item gets its text downloaded. Folders have no text
                            // file.
                            DownloadCloudFile(GetTextFileName(item.itemID));
                        }
                    }
                }
                else
                {
                    string txtModified = item.txtModified;
                    if (!IsFolder(item))
                    {
                        // Keeps the later of the two txtModified stamps on the cloud record when
                        // it wins.
                        if (CompareTextModified(item, localItem) < 0)
                        {
                            txtModified = localItem.txtModified;
                        }
                    }
                    if (CompareModified(item, localItem) > 0)
                    {
                        item.txtModified = txtModified;
                        if (!AddItem(targetNotes, father, item))
                        {
                            mCloudUnAddedList.Add(item);
                        }
                    }
                }
            });
            foreach (MeetingItem item in mLoaclUnAddedList)
            {
                // Retries under the folder that held this item in the cloud list. If that folder
                // is missing from the merged list, the item goes to the root.
                MeetingItem father = FindFahterItem(cloudNotes.content, item.itemID);
                if (father != null && AddItem(targetNotes, father.itemID, item))
                {
                    continue;
                }
                AddItem(targetNotes, null, item);
            }
            foreach (MeetingItem item in mCloudUnAddedList)
            {
                // Does the same for cloud items, using the folder that held them in the local
                // list.
                MeetingItem father = FindFahterItem(localNotes.content, item.itemID);
                if (father != null && AddItem(targetNotes, father.itemID, item))
                {
                    continue;
                }
                AddItem(targetNotes, null, item);
            }
            return targetNotes;
        }

        /// <summary>
        /// A folder is always appended at the root as a copy with empty content, so children from
        /// either side are added on their own. A child goes into the first root-level folder with a
        /// matching ID, and the method returns false when there is none.
        /// </summary>
        private bool AddItem(MeetingList list, string fatherID, MeetingItem item)
        {
            if (IsFolder(item))
            {
                MeetingItem meetingItem = new MeetingItem
                {
                    type = item.type,
                    created = item.created,
                    modified = item.modified,
                    txtModified = item.txtModified,
                    name = item.name,
                    isSynced = item.isSynced,
                    duration = item.duration,
                    itemID = item.itemID,
                    content = new List<MeetingItem>()
                };
                list.content.Add(meetingItem);
                return true;
            }
            if (fatherID == null)
            {
                list.content.Add(item);
                return true;
            }
            foreach (MeetingItem father in list.content)
            {
                if (IsFolder(father) && string.Equals(father.itemID, fatherID))
                {
                    father.content.Add(item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null entry compares as equal, and MergeTrash then takes the cloud entry.
        /// </summary>
        private int CompareDeleted(Trash trash1, Trash trash2)
        {
            if (trash1 == null || trash2 == null)
            {
                return 0;
            }
            DateTime date1 = HistoryListUtility.StringToDateTime(trash1.deleted);
            DateTime date2 = HistoryListUtility.StringToDateTime(trash2.deleted);
            return date1.CompareTo(date2);
        }

        /// <summary>
        /// Stamps that fail to parse become DateTime.MinValue, so they compare as older than any
        /// valid stamp.
        /// </summary>
        private int CompareTextModified(MeetingItem item1, MeetingItem item2)
        {
            DateTime date1 = HistoryListUtility.StringToDateTime(item1.txtModified);
            DateTime date2 = HistoryListUtility.StringToDateTime(item2.txtModified);
            return date1.CompareTo(date2);
        }

        private int CompareModified(MeetingItem item1, MeetingItem item2)
        {
            DateTime date1 = HistoryListUtility.StringToDateTime(item1.modified);
            DateTime date2 = HistoryListUtility.StringToDateTime(item2.modified);
            return date1.CompareTo(date2);
        }

        private int CompareCreated(MeetingItem item1, MeetingItem item2)
        {
            DateTime date1 = HistoryListUtility.StringToDateTime(item1.created);
            DateTime date2 = HistoryListUtility.StringToDateTime(item2.created);
            return date1.CompareTo(date2);
        }

        /// <summary>
        /// Matches the trash record by itemID alone, and a null trash list means nothing was
        /// deleted.
        /// </summary>
        private bool IsDeletedMeetingItem(MeetingList notes, MeetingItem item)
        {
            if (notes.trash == null)
            {
                return false;
            }
            if (notes.trash.Find(delegate (Trash i)
            {
                return i.itemID == item.itemID;
            }) == null)
            {
                return false;
            }
            return true;
        }

        private bool IsFolder(MeetingItem item)
        {
            // An exact, case-sensitive match, so a null or differently cased type counts as a
            // meeting.
            return string.Equals(item.type, "folder");
        }

        /// <summary>
        /// Searches root items and the direct children of root folders. It returns the first item
        /// with the given ID, and a folder itself can match.
        /// </summary>
        private MeetingItem FindMeetingItem(List<MeetingItem> list, string id)
        {
            foreach (MeetingItem item in list)
            {
                if (item != null)
                {
                    if (string.Equals(item.itemID, id))
                    {
                        return item;
                    }
                    if (IsFolder(item))
                    {
                        if (item.content != null)
                        {
                            foreach (MeetingItem meeting in item.content)
                            {
                                if (meeting != null)
                                {
                                    if (string.Equals(meeting.itemID, id))
                                    {
                                        return meeting;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the root folder whose direct children include the ID, or null when the ID is at
        /// the root or absent.
        /// </summary>
        private MeetingItem FindFahterItem(List<MeetingItem> list, string id)
        {
            foreach (MeetingItem item in list)
            {
                if (item != null)
                {
                    if (IsFolder(item))
                    {
                        if (item.content != null)
                        {
                            foreach (MeetingItem meeting in item.content)
                            {
                                if (meeting != null)
                                {
                                    if (string.Equals(meeting.itemID, id))
                                    {
                                        return item;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Merges the two trash lists as if each were ordered by deletion time, oldest first, and
        /// keeps the newest MAX_TRASH_COUNT. If only one side has entries, that list object is
        /// returned as it is.
        /// </summary>
        private List<Trash> MergeTrash(MeetingList localNotes, MeetingList cloudNotes)
        {
            List<Trash> local = localNotes.trash;
            List<Trash> cloud = cloudNotes.trash;
            List<Trash> target = new List<Trash>();
            if ((local == null || local.Count == 0) && (cloud == null || cloud.Count == 0))
            {
                return target;
            }
            else if (local == null || local.Count == 0)
            {
                return cloud;
            }
            else if (cloud == null || cloud.Count == 0)
            {
                return local;
            }
            int i = 0;
            int j = 0;
            while (i < local.Count && j < cloud.Count)
            {
                // The same ID at both heads counts once, and the local record is kept.
                if (string.Equals(local[i].itemID, cloud[j].itemID))
                {
                    target.Add(local[i]);
                    i++;
                    j++;
                    continue;
                }
                // The older record goes first. On a tie or a null record the cloud entry is taken,
                // and the local one is compared again next round.
                int result = CompareDeleted(local[i], cloud[j]);
                if (result < 0)
                {
                    target.Add(local[i]);
                    i++;
                }
                else
                {
                    target.Add(cloud[j]);
                    j++;
                }
            }
            // Once one side runs out, the rest of the other side is appended in order.
            if (i >= local.Count)
            {
                while (j < cloud.Count)
                {
                    target.Add(cloud[j]);
                    j++;
                }
            }
            if (j >= cloud.Count)
            {
                while (i < local.Count)
                {
                    target.Add(local[i]);
                    i++;
                }
            }
            // For example, 130 merged entries lose the first 30, which are the oldest, leaving
            // 100.
            if (target.Count > HistoryListUtility.MAX_TRASH_COUNT)
            {
                target.RemoveRange(0, target.Count - HistoryListUtility.MAX_TRASH_COUNT);
            }
            return target;
        }
    }
}
