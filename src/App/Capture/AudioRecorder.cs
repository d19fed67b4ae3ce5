/*
 * Describes a PCM audio stream on the file handle, then appends sample bytes to it at a write
 * offset counted in samples. The constructor fixes the stream format from rate, channels and bit
 * depth, and WriteHeader sets the matching wave format. WriteSamples, WriteSilence and PadSilence
 * all advance the same offset. Writes go to the stream passed to SetStream if there is one, else
 * to the stream made here.
 */
using System;
using System.Runtime.InteropServices;


namespace App.Capture
{
	internal class AudioRecorder
	{
		public AudioRecorder(int fileHandle, uint sampleRate, int channel, int bit)
		{
			SampleRate = (int)sampleRate;
			_bit = bit;
			// Bytes per sample frame across all channels: 2 channels at 16 bits give 2*(16/8) = 4.
			BlockAlign = channel*(bit / 8);
			_channelCount = channel;

			var info = new StreamFormat();
			info.Type = FourCC.StreamAudio;
			info.Handler = FourCC.AudioHandler;
			info.Flags = 0;
			info.Caps = 0;
			info.Priority = 1;
			info.Language = 0;
			// Rate divided by Scale is the sample rate, so 44100 Hz stereo 16-bit gives 176400/4 =
			// 44100.
			info.Scale = (uint)BlockAlign;
			info.Rate = (uint)(SampleRate*BlockAlign);
			info.Start = 0;
			info.Length = 0;
			info.InitialFrames = 1;
			info.SuggestedBufferSize = 0;
			info.Quality = uint.MaxValue;
			info.SampleSize = (uint)BlockAlign;
			info.FrameTop = 0;
			info.FrameLeft = 0;
			info.FrameBottom = 0;
			info.FrameRight = 0;
			info.EditCount = 0;
			info.FormatChangeCount = 0;
			info.Name = "オーディオストリーム";

			Stream = new MediaStream(fileHandle, ref info);
		}

		public MediaStream Stream
		{
			get;
			private set;
		}

		public int BlockAlign
		{
			get;
			private set;
		}

		public int SampleRate
		{
			get;
			private set;
		}

		/// <summary>
		/// Next write position in samples, not bytes; only WriteSamples advances it.
		/// </summary>
		private int _writeOffset;
		private int _bit;

		private int _channelCount;

		MediaStream _writeStream
		{
			get
			{
				if(write == null)
				{
					return Stream;
				}
				return write;
			}
		}

		public void SetStream(MediaStream stream)
		{
			write = stream;
		}

		MediaStream write;


		public void WriteHeader()
		{
			var waveHeader = new WaveFormatEx();

			waveHeader.FormatTag = 1;
			waveHeader.Channels = (short)_channelCount;
			waveHeader.SamplesPerSecond = SampleRate;
			waveHeader.BitsPerSample = (short)_bit;
			waveHeader.ExtraSize = 0;
			waveHeader.BlockAlign = (short)BlockAlign;
			waveHeader.AverageBytesPerSecond = waveHeader.SamplesPerSecond*waveHeader.BlockAlign;


			var waveHeaderSize = Marshal.SizeOf(waveHeader);

			_writeStream.SetFormat(0, ref waveHeader, waveHeaderSize);

		}

		public void WriteSilence(int time)
		{
			if(time <= 0)
			{
				return;
			}

			// Converts milliseconds to samples in long so time*SampleRate cannot overflow int; 250
			// ms at 44100 Hz gives 11025 samples, with fractions truncated.
			var writeBufferSampleCount = (int)((long)time*SampleRate/1000);
			var writeBuffer            = new byte[BlockAlign*writeBufferSampleCount];

			switch(_bit)
			{
			// 8-bit PCM is unsigned, so silence is the midpoint 0x80; 16-bit and any other depth
			// keep the array's zero fill.
			case 8:
				for(int i = 0; i < writeBuffer.Length; i++)
				{
					writeBuffer[i] = 0x80;
				}
				break;
			case 16:
				writeBuffer.Initialize();
				break;
			}

			WriteSamples(writeBuffer);

		}


		/// <param name="timeOffset">ミリ秒単位</param>
		public void PadSilence(int timeOffset)
		{
			var sampleOffset = (int)((long)SampleRate*timeOffset/1000);
			if(sampleOffset < _writeOffset)
			{
				return;
			}

			// The gap goes back to milliseconds for WriteSilence: at 44100 Hz, offset 1000 ms and
			// _writeOffset 22050, a gap of 22050 samples becomes 500 ms and then 22050 samples
			// again; truncation in either step can drop a sample.
			WriteSilence((int)((long)(sampleOffset - _writeOffset)*1000/SampleRate));

		}

		/// <summary>
		/// ストリームにオーディオデータを書き込む。単位はバイト。
		/// </summary>
		/// <param name="writebuf">書き込むバッファ</param>
		public void WriteSamples(byte[] writebuf)
		{
			WriteSamples(writebuf, writebuf.Length);
		}

		/// <summary>
		/// ストリームにオーディオデータを書き込む。単位はバイト。
		/// </summary>
		/// <param name="writebuf">書き込むバッファ</param>
		/// <param name="writeByteSize">書き込みサイズ</param>
		public void WriteSamples(byte[] writebuf, int writeByteSize)
		{
			//バイト単位→サンプリング単位
			int writeSampleCount = writeByteSize/BlockAlign;

			// A trailing partial frame counts toward writeByteSize but not toward the sample
			// count; the array stays pinned only during the call.
			unsafe
			{
				fixed(byte* w = writebuf)
				{
					//ストリームに書き込む。オフセット位置はサンプル数が単位。
					_writeStream.Write(_writeOffset, writeSampleCount, (IntPtr)w, writeByteSize, 0, 0, 0);
				}
			}

			//書き込みオフセットをサンプル数で更新する
			_writeOffset += writeSampleCount;

		}

		/// <summary>
		/// Disposes only the stream made in the constructor, not one set through SetStream.
		/// </summary>
		public virtual void Dispose()
		{
			Stream.Dispose();
		}

	}
}
