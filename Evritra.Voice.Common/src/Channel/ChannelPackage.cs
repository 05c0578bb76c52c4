using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Frames one message on the pipe: a ChannelPackageHeader (flag 0x37, type, serial number,
    /// content length) followed by the content bytes.
    /// </summary>
    public static class ChannelPackage
    {
        public const byte HEADER_FLAG = 0x37;
        private static readonly int HEADER_SIZE = Marshal.SizeOf(typeof(ChannelPackageHeader));

        public static byte[] PackageBuffer(byte type, ushort serialnum, byte[] content, int length)
        {
            var header = new ChannelPackageHeader { flag = HEADER_FLAG, type = type, serialnum = serialnum, contentLength = length };
            byte[] package = new byte[HEADER_SIZE + length];
            IntPtr p = Marshal.AllocHGlobal(HEADER_SIZE);
            try
            {
                Marshal.StructureToPtr(header, p, false);
                Marshal.Copy(p, package, 0, HEADER_SIZE);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            Array.Copy(content, 0, package, HEADER_SIZE, length);
            return package;
        }

        public static ChannelPackageHeader GetHeader(byte[] headerBytes)
        {
            IntPtr p = Marshal.AllocHGlobal(HEADER_SIZE);
            try
            {
                Marshal.Copy(headerBytes, 0, p, HEADER_SIZE);
                return (ChannelPackageHeader)Marshal.PtrToStructure(p, typeof(ChannelPackageHeader));
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Returns the content of a whole package, or null when the package does not match its header.
        /// </summary>
        public static byte[] UnpackageBuffer(ChannelPackageHeader header, byte[] packet)
        {
            if (packet == null || header.flag != HEADER_FLAG || header.contentLength <= 0
                || packet.Length != HEADER_SIZE + header.contentLength)
            {
                return null;
            }

            byte[] content = new byte[header.contentLength];
            Array.Copy(packet, HEADER_SIZE, content, 0, header.contentLength);
            return content;
        }
    }
}
