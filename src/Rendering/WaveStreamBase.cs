/*
 * Reads the layout of a RIFF WAVE file and turns a start and length in seconds into byte offsets
 * within its data chunk. ParseFile records the format and the data chunk's position and size, then
 * computes the range and seeks to its start. SeekTo and the range offsets are aligned to whole
 * frames.
 */
using Microsoft.DirectX.DirectSound;
using System;
using System.IO;

namespace Rendering
{
	internal class WaveStreamBase
	{
		private const int FormatChunkId = 0x20746D66; // "fmt "
		private const int DataChunkId = 0x61746164;   // "data"

		private float mStartRatio;
		private float mLengthRatio;
		private WaveFormat mFormat;
		private int mLength;
		private long mDataOffset;
		private int mStartOffset;
		private int mEndOffset;
		private bool mHasRange;

		public int Length
		{
			get { return mLength; }
			set { mLength = value; }
		}

		public long DataOffset
		{
			get { return mDataOffset; }
			set { mDataOffset = value; }
		}

		public int StartOffset
		{
			get { return mStartOffset; }
			private set { mStartOffset = value; }
		}

		public int EndOffset
		{
			get { return mEndOffset; }
			private set { mEndOffset = value; }
		}

		public bool HasRange
		{
			get { return mHasRange; }
			set { mHasRange = value; }
		}

		public WaveFormat Format
		{
			get { return mFormat; }
		}

		public long DataEnd
		{
			get { return DataOffset + Length; }
		}

		public float BytesPerFrame
		{
			get { return mFormat.BitsPerSample / 8f * mFormat.Channels; }
		}

		public float StartRatio
		{
			get { return mStartRatio; }
			set
			{
				mStartRatio = value;
				UpdateRange();
			}
		}

		public float LengthRatio
		{
			get { return mLengthRatio; }
			set
			{
				mLengthRatio = value;
				UpdateRange();
			}
		}

		public WaveStreamBase()
		{
			mStartRatio = 0.0f;
			mLengthRatio = 0.0f;
			HasRange = false;
		}

		/// <summary>
		/// The copy carries the parsed layout and range but no stream, so a stream must be passed
		/// to SeekTo.
		/// </summary>
		private WaveStreamBase(WaveStreamBase other)
		{
			mFormat = other.mFormat;
			mStartRatio = other.mStartRatio;
			mLengthRatio = other.mLengthRatio;
			DataOffset = other.DataOffset;
			HasRange = other.HasRange;
			StartOffset = other.StartOffset;
			EndOffset = other.EndOffset;
			Length = other.Length;
		}

		public WaveStreamBase Clone()
		{
			return new WaveStreamBase(this);
		}

		public int BytesPerSecond()
		{
			return (int)(BytesPerFrame * mFormat.SamplesPerSecond);
		}

		// Aligns the play range to whole frames.
		private void UpdateRange()
		{
			float bytesPerSecond = BytesPerSecond();
			StartOffset = (int)(bytesPerSecond * mStartRatio);
			// Example at 22050 Hz, 16-bit mono: a frame is 2 bytes and a second is 44100 bytes, so
			// a start of 0.25 gives 11025, trimmed to 11024.
			StartOffset -= (int)(StartOffset % BytesPerFrame);
			EndOffset = (int)(bytesPerSecond * (mStartRatio + mLengthRatio));
			EndOffset -= (int)(EndOffset % BytesPerFrame);
			// Both offsets are relative to DataOffset, so they are clamped to the data length.
			StartOffset = Math.Min(StartOffset, (int)Length);
			EndOffset = Math.Min(EndOffset, (int)Length);
		}

		public bool SeekTo(Stream stream, float position)
		{
			long offset = (long)(position * BytesPerSecond());
			// Only a positive offset is trimmed to a frame. The target is measured from the data
			// chunk plus the range start, so 0.5 s at 44100 Hz 16-bit stereo lands 88200 bytes
			// past it.
			if (offset > 0)
			{
				offset -= offset % (long)BytesPerFrame;
			}
			stream.Position = DataOffset + StartOffset + offset;
			return true;
		}

		internal void ParseFile(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);
			BinaryReader reader = new BinaryReader(stream);
			// The three skipped ints are the RIFF id, the file size and the WAVE id.
			reader.ReadInt32();
			reader.ReadInt32();
			reader.ReadInt32();

			ChunkHeader header = new ChunkHeader();
			while (reader.BaseStream.Length > reader.BaseStream.Position)
			{
				header.ReadHeader(reader);
				switch (header.ChunkId)
				{
				case FormatChunkId:
					WaveFormat format = new WaveFormat();
					// Fields are read in the order the WAVE fmt chunk lays them out.
					format.FormatTag = (WaveFormatTag)reader.ReadInt16();
					format.Channels = reader.ReadInt16();
					format.SamplesPerSecond = reader.ReadInt32();
					format.AverageBytesPerSecond = reader.ReadInt32();
					format.BlockAlign = reader.ReadInt16();
					format.BitsPerSample = reader.ReadInt16();
					mFormat = format;
					break;
				case DataChunkId:
					DataOffset = header.DataOffset;
					Length = header.ChunkSize;
					break;
				}
				header.SkipChunk(reader);
			}

			// The range is recomputed here because offsets set before parsing were clamped against
			// a zero Length.
			UpdateRange();
			SeekTo(stream, 0.0f);
		}
	}
}
