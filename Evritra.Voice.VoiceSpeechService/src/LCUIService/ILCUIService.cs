/*
 * Interface for a component that handles translation messages passed as ServiceMessage objects.
 */
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceSpeechService.LCUIService
{
    interface ILCUIService
    {
        void ProcessTranslationMessage(ServiceMessage message);
    }
}
