/*
 * Defines the four package kinds and the header fields carried at the start of each channel
 * package.
 */
namespace Evritra.Voice.Common
{
    public enum PackageType
    {
        Request = 0x00,
        Response = 0x01,
        RequestEncrypt = 0x02,
        ResponseEncrypt = 0x03
    }

    public struct ChannelPackageHeader
    {
        public byte flag;
        public byte type;
        public ushort serialnum;
        public int contentLength;
    }

}
