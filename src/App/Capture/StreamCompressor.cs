using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.Capture
{
	/// <summary>
	/// 圧縮の設定を選び、ストリームごとに圧縮ストリームを作成する。
	/// </summary>
	internal class StreamCompressor
	{
		/// <summary>
		/// Clears the added streams; streams already created stay until Release.
		/// </summary>
		public void Clear()
		{
			sources.Clear();
		}

		public void AddStream(MediaStream stream)
		{
			sources.Add(stream);
		}

		/// <summary>
		/// Asks for the compression of every added stream, then wraps each in a compressed stream,
		/// in the order they were added. Returns null when the choice is cancelled.
		/// </summary>
		public MediaStream[] CreateStreams()
		{
			Release();
			int[] handles = new int[sources.Count];
			options = new IntPtr[sources.Count];
			for (int i = 0; i < handles.Length; i++)
			{
				handles[i] = sources[i].Handle;
				// AVICOMPRESSOPTIONS: 11 fields, two of them pointers.
				options[i] = Marshal.AllocHGlobal(OptionsSize);
				Marshal.Copy(new byte[OptionsSize], 0, options[i], OptionsSize);
			}
			if (!AviNative.AVISaveOptions(IntPtr.Zero, 0, handles.Length, handles, options)) return null;

			created = new MediaStream[handles.Length];
			for (int i = 0; i < handles.Length; i++)
			{
				int compressed;
				AviNative.Check(AviNative.AVIMakeCompressedStream(out compressed, handles[i], options[i], IntPtr.Zero), "AVIMakeCompressedStream");
				created[i] = new MediaStream(compressed);
			}
			return created;
		}

		/// <summary>
		/// Releases the compressed streams and the options; does nothing when none were created.
		/// </summary>
		public void Release()
		{
			if (created != null)
			{
				foreach (MediaStream stream in created)
				{
					if (stream != null) stream.Dispose();
				}
				created = null;
			}
			if (options != null)
			{
				AviNative.AVISaveOptionsFree(options.Length, options);
				foreach (IntPtr block in options) Marshal.FreeHGlobal(block);
				options = null;
			}
		}

		private static readonly int OptionsSize = IntPtr.Size == 8 ? 56 : 44;

		private List<MediaStream> sources = new List<MediaStream>();
		private IntPtr[] options;
		private MediaStream[] created;
	}
}
