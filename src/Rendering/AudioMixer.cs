/*
 * Mixes the channels into 16-bit stereo frames of 4 bytes and passes them to the output sink in
 * 4096-byte blocks. Mix builds frames for the given time, sums what each channel's PumpBuffer
 * hands its callback, and clamps each sum to the short range. The position field, shared with
 * Flush, marks where the next frame goes; Flush writes the partly filled rest and restarts at 0.
 */
using System.Collections.Generic;
using App.Capture;

namespace Rendering
{
	internal class AudioMixer
	{
		private int position;
		private List<AudioPlayer> channels = new List<AudioPlayer>();
		public AudioPlayer AddChannel() {
			AudioPlayer channel = new AudioPlayer();
			channels.Add(channel);
			return channel;
		}
		// 出力するデータ
		private byte[] buffer = new byte[4096];
		// 音声の出力先
		private AudioRecorder output;
		public AudioRecorder OutputSink {
			get { return output; }
			set { output = value;}
		}

		public AudioMixer() {
			OutputSink = null;
			position = 0;
		}
		public void Mix(int milliseconds) {
			if (OutputSink == null)
				return;

			// At 44100 Hz, 10 ms gives 441 frames; the division truncates.
			int count = milliseconds * OutputSink.SampleRate / 1000;
			for (int i = 0; i < count; i ++) {
				// 合成する
				long left = 0;
				long right = 0;
				channels.ForEach(channel => channel.PumpBuffer(sample => {
					left += ByteCodec.ReadShort(sample, 0);
					right += ByteCodec.ReadShort(sample, 2);
				}));
				left = System.Math.Min(left, 32767);
				left = System.Math.Max(left, -32768);
				right = System.Math.Min(right, 32767);
				right = System.Math.Max(right, -32768);
				ByteCodec.WriteShort(buffer, position, (short)left);
				ByteCodec.WriteShort(buffer, position + 2, (short)right);
				position += 4;
				if (position >= buffer.Length) {
					OutputSink.WriteSamples(buffer, buffer.Length);
					position = 0;
				}
			}
		}
		public void Flush() {
			if (OutputSink != null) {
				OutputSink.WriteSamples(buffer, position);
			}
			position = 0;
		}
		public void ReleaseChannels() {
			channels.ForEach(channel => channel.Close());
			channels.Clear();
		}
	}
}
