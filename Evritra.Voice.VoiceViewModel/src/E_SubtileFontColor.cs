/*
 * DataContract serialization writes these members by name, so renaming one breaks data that was
 * already stored.
 */
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel
{
    [DataContract]
    public enum E_SubtileFontColor
    {
        [EnumMember]
        SilverGray,

        [EnumMember]
        Green,

        [EnumMember]
        BlueSky,

        [EnumMember]
        Red,

        [EnumMember]
        Pink,

        [EnumMember]
        Yellow
    }
}
