/*
 * Plays one WAV file through a WaveFileStream and hands decoded frames to a caller, one block per
 * PumpBuffer call. Open must come before Start, which sets the play range and seeks to its start.
 */
using System;

namespace Rendering
{
	internal class AudioPlayer
	{
		private bool mIsPlaying;

		public bool IsPlaying
		{
			get { return mIsPlaying; }
			private set { mIsPlaying = value; }
		}

		public float Volume
		{
			get { return mStream.Volume; }
			set { mStream.Volume = value; }
		}

		public float Pan
		{
			get { return mStream.Pan; }
			set { mStream.Pan = value; }
		}

		private WaveFileStream mStream = new WaveFileStream();

		public AudioPlayer()
		{
			IsPlaying = false;
		}

		public void PumpBuffer(Action<byte[]> callback)
		{
			if (!IsPlaying) return;

			if (mStream.AtEnd)
			{
				IsPlaying = false;
				return;
			}

			mStream.ProcessBlock(callback);
		}

		public void Start(bool looping)
		{
			Start(0.0f, looping);
		}

		public void Start(float start, bool looping)
		{
			Start(start, -1.0f, looping);
		}

		/// <summary>
		/// The start is in seconds, since the stream multiplies it by bytes per second. A negative
		/// length keeps the old LengthRatio but turns the range off, so playback runs to the data
		/// end.
		/// </summary>
		public void Start(float start, float length, bool looping)
		{
			IsPlaying = true;
			mStream.StartRatio = start;
			mStream.Looping = looping;

			// A negative length plays to the end.
			if (length < 0.0f)
			{
				mStream.HasRange = false;
			}
			else
			{
				mStream.LengthRatio = length;
				mStream.HasRange = true;
			}

			mStream.SeekSeconds(0.0f);
		}

		public void Stop()
		{
			IsPlaying = false;
		}

		public void Open(string path)
		{
			mStream.OpenFile(path);
		}

		public void Close()
		{
			mStream.CloseFile();
		}
	}
}
