/*
 * Shared helpers for the meeting history: the caps used by cloud sync, lookups over a list of
 * HistoryProperty that holds root items and one level of folder children, and string conversion
 * for dates and durations. The conversions fall back to a zero value or an empty string on failure
 * instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    public static class HistoryListUtility
    {
        /// <summary>
        /// The most trash records HistoryCloudSync.MergeTrash keeps after a merge.
        /// </summary>
        public const int MAX_TRASH_COUNT = 100;
        /// <summary>
        /// The most text items HistoryCloudSync keeps in the cloud. Older items beyond this are
        /// removed from the cloud.
        /// </summary>
        public const int MAX_TEXT_COUNT = 50;
        /// <summary>
        /// Compared by ItemID in IsOngoingItem, so a different object for the same item still
        /// counts as ongoing.
        /// </summary>
        public static HistoryProperty OnGoingItem;
        private const string DATETIME_S = "yyyy-MM-dd HH:mm:ss";
        private const string TIMESPAN_S = @"hh\:mm\:ss";
        private const string TIMESPAN_M = @"hh\:mm\:ss\.fff";

        public static bool IsOngoingItem(HistoryProperty property)
        {
            // Null on either side gives false.
            if (OnGoingItem != null && property != null && property.ItemID == OnGoingItem.ItemID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by ItemID, so a copy of the folder (a filtered list's) or one from before a reload
        /// still finds the list's own folder. A null folder, a folder nested in another folder, or a
        /// meeting, gives null.
        /// </summary>
        public static HistoryProperty FindFolder(List<HistoryProperty> list, HistoryProperty folder)
        {
            if (folder != null)
            {
                return FindFolderByID(list, folder.ItemID);
            }
            return null;
        }

        /// <summary>
        /// Returns the pair (meeting, parent folder), or (null, null) for a null meeting.
        /// </summary>
        public static (HistoryProperty, HistoryProperty) FindMeeting(List<HistoryProperty> list, HistoryProperty meeting)
        {
            if (meeting != null)
            {
                return FindMeetingByID(list, meeting.ItemID);
            }
            return (null, null);
        }

        public static HistoryProperty FindFolderByID(List<HistoryProperty> list, string itemID)
        {
            HistoryProperty findItem = list.Find(delegate (HistoryProperty item)
            {
                // Only root-level folders are searched, and the first match is returned.
                return item.Type == MeetingType.Folder && item.ItemID.Equals(itemID);
            });
            if (findItem == null)
            {
                return null;
            }
            return findItem;
        }

        /// <summary>
        /// Root folders are never matched themselves; only their children and root meetings are.
        /// The second tuple value is the folder that holds the match, or null when the meeting sits
        /// at the root.
        /// </summary>
        public static (HistoryProperty, HistoryProperty) FindMeetingByID(List<HistoryProperty> list, string itemID)
        {
            foreach (HistoryProperty item in list)
            {
                if (item.Type == MeetingType.Folder)
                {
                    HistoryProperty searchResult = item.SubItems.Find(delegate (HistoryProperty it)
                    {
                        return it.ItemID.Equals(itemID);
                    });
                    if (searchResult == null)
                    {
                        continue;
                    }
                    return (searchResult, item);
                }
                else
                {
                    if (item.ItemID.Equals(itemID))
                    {
                        return (item, null);
                    }
                }
            }
            return (null, null);
        }

        public static HistoryProperty FindFolderByName(List<HistoryProperty> list, string name)
        {
            HistoryProperty findItem = list.Find(delegate (HistoryProperty item)
            {
                // Matches the name exactly and case-sensitively against root folders only.
                return item.Type == MeetingType.Folder && item.Name.Equals(name);
            });
            if (findItem == null)
            {
                return null;
            }
            return findItem;
        }

        /// <summary>
        /// Returns the first meeting whose name matches, at the root or inside a root folder. It
        /// has no parent in its result.
        /// </summary>
        public static HistoryProperty FindMeetingByName(List<HistoryProperty> list, string name)
        {
            foreach (HistoryProperty item in list)
            {
                if (item.Type == MeetingType.Folder)
                {
                    HistoryProperty searchResult = item.SubItems.Find(delegate (HistoryProperty it)
                    {
                        return it.Name.Equals(name);
                    });
                    if (searchResult == null)
                    {
                        continue;
                    }
                    return searchResult;
                }
                else
                {
                    if (item.Name.Equals(name))
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the current culture because the provider is null. Null, empty, or badly formatted
        /// input gives DateTime.MinValue, which sorts as the oldest time.
        /// </summary>
        public static DateTime StringToDateTime(string str)
        {
            try
            {
                return DateTime.ParseExact(str, DATETIME_S, null);
            }
            catch (Exception)
            {
                return new DateTime();
            }
        }

        public static string DateTimeToString(DateTime date)
        {
            try
            {
                return date.ToString(DATETIME_S);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads "hh:mm:ss", where the hours field only runs from 0 to 23. Any failure gives a zero
        /// TimeSpan.
        /// </summary>
        public static TimeSpan StringToTimeSpan(string str)
        {
            try
            {
                return TimeSpan.ParseExact(str, TIMESPAN_S, null);
            }
            catch (Exception)
            {
                return new TimeSpan();
            }
        }

        /// <summary>
        /// Whole days are left out, so a span of 25 hours is written as "01:00:00".
        /// </summary>
        public static string TimeSpanToString(TimeSpan time)
        {
            try
            {
                return time.ToString(TIMESPAN_S);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads "hh:mm:ss.fff", for example "00:05:07.250". Failure gives a zero TimeSpan.
        /// </summary>
        public static TimeSpan StringToTimeSpanMill(string str)
        {
            try
            {
                return TimeSpan.ParseExact(str, TIMESPAN_M, null);
            }
            catch (Exception)
            {
                return new TimeSpan();
            }
        }

        public static string TimeSpanToStringMill(TimeSpan time)
        {
            try
            {
                return time.ToString(TIMESPAN_M);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
