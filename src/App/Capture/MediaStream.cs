using System;

namespace App.Capture
{
	/// <summary>
	/// avifil32 のストリーム。
	/// </summary>
	internal class MediaStream
	{
		/// <summary>
		/// ファイルにストリームを作成する。
		/// </summary>
		public MediaStream(int fileHandle, ref StreamFormat info)
		{
			int handle;
			AviNative.Check(AviNative.AVIFileCreateStream(fileHandle, out handle, ref info), "AVIFileCreateStream");
			Handle = handle;
		}

		/// <summary>
		/// 既存のストリームを包む。
		/// </summary>
		internal MediaStream(int handle)
		{
			Handle = handle;
		}

		/// <summary>
		/// Zero once the stream is released.
		/// </summary>
		public int Handle
		{
			get;
			private set;
		}

		public void SetFormat(int position, ref BitmapInfoHeader format, int size)
		{
			AviNative.Check(AviNative.AVIStreamSetFormat(Handle, position, ref format, size), "AVIStreamSetFormat");
		}

		public void SetFormat(int position, ref WaveFormatEx format, int size)
		{
			AviNative.Check(AviNative.AVIStreamSetFormat(Handle, position, ref format, size), "AVIStreamSetFormat");
		}

		/// <summary>
		/// The last two arguments are the addresses that receive the counts written; 0 asks for none.
		/// </summary>
		public void Write(int start, int samples, IntPtr buffer, int size, int flags, int samplesWritten, int bytesWritten)
		{
			AviNative.Check(AviNative.AVIStreamWrite(Handle, start, samples, buffer, size, flags, (IntPtr)samplesWritten, (IntPtr)bytesWritten), "AVIStreamWrite");
		}

		public void Dispose()
		{
			if (Handle != 0)
			{
				AviNative.AVIStreamRelease(Handle);
				Handle = 0;
			}
		}
	}
}
