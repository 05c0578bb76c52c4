using System;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Event payload for one speech or translation result. Most fields are optional and left null
    /// or default when the service event does not carry them.
    /// </summary>
    public class ServiceTranslationEventArgs : EventArgs
    {
        //翻译结果
        public  SpeechServiceEventType Type{get;set;}
        // 摘要:
        //     Gets the status of speech detection.
        public SpeechServiceStatus Status { get; set; }
        // 摘要:
        //     Gets the VAD Bal value. BAL(background level，噪声等级), audio input back ground noise level, input audio
        //     back ground noise level; it is for identify active voice.Range is from 1000 to
        //     180000, set one value between them . smaller value result in speech detection
        //     start earlier and speech end quickly. -1: reset to default value (60000)
        public int BalValue { get; set; } = -1;
        // 摘要:
        //     Gets the source text extracted from speech.
        public string SourceText { get; set; }

        // 摘要:
        //     Gets the target text translated from source text, not for toSpeechText = true.
        public string TargetText { get; set; }
        // 摘要:
        //     Gets the source language code.
        public string SourceLang { get; set; }
        // 摘要:
        //     Gets the target language code.
        public string TargetLang { get; set; }
        // 摘要:
        //     Gets a value that indicates whether the full text of the sentence has been detected.
        public bool IsNewSentence { get; set; }
        // 摘要:
        //     Gets the ID of the sentence in which the event occurred.
        public string SentenceId { get; set; }
        /// <summary>
        /// SequenceID is kept apart from SentenceId, so one sentence can carry several sequenced
        /// partial results.
        /// </summary>
        public string SequenceID { get; set; }
        public bool IsEnd { get; set; }
        public int SoundIntensity { get; set; }

        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        /// <summary>
        /// The runtime type of Data depends on Type, so consumers must check Type before casting
        /// it.
        /// </summary>
        public object Data { get; set; }//专门用于传递额外数据的属性，具体类型看TranscribeServiceEventType类型而定

        /// <summary>
        /// StartTime, CurrentTime and CurrentOffset are nullable because a result may not come from
        /// a timed request.
        /// </summary>
        public DateTime? StartTime { get; set; }  //请求开始的时间
        public DateTime? CurrentTime { get; set; }//收到结果时的时间
        public TimeSpan? CurrentOffset { get; set; } //结果相对于请求开始时间的偏移

        public string DislodId { get; set; }//用于区分属于哪个dislodId的结果，目前用于分区域采集Demo
        public string SpeakerId { get; set; }
    }

    /// <summary>
    /// Flattened result record. The JToken members keep the raw JSON values next to their string
    /// forms, so the original token types survive.
    /// </summary>
    public class TranslationItem
    {
        public string SourceLang { get; set; }

        public string Targetlang { get; set; }

        public string SourceText { get; set; }

        public Newtonsoft.Json.Linq.JToken SourceTextJToken { get; set; }

        public string TargetText { get; set; }

        public Newtonsoft.Json.Linq.JToken TargetTextJToken { get; set; }

        public string SentenceId { get; set; }

        public string SequenceID { get; set; }
        public Newtonsoft.Json.Linq.JToken SentenceIdJToken { get; set; }

        public string DislodId { get; set; }//用于区分属于哪个dislodId的结果，目前用于分区域采集Demo
        public string SpeakerId { get; set; }
        /// <summary>
        /// 是否是新句子第一次返回结果，注意是IsNew，而不是IsNewSentence
        /// </summary>
        public bool IsNew { get; set; }

        public bool IsEnd { get; set; }

        /// <summary>
        /// BalValue is a string here, unlike the int on ServiceTranslationEventArgs, with the raw
        /// token kept beside it.
        /// </summary>
        public string BalValue { get; set; }
        public Newtonsoft.Json.Linq.JToken BalValueJToken { get; set; }

        /// <summary>
        /// These time fields are not nullable, so an unset value reads as DateTime.MinValue or
        /// TimeSpan.Zero.
        /// </summary>
        public DateTime StartTime { get; set; }  //请求开始的时间

        public DateTime CurrentTime { get; set; }//收到结果时的时间

        public TimeSpan CurrentOffset { get; set; } //结果相对于请求开始时间的偏移

        public object Data { get; set; }
    }
}
