/*
 * Reply and status payload shapes. ServiceMessageCallback carries a result flag, response text and
 * a Content whose type ContentType names. MessageParser.ParseStringToServiceMessageCallback
 * converts that Content unless UnSerializable is set. The other three classes are plain property
 * bags, and RegisterResultData nests the launch configuration.
 */
using System;

namespace Evritra.Voice.Common
{
    public class ServiceMessageCallback : IContentData
    {
        //判断成功或失败
        public bool Result { get; set; }

        //message内容
        public string Response { get; set; }

        public Type ContentType { get; set; }
        public object Content { get; set; }
        /// <summary>
        /// True makes MessageParser leave Content as first deserialized, skipping the type check.
        /// </summary>
        public bool UnSerializable { get; set; }
    }

    public class OOBEInfoData
    {
        //Xiaoxin开启状态
        public bool IsAMMEnabled { get; set; }
        //Product Endpoint
        public string Endpoint { get; set; }
        //Product Language
        public string Language { get; set; }
    }

    public class RegisterResultData
    {
        //Result
        public bool Result { get; set; }
        //Result Code:0-成功;2-无matahari权限; 3-无VC++依赖
        public int ResultCode { get; set; }
        //AMM Configure实例
        public AMMLaunchConfigInfoData AMMLaunchConfigInfo { get; set; }
        /// <summary>
        /// Stays 2.0 when the JSON omits it, since Json.NET keeps initializer values for absent
        /// members.
        /// </summary>
        public string Version { get; set; } = "2.0";
    }

    public class AMMLaunchConfigInfoData
    {
        //是否为Xiaoxin
        public bool IsXiaoxin { get; set; }
        //语音或输入法功能是否开启
        public bool VoiceEnable { get; set; }
        //硬件热键是否开启
        public bool HWHotKeyEnabled { get; set; }
        //硬件热键名称
        public string HWHotKeyName { get; set; }
        //Product Endpoint
        public string ProductEndpoint { get; set; }
        //Product Language
        public string ProductLanguage { get; set; }
    }
}
