/*
 * Key and Value are marshaled to native code as pointers to null-terminated UTF-16 strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.VoiceViewModel.Common
{
    [Serializable]    
    public struct NOTIFICATION_USER_INPUT_DATA
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key; 
        [MarshalAs(UnmanagedType.LPWStr)] 
        public string Value; 
    }
}
