using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
	//WAVEFORMATEX
	//https://learn.microsoft.com/en-us/previous-versions/dd757714(v=vs.85) ,
	//https://learn.microsoft.com/en-us/windows/win32/api/mmeapi/ns-mmeapi-waveformatex
	//https://learn.microsoft.com/en-us/windows/win32/api/mmreg/ns-mmreg-waveformatex

	//C# uses 2 bytes for ushort - https://stackoverflow.com/questions/7333410/how-to-convert-short-into-4byte-value

	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	public struct WAVEFORMATEX {
		//WORD wFormatTag - ushort
		public ushort wFormatTag { get; set; } //02
		// Format type
		//WORD nChannels - ushort
		public ushort nChannels { get; set; } //02
		// Number of channels (i.e. mono, stereo...).
		//DWORD nSamplesPerSec - uint
		public uint nSamplesPerSec { get; set; } //04
		// Sample rate, in samples per second (hertz).
		// If wFormatTag is WAVE_FORMAT_PCM, then common values for nSamplesPerSec are :  8.0 kHz, 11.025 kHz, 22.05 kHz, and 44.1 kHz. 
		// For non-PCM formats, this member must be computed according to the manufacturer's specification of the format tag.
		//DWORD nAvgBytesPerSec - uint
		public uint nAvgBytesPerSec { get; set; } //04
		// Required average data-transfer rate, in bytes per second, 
		// For example, for a WF_FORMAT_PCM format with a sample rate of 44100 Hz, 
		// a bit depth of 16, and a channel count of 2, you would specify a value of 176400 bytes per second for the nAvgBytesPerSec:
		// nAvgBytesPerSec = 44100 * ((16*2)/8))
		//WORD nBlockAlign - ushort
		public ushort nBlockAlign { get; set; } //02
		// Block alignment, in bytes. The block alignment is the minimum atomic unit of data for the wFormatTag format type.
		//  For PCM or IEEE float, 
		//  nBlockAlign = wBitsPerSample / 8 * nChannels,
		//  for ADPCM or GSM 6.10, nBlockAlign is computed according to the manufacturer's specification. 
		//WORD wBitsPerSample - ushort
		public ushort wBitsPerSample { get; set; } // 02
		// Bits per sample for the wFormatTag format type. If wFormatTag is WAVE_FORMAT_PCM (1), then wBitsPerSample should be equal to 8 or 16. For non-PCM formats, this member must be set according to the manufacturer's specification of the format tag. If wFormatTag is WAVE_FORMAT_EXTENSIBLE, this value can be any multiple of 8. 
		//WORD cbSize - ushort
		public ushort cbSize { get; set; }//02  
		// Extra format information. This member specifies the length, in bytes, of it's 2nd half - extraData in WAVEFORMATEXTENSIBLE.
	}

}
