using Microsoft.DirectX.DirectSound;
using System;
using System.IO;

namespace Rendering
{
	/// <summary>
	/// Streams a WAV file's sample data and emits one stereo 16-bit frame of 4 bytes per block,
	/// with volume, pan and optional looping applied.
	/// </summary>
	internal class WaveFileStream : WaveStreamBase
	{
		private FileStream mStream = null;
		private bool mLooping = false;
		private float mVolumePreset = 1.0f;
		private float mPan;

		public bool Looping
		{
			get { return mLooping; }
			set { mLooping = value; }
		}

		public float Volume
		{
			get { return mVolumePreset; }
			set { mVolumePreset = value; }
		}

		public float Pan
		{
			get { return mPan; }
			set { mPan = value; }
		}

		/// <summary>
		/// The stream position, in bytes.
		/// </summary>
		public long Position
		{
			set { mStream.Position = value; }
			get { return mStream.Position; }
		}

        public bool AtEnd
        {
            get
            {
                long endPosition = HasRange ? DataOffset + this.EndOffset : DataEnd;
                return (mStream.Position >= endPosition);
            }
        }

		public virtual int ReadSamples(byte[] buffer, int offset, int requestedSamples)
		{
			long endPosition = HasRange ? DataOffset + this.EndOffset : DataEnd;
			
			// Reads only part when fewer bytes are left than requested.
			long remainLength = mStream.Position + requestedSamples;
			// The read is clamped so it never crosses the range end or the data chunk end; at the
			// end it returns 0 bytes.
			if (remainLength >= endPosition)
			{
				requestedSamples = (int)(endPosition - mStream.Position);
			}

			return mStream.Read(buffer, offset, requestedSamples);
		}

		public int ReadByte()
		{
			if (AtEnd) return -1;

			return mStream.ReadByte();
		}

		public bool ProcessBlock(Action<byte[]> callback)
		{
			WaveFormat waveFormat = Format;
			// At 22050 Hz a frame is read only on every second call and then sent twice, so the
			// output keeps the 44100 Hz block rate. Other rates are read one frame per block, as
			// at 44100 Hz.
			switch (waveFormat.SamplesPerSecond)
			{
			case 22050:
				if (!mIs22050)
				{
					if (!FillBuffer(mSrcBuffer)) return false;
					mIs22050 = true;
				}
				else
				{
					mIs22050 = false;
				}
				break;
			case 44100:
			default:
				if (!FillBuffer(mSrcBuffer)) return false;
				break;
			case 88200:
				if (!FillBuffer(mSrcBuffer)) return false;
				// After a frame is read, the next frame (BlockAlign bytes) is skipped. For 16-bit
				// stereo that is 4 bytes.
				mStream.Position += Format.BlockAlign;
				break;
			}

			// Hands on the decoded frame
			callback(mSrcBuffer);
			return true;
		}

		public delegate bool FillStep();

		/// <param name="buffer">A buffer of one block, allocated beforehand.</param>
		public bool FillBuffer(byte[] buffer)
		{
			int offset = 0;
			FillStep readNextSample = delegate()
			{
				if (AtEnd) return false;

				int sampleLeft = 0;
				switch (Format.BitsPerSample)
				{
				case 8: ///< read unsigned 8PCM only
					sampleLeft = ReadByte();
					if (sampleLeft < 0) return false;
					// 8-bit samples are unsigned and go through ByteCodec.WriteByteSample. Its return
					// value moves the write offset forward.
					offset += ByteCodec.WriteByteSample(buffer, offset, (byte)sampleLeft);
					break;
				case 16:
					if (ReadSamples(buffer, offset, 2) < 2) return false;
					offset += 2;
					break;
				}

				return true;
			};

			// The left sample is always read first. For mono it is then copied into the right
			// slot.
			if (!readNextSample()) return false;

			WaveFormat wf = Format;
			switch (wf.Channels)
			{
			case 1: ///< mono
				// This assumes the first sample filled bytes 0 and 1, which holds for 16-bit
				// input.
				buffer[2] = buffer[0]; /// Right <- Left
				buffer[3] = buffer[1];
				break;
			case 2: ///< stereo
				if (!readNextSample()) return false;
				break;
			}

			float sampleLeftFloat = ByteCodec.ReadShort(buffer, 0);
			float sampleRightFloat = ByteCodec.ReadShort(buffer, 2);

			// The fixed 0.7 scale leaves headroom. With Volume 1.0, a sample of 30000 becomes
			// 21000.
			float correction = 0.7f;
			sampleLeftFloat *= mVolumePreset * correction;
			sampleRightFloat *= mVolumePreset * correction;

			// Pan ranges from -1 to 1. At Pan 0.5 the left gain is 0.5 and the right gain is
			// clamped from 1.5 down to 1.2. The product can exceed the short range, and the cast
			// does not saturate.
			sampleLeftFloat *= Math.Min(1.2f, Math.Max(0.0f, 1.0f - Pan));
			sampleRightFloat *= Math.Min(1.2f, Math.Max(0.0f, 1.0f + Pan));

			ByteCodec.WriteShort(buffer, 0, (short)sampleLeftFloat);
			ByteCodec.WriteShort(buffer, 2, (short)sampleRightFloat);

			// When looping, the stream rewinds to the range start as soon as the last frame is
			// read, so AtEnd never stays true.
			if (mLooping && AtEnd)
			{
				SeekSeconds(0.0f);
			}
			return true;
		}

		/// <summary>
		/// Opens the WAV file to decode.
		/// </summary>
		public void OpenFile(String path)
		{
			mStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

			// ParseFile leaves the stream positioned at the start of the data, or at the range
			// start if a range is set.
			ParseFile(mStream);
		}

		public void SeekSeconds(float position)
		{
			SeekTo(mStream, position);
		}

		public void CloseFile()
		{
			if (mStream != null)
			{
				mStream.Close();
				mStream.Dispose();
				mStream = null;
			}
		}

		private byte[] mSrcBuffer = new byte[4];
		bool mIs22050 = false;
	}
}
