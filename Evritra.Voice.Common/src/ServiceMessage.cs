using System;

namespace Evritra.Voice.Common
{
    //服务端命令结构
    [Serializable]
    public class ServiceMessage : MessageBase
    {
        //版本号，2.0/空表示1.0
        public string Version { get; set; } = "2.0";

        //命令数据，json格式
        public string Msg { get; set; }
        //命令码[见StartUtil-StartType]
        public string Command { get; set; }
    }
}
