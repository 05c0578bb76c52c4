/*
 * Splits a two-channel 16-bit PCM WAV file into two mono WAV files, sending the first channel to
 * name1 and the second to name2. The input header is read as a fixed run of 46 bytes: a fmt chunk
 * with a 2-byte extra field, followed directly by the data chunk header. That header is patched to
 * describe one channel and written in the same layout to both outputs, and then the sample bytes
 * are dealt out frame by frame. The two helpers at the end handle the header fields as
 * little-endian integers.
 */
using Evritra.Voice.Common;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Evritra.Voice.VoiceEngine
{
    public static class VoiceWavReader
    {
        /// <summary>
        /// The header buffers are static and shared, so WavFileSplit lets one split run at a time.
        /// </summary>
        static byte[] riff = new byte[4];
        static byte[] fileSize = new byte[4];
        static byte[] WAVE = new byte[4];
        static byte[] fmt = new byte[4];
        static byte[] formatsize = new byte[4];
        static byte[] formattag = new byte[2];
        static byte[] numchannels = new byte[2];
        static byte[] samplerate = new byte[4];
        static byte[] bytespersec = new byte[4];
        static byte[] block = new byte[2];
        static byte[] bitspersample = new byte[2];
        static byte[] additional = new byte[2];
        static byte[] dataheader = new byte[4];
        static byte[] datasize = new byte[4];
        static byte[] data = new byte[4];

        /// <summary>
        /// Returns true after a full split and false after any exception, which is logged; output
        /// files created before the failure stay on disk for the caller to remove.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool WavFileSplit(string pathName, string name1, string name2)
        {
            try
            {
                // CreateNew throws if an output already exists; the caller skips this only when
                // both outputs exist. Both outputs are closed when the split ends or fails.
                using (var field = new FileStream(pathName, FileMode.Open, FileAccess.Read))
                using (var local = new FileStream(name1, FileMode.CreateNew, FileAccess.Write))
                using (var remote = new FileStream(name2, FileMode.CreateNew, FileAccess.Write))
                {
                    field.Read(riff, 0, riff.Length);
                    field.Read(fileSize, 0, fileSize.Length);
                    field.Read(WAVE, 0, WAVE.Length);
                    field.Read(fmt, 0, fmt.Length);
                    field.Read(formatsize, 0, formatsize.Length);
                    field.Read(formattag, 0, formattag.Length);
                    field.Read(numchannels, 0, numchannels.Length);
                    field.Read(samplerate, 0, samplerate.Length);
                    field.Read(bytespersec, 0, bytespersec.Length);
                    field.Read(block, 0, block.Length);
                    field.Read(bitspersample, 0, bitspersample.Length);
                    field.Read(additional, 0, additional.Length);
                    field.Read(dataheader, 0, dataheader.Length);
                    field.Read(datasize, 0, datasize.Length);
                    // Each output keeps half the sample bytes: a data size of 1,600,000 becomes
                    // 800,000, and a RIFF size of 1,600,038 becomes 1,600,038 - 800,000 = 800,038.
                    var filesize = ByteArray2Int(fileSize);
                    var datasz = ByteArray2Int(datasize);
                    Int2ByteArray((filesize - datasz / 2), ref fileSize);
                    Int2ByteArray(datasz / 2, ref datasize);
                    // Only the low bytes are set: one channel of 16-bit samples, 2 bytes a block.
                    numchannels[0] = 1;
                    block[0] = 2;
                    // Halving the byte rate matches one channel at the same sample rate, so 64000
                    // becomes 32000.
                    Int2ByteArray(ByteArray2Int(bytespersec) / 2, ref bytespersec);
                    bitspersample[0] = 16;

                    // Both outputs receive the same patched header, field by field in input order.
                    local.Write(riff, 0, riff.Length);
                    remote.Write(riff, 0, riff.Length);
                    local.Write(fileSize, 0, fileSize.Length);
                    remote.Write(fileSize, 0, fileSize.Length);
                    local.Write(WAVE, 0, WAVE.Length);
                    remote.Write(WAVE, 0, WAVE.Length);
                    local.Write(fmt, 0, fmt.Length);
                    remote.Write(fmt, 0, fmt.Length);
                    local.Write(formatsize, 0, formatsize.Length);
                    remote.Write(formatsize, 0, formatsize.Length);
                    local.Write(formattag, 0, formattag.Length);
                    remote.Write(formattag, 0, formattag.Length);
                    local.Write(numchannels, 0, numchannels.Length);
                    remote.Write(numchannels, 0, numchannels.Length);
                    local.Write(samplerate, 0, samplerate.Length);
                    remote.Write(samplerate, 0, samplerate.Length);
                    local.Write(bytespersec, 0, bytespersec.Length);
                    remote.Write(bytespersec, 0, bytespersec.Length);
                    local.Write(block, 0, block.Length);
                    remote.Write(block, 0, block.Length);
                    local.Write(bitspersample, 0, bitspersample.Length);
                    remote.Write(bitspersample, 0, bitspersample.Length);
                    local.Write(additional, 0, additional.Length);
                    remote.Write(additional, 0, additional.Length);
                    local.Write(dataheader, 0, dataheader.Length);
                    remote.Write(dataheader, 0, dataheader.Length);
                    local.Write(datasize, 0, datasize.Length);
                    remote.Write(datasize, 0, datasize.Length);
                    // Each 4-byte frame holds one 2-byte sample per channel; bytes 0-1 go to the
                    // first output and bytes 2-3 to the second. With a data size of 1,600,000, the
                    // loop runs 400,000 times.
                    for (long i = 0; i < datasz / 4; i++)
                    {
                        field.Read(data, 0, data.Length);
                        local.Write(data, 0, 2);
                        remote.Write(data, 2, 2);
                    }
                    field.Close();
                    field.Dispose();
                    local.Close();
                    local.Dispose();
                    remote.Close();
                    remote.Dispose();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(@"VoiceWavReader", nameof(WavFileSplit), e.Message);
            }
            return false;
        }

        /// <summary>
        /// Assembles four bytes as a little-endian Int32; a value with the top bit set comes out
        /// negative.
        /// </summary>
        static int ByteArray2Int(byte[] array)
        {
            return array[0] | (array[1] << 8) | (array[2] << 16) | (array[3] << 24);
        }

        /// <summary>
        /// Writes the low 32 bits of i back in little-endian order, the inverse of ByteArray2Int.
        /// </summary>
        static void Int2ByteArray(int i, ref byte[] array)
        {
            array[0] = (byte)i;
            array[1] = (byte)(i >> 8);
            array[2] = (byte)(i >> 16);
            array[3] = (byte)(i >> 24);
        }
    }
}
