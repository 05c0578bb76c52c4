/*
 * Status and option codes for the history store. An alias shares the number of the member it
 * names, so ToString on such a value may return either name. A switch statement cannot have
 * separate cases for the two names.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Common;
using Evritra.Voice.VoiceViewModel.TranscribeMain;

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
    public enum StoreType
    {
        AmmProj,
        Text,
        LegacyText,
        ThinkPlus,
        Folder
    }

    public enum HistoryErrorCode
    {
        Success = 0,
        
        Failed = 1,
        
        /// <summary>
        /// Codes from here on count up from 2 in declaration order, so inserting a member renumbers
        /// everything after it.
        /// </summary>
        ParamIncorrect,
        
        NameIllegal,
        
        NameExist,
        
        NameEmpty,
        
        FileExist,
        
        IDNotExist,
        
        TxtFileNotExist,
        
        FolderNotExist,

        MeetingIsTranscribing,

        MeetingIsRecording,

        // Other names the views use for the members above.
        NewNameInvalid = NameExist,
        NotFound = IDNotExist,
        /// <summary>
        /// NotExist carries NameEmpty's value, so the two names are indistinguishable at run time.
        /// </summary>
        NotExist = NameEmpty,
    }

    public enum SortBy
    {
        None,
        Created,
        Modified,

        // Other names the views use for the members above.
        CREATETIME = Created,
        OPERATIONTIME = Modified
    }
}
