/*
 * Packs bodies with ChannelPackage.PackageBuffer and reads them back the way a pipe reader would.
 * The header is taken from the first HeaderSize bytes, then the header and the stream cut to
 * HeaderSize plus contentLength go to UnpackageBuffer. The tests cover the type and serial round
 * trip, splitting two packages that arrive in one read, and the refusal of a changed flag or a
 * stream that is too short.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Evritra.Voice.Common;
using Xunit;

namespace MeetingAssistant.Tests.Common
{
    /// <summary>
    /// The pipe framing as ChannelServer and ChannelClient read and write it: a package is built by
    /// PackageBuffer, its header read from the first HEADER_SIZE bytes of the stream, and its content
    /// taken out by UnpackageBuffer.
    /// </summary>
    public class ChannelPackageTests
    {
        /// <summary>
        /// The header's marshalled size, which is the number of bytes a reader takes before it
        /// knows the content length.
        /// </summary>
        private static readonly int HeaderSize = Marshal.SizeOf(typeof(ChannelPackageHeader));

        private static string ReadOne(byte[] stream, out ChannelPackageHeader header)
        {
            header = ChannelPackage.GetHeader(stream.Take(HeaderSize).ToArray());
            // Cutting the stream at HeaderSize + contentLength drops whatever follows, so bytes of
            // a next package never reach UnpackageBuffer; a null result means the package was
            // refused.
            byte[] content = ChannelPackage.UnpackageBuffer(header, stream.Take(HeaderSize + header.contentLength).ToArray());
            return content == null ? null : Encoding.UTF8.GetString(content);
        }

        [Theory]
        [InlineData(PackageType.Request, (ushort)7)]
        [InlineData(PackageType.Response, (ushort)0xfffe)]
        public void PackageIsReadBackWithItsTypeAndSerial(PackageType type, ushort serial)
        {
            // The body holds multi-byte UTF-8 characters, and the length passed is body.Length,
            // the byte count rather than the character count.
            byte[] body = Encoding.UTF8.GetBytes("{\"Msg\":\"Connect\",\"Text\":\"会议\"}");
            byte[] stream = ChannelPackage.PackageBuffer((byte)type, serial, body, body.Length);

            string text = ReadOne(stream, out ChannelPackageHeader header);

            Assert.Equal(0x37, header.flag);
            Assert.Equal(type, (PackageType)header.type);
            Assert.Equal(serial, header.serialnum);
            Assert.Equal("{\"Msg\":\"Connect\",\"Text\":\"会议\"}", text);
        }

        [Fact]
        public void TwoPackagesInOneReadAreSplitAtTheHeaderLength()
        {
            byte[] first = Encoding.UTF8.GetBytes("first");
            byte[] second = Encoding.UTF8.GetBytes("second message");
            byte[] stream = ChannelPackage.PackageBuffer(0, 1, first, first.Length)
                .Concat(ChannelPackage.PackageBuffer(1, 2, second, second.Length)).ToArray();

            Assert.Equal("first", ReadOne(stream, out ChannelPackageHeader h1));
            // With "first" taking 5 bytes, the second package starts at HeaderSize + 5, which is
            // where the stream is skipped to.
            Assert.Equal("second message", ReadOne(stream.Skip(HeaderSize + h1.contentLength).ToArray(), out _));
        }

        [Fact]
        public void PackageWithBadFlagOrLengthIsRefused()
        {
            byte[] body = Encoding.UTF8.GetBytes("hello");
            byte[] stream = ChannelPackage.PackageBuffer(0, 1, body, body.Length);

            byte[] badFlag = (byte[])stream.Clone();
            badFlag[0] = 0x55;
            Assert.Null(ReadOne(badFlag, out _));

            ChannelPackageHeader header = ChannelPackage.GetHeader(stream.Take(HeaderSize).ToArray());
            // A stream one byte shorter than the header's declared length is refused as well.
            Assert.Null(ChannelPackage.UnpackageBuffer(header, stream.Take(stream.Length - 1).ToArray()));
        }
    }
}
