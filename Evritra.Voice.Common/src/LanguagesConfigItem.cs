/*
 * Language and transcription-service settings. LanguagesConfigItem is a serializable data-contract
 * language entry with a comma-joined text form. LanguagesConfigData groups the source and target
 * language lists with the transcription services and a default one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evritra.Voice.Common
{
    [Serializable]
    [DataContract]
    public class LanguagesConfigItem
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string NativeName { get; set; }

        /// <summary>
        /// Returns an empty string if any field is null; otherwise it returns ID,Name,NativeName,
        /// the form Parse reads.
        /// </summary>
        public override string ToString()
        {
            if (ID == null || Name == null || NativeName == null) {
                return "";
            }
            return ID + "," + Name + "," + NativeName;
        }

        /// <summary>
        /// Never returns null. Example: "en,English,English" fills all three fields. Fewer than
        /// three parts leave all fields null, and parts beyond the third are ignored. A field that
        /// contains a comma does not survive a ToString then Parse round trip.
        /// </summary>
        public static LanguagesConfigItem Parse (string s)
        {
            LanguagesConfigItem item = new LanguagesConfigItem();
            if (string.IsNullOrEmpty(s))
            {
                return item;
            }
            var ss = s.Split(',');
            if (ss.Length >= 3)
            {
                item.ID = ss[0];
                item.Name = ss[1];
                item.NativeName = ss[2];
            }
            return item;
        }
    }


    public class TranscribeServItem
    {
        public string serviceId;
        public string serviceType;
        public string srcLang;
        public string dstlang;
        public string description;
    }

    public class LanguagesConfigData
    {
        public List<LanguagesConfigItem> FromLanguages { get; set; }

        public List<LanguagesConfigItem> ToLanguages { get; set; }

        public List<TranscribeServItem> TransServices { get; set; }

        public TranscribeServItem DefaultTransService { get; set; }
    }
}
