/*
 * DataContract serialization writes these states by name, so renaming one breaks data that was
 * already serialized.
 */
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel
{
    [DataContract]
    public enum SpeechEngineStateEnum
    {
        [EnumMember]
        None,

        [EnumMember]
        Begining,

        [EnumMember]
        Started,

        [EnumMember]
        Stopping,

        [EnumMember]
        Analysing,

        [EnumMember]
        Ready
    }
}
