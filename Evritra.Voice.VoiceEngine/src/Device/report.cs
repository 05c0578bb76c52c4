/*
 * Event arguments that carry a one-byte report ID together with its report bytes.
 */
using System;

namespace Evritra.Voice.VoiceEngine.Device
{
    class report:EventArgs
    {

        public report(byte id, byte[] arrayBuff)
        {
            reportID = id;
            reportBuff = arrayBuff;
        }
        public readonly byte reportID;

        public readonly byte[] reportBuff;
    }
}
