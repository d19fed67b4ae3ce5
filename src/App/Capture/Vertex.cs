using System;
using System.Runtime.InteropServices;

namespace App.Capture
{
	/// <summary>
	/// Fixed 2-byte packing keeps the field offsets matched to the stored layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	internal struct PackedHeader
	{
		public ushort Flags;
		public short Version;
		public int Length;
		public int Offset;
		public short Width;
		public short Height;
		public short Depth;
	}

	/// <summary>
	/// Packed with no padding, so the struct size equals the sum of its fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct PackedRecord
	{
		public uint Id;
		public int X;
		public int Y;
		public short Left;
		public short Top;
		public uint Right;
		public uint Bottom;
		public int Stride;
		public int Pitch;
		public uint Size;
		public uint Checksum;
	}
}
