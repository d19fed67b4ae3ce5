/*
 * Checks the path sound takes from a WAV file into an AVI's audio stream. One test records a
 * project whose sound starts at a key in frame 10. The others feed WAV bytes straight into an
 * AudioMixer that writes to an AviWriter, then read the interleaved 16-bit samples back with
 * Samples and compare them with worked values. The last two check a sound cursor's finished state
 * around playing, and that releasing a buffer watcher ends its thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Capture;
using Core;
using Graphics;
using Rendering;
using Xunit;

namespace PraToAvi.Tests
{
    public class SoundTests
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "pra-sound");

        private static short[] Samples(AviFile.Stream audio)
        {
            // All chunks are joined and the bytes read as 16-bit samples in the machine's byte
            // order, left and right alternating.
            byte[] bytes = audio.Chunks.SelectMany(c => c).ToArray();
            short[] samples = new short[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);
            return samples;
        }

        [Fact]
        public void ASoundKeyedAtFrameTenIsMixedFromThatFrame()
        {
            Directory.CreateDirectory(Folder);
            // One second of a steady mono sample of 10000 at 44100 Hz, so the tone outlasts the
            // frames checked below.
            File.WriteAllBytes(Path.Combine(Folder, "tone.wav"), Wav.Pcm16(44100, 1, Enumerable.Repeat((short)10000, 44100).ToArray()));
            PraWriter w = new PraWriter().Start(32, 32, 40);
            w.I16(1).Sound(1, "tone.wav");
            w.I16(1).E(BufferKind.Symbol).I16(0).I16(1).F32(0).F32(-1);
            w.I16(1).I16(0).Str("play");
            w.Node(0, -1).I16(0).I16(1);
            w.Node(1, 0).I16(1).I16(0).I16(1);
            w.Track(EffectType.DrawMode, 1).Key(10, EffectType.Mode).E(Mode.Right).U8(0);
            w.I16(0);
            string project = Path.Combine(Folder, "sound.pra");
            File.WriteAllBytes(project, w.Bytes);
            string output = Path.Combine(Folder, "sound.avi");
            using (Recorder recorder = new Recorder(project))
            {
                Assert.Equal("録画が終了しました。", recorder.Record(output, 20, video: false));
            }

            short[] samples = Samples(new AviFile(output).Streams.Single());
            // The audio of frames 1-9 (nine 40 ms steps, 1764 stereo samples each) is silent; the
            // key fires in frame 10 and its step carries the tone at volume 1000, pan 0.
            int start = 9 * 1764 * 2;
            Assert.All(samples.Take(start), s => Assert.Equal(0, s));
            // Five frames of 1764 stereo pairs must all hold 7000, which is the tone's 10000 at
            // the 70% mix level on both sides.
            Assert.All(samples.Skip(start).Take(1764 * 2 * 5), s => Assert.Equal(7000, s));
        }

        /// <summary>Mixes each sound for the given time into an audio-only AVI and reads the samples back.</summary>
        private static short[] Mix(int milliseconds, params Tuple<byte[], float, float>[] sounds)
        {
            Directory.CreateDirectory(Folder);
            string output = Path.Combine(Folder, "mix.avi");
            AviWriter writer = new AviWriter();
            writer.Open(output, 44100, 2, 16);
            Assert.True(writer.PrepareStreams());
            AudioMixer mixer = new AudioMixer { OutputSink = writer.AudioStream };
            for (int i = 0; i < sounds.Length; i++)
            {
                string file = Path.Combine(Folder, "mix" + i + ".wav");
                File.WriteAllBytes(file, sounds[i].Item1);
                AudioPlayer player = mixer.AddChannel();
                player.Open(file);
                // Item2 and Item3 are the start and the length in seconds; Whole passes 0 and -1,
                // which plays the data to its end.
                player.Start(sounds[i].Item2, sounds[i].Item3, false);
            }
            // Mixing, flushing and releasing the channels all happen before Close, and the file is
            // parsed only after Close.
            mixer.Mix(milliseconds);
            mixer.Flush();
            mixer.ReleaseChannels();
            writer.Close();
            return Samples(new AviFile(output).Streams.Single());
        }

        private static Tuple<byte[], float, float> Whole(byte[] wav) { return Tuple.Create(wav, 0f, -1f); }

        /// <summary>
        /// Every input is scaled by 0.7 and expanded to stereo at 44100 Hz. For the 8-bit case, 228
        /// gives (228 - 128) × 256 = 25600, × 0.7 = 17920, and 0 gives -32768 × 0.7 = -22937.6,
        /// truncated to -22937. At 88200 Hz, frames 0 and 2 are kept, giving 700, -700, 2100,
        /// -2100.
        /// </summary>
        [Fact]
        public void EachPcmFormatIsMixedAs44100HzStereoAtSeventyPercent()
        {
            // 16-bit stereo: left and right kept apart.
            Assert.Equal(new short[] { 700, -1400, 2100, -2800, 0, 0 }, Mix(3, Whole(Wav.Pcm16(44100, 2, new short[] { 1000, -2000, 3000, -4000 }))).Take(6));
            // 16-bit mono: the sample goes to both sides.
            Assert.Equal(new short[] { 700, 700, -1400, -1400, 0, 0 }, Mix(3, Whole(Wav.Pcm16(44100, 1, new short[] { 1000, -2000 }))).Take(6));
            // 8-bit: unsigned, centred on 128, into the high byte.
            Assert.Equal(new short[] { 0, 0, 17920, 17920, -22937, -22937 }, Mix(3, Whole(Wav.Pcm(44100, 1, 8, new byte[] { 128, 228, 0 }))).Take(6));
            // 22050 Hz: every sample is sent twice.
            Assert.Equal(new short[] { 700, 700, 700, 700, 1400, 1400, 1400, 1400 }, Mix(3, Whole(Wav.Pcm16(22050, 1, new short[] { 1000, 2000, 3000 }))).Take(8));
            // 88200 Hz: every second frame is dropped.
            Assert.Equal(new short[] { 700, -700, 2100, -2100, 0, 0 }, Mix(3, Whole(Wav.Pcm16(88200, 2, new short[] { 1000, -1000, 2000, -2000, 3000, -3000, 4000, -4000 }))).Take(6));
            // Any other rate, such as 48000 Hz: a frame a sample, as at 44100 Hz, until the data ends.
            Assert.Equal(new short[] { 700, 700, 1400, 1400, 0, 0 }, Mix(3, Whole(Wav.Pcm16(48000, 1, new short[] { 1000, 2000 }))).Take(6));
        }

        [Fact]
        public void LoudChannelsClampAndASetLengthStopsTheSound()
        {
            short[] loud = Enumerable.Repeat((short)30000, 100).ToArray();
            short[] mixed = Mix(2, Whole(Wav.Pcm16(44100, 1, loud)), Whole(Wav.Pcm16(44100, 1, loud)));
            // Two channels of 30000 add up to 42000 at 70%, above the 16-bit limit, so both sides
            // clamp to 32767.
            Assert.Equal(new short[] { 32767, 32767 }, mixed.Take(2));

            // Start 10 samples in, play 20 samples: then silence.
            short[] ramp = Enumerable.Range(1, 100).Select(i => (short)(i * 100)).ToArray();
            // ramp holds 100, 200 … 10000, so index k is (k + 1) × 100, and starting at index 10
            // gives 1100.
            short[] part = Mix(2, Tuple.Create(Wav.Pcm16(44100, 1, ramp), 10f / 44100, 20f / 44100));
            Assert.Equal((short)(1100 * 0.7f), part[0]);
            // Stereo frame 19 is the 20th sample played, index 29, which is 3000. Frame 20 is past
            // the 20-sample length and silent.
            Assert.Equal((short)(3000 * 0.7f), part[2 * 19]);
            Assert.Equal(0, part[2 * 20]);

            // A range past the end stops where the data ends, not in the chunk after it.
            byte[] listed = Wav.Pcm16(44100, 1, ramp).Concat(new byte[] { 0x4C, 0x49, 0x53, 0x54, 4, 0, 0, 0, 1, 2, 3, 4 }).ToArray();
            // An extra 12-byte chunk follows the data. From index 80, 50 samples are asked for but
            // only 20 remain, so frame 19 is index 99 (10000) and frame 20 is silent instead of
            // the chunk's bytes.
            short[] end = Mix(2, Tuple.Create(listed, 80f / 44100, 50f / 44100));
            Assert.Equal((short)(10000 * 0.7f), end[2 * 19]);
            Assert.Equal(0, end[2 * 20]);
        }

        [Fact]
        public void ASoundsCursorIsFinishedUntilItPlaysAndAgainOnceStopped()
        {
            LoadTests.WriteProject(Folder);
            using (AviSettingsDialog dialog = new AviSettingsDialog(new D3DRenderer(new PictureBox())))
            {
                Program.MainForm = dialog;
                // The cast throws if the factory returns a cursor of another type.
                TimelineController sound = (TimelineController)SessionController.Instance.Factory.CreateCursor(0, new NullResource(Path.Combine(Folder, "beep.wav")));
                Assert.True(sound.IsFinished);
                sound.Play(0, 0f, false);
                Assert.False(sound.IsFinished);
                sound.Reset();
                Assert.True(sound.IsFinished);
                sound.Dispose();
            }
        }

        [Fact]
        public void ReleasingTheBufferWatcherEndsItsWaitingThread()
        {
            BufferPositionWatcher watcher = new BufferPositionWatcher(new Microsoft.DirectX.DirectSound.Buffer(), 4096);
            watcher.Start();
            // The pause gives the waiting thread time to start before Release is called.
            Thread.Sleep(100);
            // Release runs on its own background thread, so a hang shows up as Join timing out
            // after 5 seconds rather than stopping the test run. Because the thread is a
            // background thread, it cannot keep the process alive if it gets stuck.
            Thread release = new Thread(watcher.Release) { IsBackground = true };
            release.Start();
            Assert.True(release.Join(5000));
            Assert.False(watcher.IsRunning);
        }
    }
}
