/*
 * Public static delegate that signals the AMM service was installed.
 */
using System;

namespace  Evritra.Voice.Common
{
    public class AMMMessageRiser
    {
        public static Action AMMServiceInstalledEvent;
    }
}
