/*
 * Request payload shapes made only of auto-properties. Two describe capture sessions: source,
 * languages, save path and device names. Three pick an element by token, by type plus JSON text,
 * or by query. Two more choose an audio device or switch between templates.
 */
namespace Evritra.Voice.Common
{
    #region 设定翻译请求数据类型及内容，及回复内容
    //数据内容
    public class TranslationRequestData
    {
        //记录源数据来源
        public InputSourceType Source { get; set; }
        //记录源语言
        public string FromLanguage { get; set; }
        //记录目标语言
        public string ToLanguage { get; set; }
        //记录保存文件名，为空时使用默认文件名
        public string SaveingPathName { get; set; }
        //设备名称，内容取决于Source类型
        public string CaptureDeviceName { get; set; }
        public string RenderDeviceName { get; set; }
        /// <summary>
        /// Passed to the engine as the session's user parameter.
        /// </summary>
        public int Duration { get; set; }
    }
    #endregion

    //数据内容
    public class SubtitleRequestData
    {
        //记录源数据来源
        public InputSourceType Source { get; set; }
        //记录源语言
        public string FromLanguage { get; set; }
        //记录目标语言
        public string ToLanguage { get; set; }
        //记录保存文件名，为空时使用默认文件名
        public string SaveingPathName { get; set; }
        //设备名称，内容取决于Source类型
        public string CaptureDeviceName { get; set; }
        /// <summary>
        /// Same members as TranslationRequestData, except there is no Duration.
        /// </summary>
        public string RenderDeviceName { get; set; }
    }

    /// <summary>
    /// Names the element by token; ElementSelectJsonRequestData describes it by type and JSON text
    /// instead.
    /// </summary>
    public class ElementSelectRequestData
    {
        public string TemplateToken { get; set; }
        public string ElementToken { get; set; }
    }

    public class ElementSelectJsonRequestData
    {
        public string TemplateToken { get; set; }
        public string ElementType { get; set; }
        public string ElementJson { get; set; }
    }

    public class QueryElementSelectRequestData
    {
        public string TemplateToken { get; set; }
        public string Query { get; set; }
    }

    public class SetAudioDeviceInUseRequestData
    {
        //音频类型
        public VoiceSourceType InputType { get; set; }

        //音频名称
        public string AudioDeviceName { get; set; }
    }

    /// <summary>
    /// Both templates are given as plain string tokens, and nothing here checks their values.
    /// </summary>
    public class SwitchTemplateRequestData
    {
        public string FromToken { get; set; }
        public string ToToken { get; set; }
    }
}
