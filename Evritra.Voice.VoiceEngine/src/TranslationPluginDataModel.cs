/*
 * Defines plain data holders for transcribed text. TranscribeTextResult ties a dialog ID to a
 * TranscribeTextClass, which carries the source text, the target text and their language pair.
 * TranscribeTextHandle pairs an AutoResetEvent with a target text value.
 */
using Evritra.Voice.Common;
using System.Threading;

namespace Evritra.Voice.VoiceEngine
{
    public class TranscribeTextLanguage
    {
        public string source { get; set; }
        public string target { get; set; }
    }

    public class TranscribeTextClass
    {
        public string sourceText { get; set; }
        public TranscribeTextLanguage language { get; set; }
        public string targetText { get; set; }
    }


    public class TranscribeTextResult
    {
        public string dialogID { get; set; }
        public TranscribeTextClass transcribeTextClass { get; set; }
    }

    public class TranscribeTextHandle
    {
        public AutoResetEvent translationTextDoneEvent { get; set; }
        public string targetText { get; set; }
    }
}
