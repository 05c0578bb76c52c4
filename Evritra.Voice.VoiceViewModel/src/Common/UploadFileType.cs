/*
 * Lists upload kinds; Picture is 0, the default value.
 */
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel.Common
{
    public enum UploadFileType
    {
        Picture = 0
    }
}
