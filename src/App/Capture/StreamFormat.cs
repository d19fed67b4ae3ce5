using System.Runtime.InteropServices;

namespace App.Capture
{
	/// <summary>
	/// AVISTREAMINFOW: the description of a stream handed to AVIFileCreateStreamW.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct StreamFormat
	{
		public uint Type;
		public uint Handler;
		public uint Flags;
		public uint Caps;
		public ushort Priority;
		public ushort Language;
		public uint Scale;
		public uint Rate;
		public uint Start;
		public uint Length;
		public uint InitialFrames;
		public uint SuggestedBufferSize;
		public uint Quality;
		public uint SampleSize;
		public uint FrameLeft;
		public uint FrameTop;
		public uint FrameRight;
		public uint FrameBottom;
		public uint EditCount;
		public uint FormatChangeCount;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string Name;

		/// <summary>
		/// Clears every field, so a caller sets only what it needs.
		/// </summary>
		public void Initialize()
		{
			this = new StreamFormat();
		}
	}
}
