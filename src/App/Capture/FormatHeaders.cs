using System;
using System.Runtime.InteropServices;

namespace App.Capture
{
	/// <summary>
	/// WAVEFORMATEX: the format of an audio stream. Fixed 2-byte packing keeps the field offsets
	/// matched to the stored layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	internal struct WaveFormatEx
	{
		public ushort FormatTag;
		public short Channels;
		public int SamplesPerSecond;
		public int AverageBytesPerSecond;
		public short BlockAlign;
		public short BitsPerSample;
		public short ExtraSize;
	}

	/// <summary>
	/// BITMAPINFOHEADER: the format of a video stream's frames. Packed with no padding, so the
	/// struct size equals the sum of its fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct BitmapInfoHeader
	{
		public uint Size;
		public int Width;
		public int Height;
		public short Planes;
		public short BitCount;
		public uint Compression;
		public uint SizeImage;
		public int XPelsPerMeter;
		public int YPelsPerMeter;
		public uint ColorsUsed;
		public uint ColorsImportant;
	}
}
