/*
 * Loads and saves a tree of history items as a JSON file, converting between nested Content and
 * Trash records and the app's HistoryProperty and TrashProperty lists. ReadToList parses the file
 * and fills a list recursively through ReadFolderToList and ContentToProperty, then appends the
 * trash entries. WriteToJson first sizes each array with CountList, then fills it recursively
 * through WriteFolderToJson and PropertyToContent. The isRecording flag picks which leaf items
 * take part: recordings when true, transcriptions and translations when false. Callers reach the
 * code through one lazily created shared instance.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    public class HistoryNotes
    {
        private static readonly string ClassName = nameof(HistoryNotes);
        private static readonly object _lock = new object();
        private static HistoryNotes _instance = null;
        /// <summary>
        /// Indexed by the integer value of MeetingType, so the order of these strings must follow
        /// that enum's order; reading and writing both depend on it.
        /// </summary>
        private static readonly string[] mTypeValue = { "folder", "recording", "transcription","translation" };

        /// <summary>
        /// Root object of the JSON file; the lower-case property names are the JSON keys.
        /// </summary>
        public class MeetingNotes
        {
            public Content[] content { get; set; }
            public Trash[] trash { get; set; }
        }

        /// <summary>
        /// One node of the tree; times and duration are kept as strings and converted by
        /// HistoryListUtility, and only folders carry child nodes in content.
        /// </summary>
        public class Content
        {
            public string type { get; set; }
            public string created { get; set; }
            public string modified { get; set; }
            public string txtModified { get; set; }
            public string name { get; set; }
            public bool isSynced { get; set; }
            public string duration { get; set; }
            public string itemID { get; set; }
            public Content[] content { get; set; }
        }

        /// <summary>
        /// A deleted item, recorded by its ID and the time it was deleted.
        /// </summary>
        public class Trash
        {
            public string deleted { get; set; }
            public string itemID { get; set; }
        }

        /// <summary>
        /// The outer null check skips the lock once the instance exists; the inner check stops two
        /// threads that both saw null from each creating an instance.
        /// </summary>
        public static HistoryNotes Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new HistoryNotes();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them; trashs may be null to skip the
        /// trash section.
        /// </summary>
        public void ReadToList(string pathName, List<HistoryProperty> list, List<TrashProperty> trashs, bool isRecording)
        {

            Logger.Instance.Info(ClassName, nameof(ReadToList), $"{pathName} start");
            MeetingNotes meetingNotes;

            try
            {
                meetingNotes = JsonConvert.DeserializeObject<MeetingNotes>(File.ReadAllText(pathName));
            }
            catch (Exception)
            {
                // A missing or unparsable file is treated as empty notes, so the steps below run
                // but add nothing.
                meetingNotes =new MeetingNotes(){
                    content=new Content[0],
                    trash=new Trash[0]
                };
            }
            // Deserializing can still give null, for example for a file holding the JSON literal
            // null; in that case nothing is added and the end-of-read log is skipped.
            if (meetingNotes == null)
            {
                return;
            }

            ReadFolderToList(meetingNotes.content, list, isRecording);

            // Trash entries are read only when the caller supplies a list and the file has a trash
            // array.
            if (trashs != null && meetingNotes.trash != null)
            {
                foreach (Trash trash in meetingNotes.trash)
                {
                    trashs.Add(new TrashProperty()
                    {
                        DeleteTime = HistoryListUtility.StringToDateTime(trash.deleted),
                        ItemID = trash.itemID
                    });
                }
            }

            Logger.Instance.Info(ClassName, nameof(ReadToList), $"{pathName} readed");
        }

        /// <summary>
        /// Builds the whole tree in memory and then overwrites the file in a single write; a failed
        /// write is only logged and is not reported to the caller.
        /// </summary>
        public void WriteToJson(List<HistoryProperty> list, List<TrashProperty> trashs, string pathName, bool isRecording)
        {
            MeetingNotes meetingNotes = new MeetingNotes();

            // With a null trashs list the trash field stays null and is written as null.
            if (trashs != null)
            {
                meetingNotes.trash = new Trash[trashs.Count];
                for (int i = 0; i < trashs.Count; ++i)
                {
                    meetingNotes.trash[i] = new Trash()
                    {
                        deleted = HistoryListUtility.DateTimeToString(trashs[i].DeleteTime),
                        itemID = trashs[i].ItemID
                    };
                }
            }

            // The array must be sized before filling, since WriteFolderToJson writes by index.
            // Ongoing items are counted here but skipped there, so their slots stay null at the
            // end of the array; ReadFolderToList skips null entries.
            meetingNotes.content = new Content[CountList(list, isRecording)];
            WriteFolderToJson(list, meetingNotes.content, isRecording);
            try
            {
                File.WriteAllText(pathName, JsonConvert.SerializeObject(meetingNotes));
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(WriteToJson), "Failed for {0}", e.Message);
            }
        }

        /// <summary>
        /// Applies the same type filter as WriteFolderToJson but does not look into folders; for
        /// example, a folder, a recording and a transcription with isRecording true give 2.
        /// </summary>
        private int CountList(List<HistoryProperty> list, bool isRecording)
        {
            int count = 0;
            foreach (var item in list)
            {
                if (item.Type == MeetingType.Folder ||
                    (item.Type == MeetingType.Recording && isRecording) ||
                    ((item.Type == MeetingType.Transcription || item.Type == MeetingType.Translation) && !isRecording))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns null for an unknown type or when a conversion throws, and callers then skip the
        /// node. Only folders get an empty SubItems list, which their children are later added to.
        /// </summary>
        private HistoryProperty ContentToProperty(Content content)
        {
            try
            {
                Logger.Instance.Info(ClassName, nameof(ContentToProperty), $"Read {content.name}");
                MeetingType  type;
                List<HistoryProperty> subItems = null;

                // String.Equals here is ordinal and case-sensitive, so "Folder" would fall through
                // to the unknown-type branch.
                if (String.Equals(content.type, mTypeValue[(int)MeetingType.Folder]))
                {
                    subItems = new List<HistoryProperty>();
                    type = MeetingType.Folder;
                }
                else if (String.Equals(content.type, mTypeValue[(int)MeetingType.Recording]))
                {
                    type = MeetingType.Recording;
                }
                else if (String.Equals(content.type, mTypeValue[(int)MeetingType.Transcription]))
                {
                    type = MeetingType.Transcription;
                }
                else if (String.Equals(content.type, mTypeValue[(int)MeetingType.Translation]))
                {
                    type = MeetingType.Translation;
                }
                else
                {
                    Logger.Instance.Error(ClassName, nameof(ContentToProperty), "Unknow type{0}", content.type);
                    return null;
                }

                return new HistoryProperty()
                {
                    Type = type,
                    CreateTime = HistoryListUtility.StringToDateTime(content.created),
                    ModifyTime = HistoryListUtility.StringToDateTime(content.modified),
                    TxtModifyTime= HistoryListUtility.StringToDateTime(content.txtModified),
                    Name = content.name,
                    IsSynced = content.isSynced,
                    Duration = HistoryListUtility.StringToTimeSpan(content.duration),
                    ItemID = content.itemID,
                    SubItems = subItems
                };
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(ContentToProperty), e.Message);
                return null;
            }
        }

        /// <summary>
        /// Walks one level of nodes and recurses into folders. Each call has its own try, so an
        /// exception stops only the rest of the current level, and items already added stay in the
        /// list.
        /// </summary>
        private void ReadFolderToList(Content[] contents, List<HistoryProperty> list, bool isRecording)
        {
            try
            {
                if (contents == null)
                {
                    return;
                }

                foreach (var content in contents)
                {
                    if (content == null)
                    {
                        continue;
                    }

                    // Folders are matched by itemID against folders already in the list, so a
                    // folder read again reuses the existing entry and its children are merged into
                    // it instead of being duplicated.
                    if (String.Equals(content.type, mTypeValue[(int)MeetingType.Folder]))
                    {
                        HistoryProperty tsf = HistoryListUtility.FindFolderByID(list, content.itemID);
                        // In recording mode no folder nodes are created: children go into a
                        // matching existing folder, and otherwise they are flattened into the
                        // current level.
                        if (isRecording==true)
                        {
                            if (tsf != null)
                            {
                                ReadFolderToList(content.content, tsf.SubItems, isRecording);
                            }
                            else
                            {
                                ReadFolderToList(content.content, list, isRecording);
                            }
                            continue;
                        }

                        if(tsf == null)
                        {
                            tsf = ContentToProperty(content);
                            if (tsf!=null)
                            {
                                list.Add(tsf);
                            }
                        }

                        if (tsf != null)
                        {
                             ReadFolderToList(content.content, tsf.SubItems, isRecording);
                        }
                    }
                    else
                    {
                        HistoryProperty item = ContentToProperty(content);
                        if (item != null)
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(ReadFolderToList), e.Message);
            }
        }

        /// <summary>
        /// Maps the enum back to its JSON string through mTypeValue. The child array created for
        /// folders is replaced by WriteFolderToJson with one sized by CountList.
        /// </summary>
        private Content PropertyToContent(HistoryProperty item)
        {
            string type = mTypeValue[(int)item.Type];

            Content[] subItems = null;
            if (item.Type == MeetingType.Folder)
            {
                subItems = new Content[item.SubItems.Count];
            }

            return new Content()
            {
                type = type,
                created = HistoryListUtility.DateTimeToString(item.CreateTime),
                modified = HistoryListUtility.DateTimeToString(item.ModifyTime),
                txtModified = HistoryListUtility.DateTimeToString(item.TxtModifyTime),
                name = item.Name,
                isSynced = item.IsSynced,
                duration = HistoryListUtility.TimeSpanToString(item.Duration),
                itemID = item.ItemID,
                content = subItems
            };
        }

        /// <summary>
        /// Fills contents from index 0 in list order with items that pass the type filter and are
        /// not ongoing, recursing into each folder's SubItems.
        /// </summary>
        private void WriteFolderToJson(List<HistoryProperty> list, Content[] contents, bool isRecording)
        {
            int i = 0;
            foreach (HistoryProperty item in list)
            {
                if (item == null)
                {
                    Logger.Instance.Error(ClassName, nameof(WriteFolderToJson), "!!!Do not write null to json file!!!");
                    continue;
                }

                if (item.Type == MeetingType.Folder ||
                    (item.Type == MeetingType.Recording && isRecording) ||
                    ((item.Type == MeetingType.Transcription || item.Type == MeetingType.Translation) && !isRecording))
                {
                    if (!HistoryListUtility.IsOngoingItem(item))
                    {
                        contents[i] = PropertyToContent(item);

                        if (item.Type == MeetingType.Folder)
                        {
                            // Resized with CountList because SubItems can hold items of the other
                            // mode that are not written.
                            contents[i].content = new Content[CountList(item.SubItems, isRecording)];
                            WriteFolderToJson(item.SubItems, contents[i].content, isRecording);
                        }

                        i++;
                    }
                }

            }
        }
    }
}
