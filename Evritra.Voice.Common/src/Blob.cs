/*
 * Pairs an integer length with an unmanaged pointer in one value type.
 */
using System;

namespace Evritra.Voice.Common
{
    internal struct Blob
    {
        public int Length;
        public IntPtr Data;

        private void FixCS0649()
        {
            Length = 0;
            Data = IntPtr.Zero;
        }
    }
}
