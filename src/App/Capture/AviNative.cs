/*
 * Declares the avifil32 entry points that the capture code calls, with every file and stream
 * handle passed as a plain int, and turns a nonzero result code into an exception through Check.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Capture
{
	/// <summary>
	/// avifil32 の関数。ハンドルは int で受け渡す。
	/// </summary>
	internal static class AviNative
	{
		[DllImport("avifil32.dll")]
		public static extern void AVIFileInit();

		[DllImport("avifil32.dll")]
		public static extern void AVIFileExit();

		/// <summary>
		/// The wide entry point is bound, which matches the Unicode layout of StreamFormat's Name
		/// field.
		/// </summary>
		[DllImport("avifil32.dll", EntryPoint = "AVIFileCreateStreamW")]
		public static extern int AVIFileCreateStream(int pfile, out int pavi, ref StreamFormat psi);

		[DllImport("avifil32.dll")]
		public static extern int AVIStreamSetFormat(int pavi, int pos, ref BitmapInfoHeader format, int size);

		[DllImport("avifil32.dll")]
		public static extern int AVIStreamSetFormat(int pavi, int pos, ref WaveFormatEx format, int size);

		[DllImport("avifil32.dll")]
		public static extern int AVIStreamWrite(int pavi, int start, int samples, IntPtr buffer, int size, int flags, IntPtr samplesWritten, IntPtr bytesWritten);

		[DllImport("avifil32.dll")]
		public static extern int AVIStreamRelease(int pavi);

		/// <summary>
		/// Returns false when the compression choice is cancelled, and StreamCompressor then
		/// returns null.
		/// </summary>
		[DllImport("avifil32.dll")]
		public static extern bool AVISaveOptions(IntPtr window, int flags, int count, int[] streams, IntPtr[] options);

		[DllImport("avifil32.dll")]
		public static extern int AVISaveOptionsFree(int count, IntPtr[] options);

		[DllImport("avifil32.dll")]
		public static extern int AVIMakeCompressedStream(out int compressed, int source, IntPtr options, IntPtr handler);

		/// <summary>
		/// Zero passes; any other result throws an ApplicationException that carries only the
		/// function name.
		/// </summary>
		public static void Check(int result, string function)
		{
			if (0 != result) throw new ApplicationException(function);
		}
	}
}
