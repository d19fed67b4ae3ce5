/*
 * Writes an AVI file through the avifil32 API. Open starts the library, replaces any file at the
 * path and opens a new handle, and each overload builds a video recorder, an audio recorder or
 * both on that handle. PrepareStreams must run before frames are written, and Close tears down
 * recorders, compressor and handle and then ends the library session.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Capture
{
	public class AviWriter
	{
		/// <summary>
		/// A zero handle means no file is open, and Close resets the handle to zero after releasing
		/// it.
		/// </summary>
		public bool IsOpen { get { return fileHandle != 0; } }
		internal VideoRecorder VideoStream { get { return videoStream; } private set { videoStream = value; } }
		internal AudioRecorder AudioStream { get { return audioStream; } private set { audioStream = value; } }

		public void Open(string path)
		{
			AviNative.AVIFileInit();
			try
			{
				// File.Delete does nothing when no file exists, so this fails only when the path
				// is locked or invalid; the caller still gets the exception.
				System.IO.File.Delete(path);
			}
			catch (Exception)
			{
				System.Windows.Forms.MessageBox.Show("ファイルの作成に失敗しました。 " + path + "は他のアプケーションで使われている可能性があります。");
				throw;
			}

			OpenAviFile(ref fileHandle, path, 4097, 0);
		}

		public void Open(string path, uint frameRate, System.Drawing.Size size, uint sampleRate, int channels, int bitsPerSample)
		{
			Open(path);
			VideoStream = new VideoRecorder(fileHandle, size.Width, size.Height, frameRate);
			AudioStream = new AudioRecorder(fileHandle, sampleRate, channels, bitsPerSample);
		}

		public void Open(string path, uint sampleRate, int channels, int bitsPerSample)
		{
			Open(path);
			AudioStream = new AudioRecorder(fileHandle, sampleRate, channels, bitsPerSample);
		}
		public void Open(string path, uint frameRate, System.Drawing.Size size)
		{
			Open(path);
			VideoStream = new VideoRecorder(fileHandle, size.Width, size.Height, frameRate);
		}

		/// <summary>
		/// コーデックを取得してストリームを作成する。
		/// </summary>
		internal bool PrepareStreams()
		{
			compressor.Clear();
			if (VideoStream != null)
			{
				compressor.AddStream(VideoStream.Stream);
			}
			if (AudioStream != null)
			{
				compressor.AddStream(AudioStream.Stream);
			}
			// Streams are taken in the order they were added, video before audio, so index walks
			// the array in that order; with audio alone it takes streams[0].
			MediaStream[] streams = compressor.CreateStreams();
			if (streams == null) return false;
			int index = 0;
			if (VideoStream != null)
			{
				VideoStream.SetStream(streams[index]);
				VideoStream.WriteHeader();
				index++;
			}
			if (AudioStream != null)
			{
				AudioStream.SetStream(streams[index]);
				AudioStream.WriteHeader();
				index++;
			}
			return true;
		}

		public void Close()
		{
			if (VideoStream != null)
			{
				VideoStream.Dispose();
				VideoStream = null;
			}
			if (AudioStream != null)
			{
				AudioStream.Dispose();
				AudioStream = null;
			}
			// Recorders go first, then the compressor, then the handle they were all built on.
			compressor.Release();
			if (IsOpen)
			{
				AVIFileRelease(fileHandle);
				fileHandle = 0;
			}
			AviNative.AVIFileExit();
		}

		#region native

		[DllImport("avifil32.dll")]
		private static extern int AVIFileRelease(int file);

		[DllImport("avifil32.dll")]
		private static extern int AVIFileOpenW(ref int file, [MarshalAs(UnmanagedType.LPWStr)] string path, int mode, int handler);

		#endregion	//native

		#region プライベート

		private static void OpenAviFile(ref int file, string path, int mode, int handler)
		{
			int result = AVIFileOpenW(ref file, path, mode, handler);
			// Any nonzero result from AVIFileOpenW is raised as an ApplicationException.
			if (0 != result) throw new ApplicationException("AVIFileOpenW");
		}

		private int fileHandle;
		private VideoRecorder videoStream;
		private AudioRecorder audioStream;

		StreamCompressor compressor = new StreamCompressor();

		#endregion	//プライベート
	}
}
