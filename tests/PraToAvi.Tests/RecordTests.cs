/*
 * Records the test project through the dialog and checks the AVI it produces: stream types,
 * formats, chunk counts and sizes, one pixel's colour and the amount of sound. Record runs one
 * recording and parses the resulting file. AssertVideo and AssertAudio hold the expected shape of
 * each stream, so the first tests differ only in the ticked boxes, the rate and the frame count.
 * The last two tests cancel a long recording partway through and feed the dialog one bad setting
 * at a time to see each refusal.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PraToAvi.Tests
{
    public class RecordTests
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "pra-record");

        /// <summary>
        /// The project has 40 ms frames and the rate is 25: frames 0 to 11 are written, until the
        /// frame index passes the count of 10.
        /// </summary>
        private static AviFile Record(bool video, bool audio, int frames, int rate = 25)
        {
            // The name carries both flags and the rate, so each combination writes its own file,
            // e.g. out-TrueFalse25.avi for video only.
            string output = Path.Combine(Folder, "out-" + video + audio + rate + ".avi");
            using (Recorder recorder = new Recorder(LoadTests.WriteProject(Folder)))
            {
                Assert.Equal("録画が終了しました。", recorder.Record(output, frames, video, audio, rate));
                // The dialog's title starts with the input and output file names joined by an
                // arrow, and only the text before the first space is compared.
                Assert.Equal("two.pra->out-" + video + audio + rate + ".avi", recorder.Dialog.Text.Split(' ')[0]);
            }
            return new AviFile(output);
        }

        private static void AssertVideo(AviFile.Stream stream, int frames)
        {
            Assert.Equal("vids", stream.Type);
            // Rate over Scale is integer division of two uint header fields, so any pair whose
            // quotient is 25 passes.
            Assert.Equal(25u, stream.Rate / stream.Scale);
            Assert.Equal(new byte[] { 40, 0, 0, 0, 64, 0, 0, 0, 48, 0, 0, 0, 1, 0, 24, 0 }, stream.Format.Take(16));
            Assert.Equal(frames, stream.Chunks.Count);
            Assert.Equal((uint)frames, stream.Length);
            // Each frame is 64 pixels of 3 bytes in 48 rows, which is 9216 bytes.
            Assert.All(stream.Chunks, c => Assert.Equal(64 * 3 * 48, c.Length));
            // Every pixel holds the project's back colour, stored blue, green, red.
            Assert.Equal(new byte[] { 0x60, 0x40, 0x20 }, stream.Chunks[5].Skip(3 * 64 * 20).Take(3));
        }

        private static void AssertAudio(AviFile.Stream stream, int frames)
        {
            Assert.Equal("auds", stream.Type);
            // PCM, 2 channels, 44100 Hz, 176400 bytes/s, block 4, 16 bits
            Assert.Equal(new byte[] { 1, 0, 2, 0, 0x44, 0xAC, 0, 0, 0x10, 0xB1, 2, 0, 4, 0, 16, 0 }, stream.Format.Take(16));
            // The first frame advances no time; each later one 40 ms, 1764 samples of 4 bytes.
            Assert.Equal((frames - 1) * 1764 * 4, stream.Chunks.Sum(c => c.Length));
        }

        [Fact]
        public void VideoAndAudio()
        {
            AviFile avi = Record(true, true, 10);
            Assert.Equal(2, avi.Streams.Count);
            Assert.Equal(64, avi.Width);
            // Video comes before audio in the stream list.
            AssertVideo(avi.Streams[0], 12);
            AssertAudio(avi.Streams[1], 12);
        }

        [Fact]
        public void AtThirtyFramesASecondTheSoundKeepsToTheVideosClock()
        {
            AviFile avi = Record(true, true, 150, 30);
            // The first frame advances no time, so n video chunks span n - 1 frame steps. Audio
            // bytes divided by 4 bytes a stereo sample and by 44100 give the sound's length, and
            // the two lengths must agree within 0.1%.
            double videoSeconds = (avi.Streams[0].Chunks.Count - 1) / 30.0;
            double audioSeconds = avi.Streams[1].Chunks.Sum(c => c.Length) / 4 / 44100.0;
            Assert.InRange(audioSeconds / videoSeconds, 0.999, 1.001);
        }

        [Fact]
        public void VideoOnly()
        {
            AviFile avi = Record(true, false, 10);
            AssertVideo(avi.Streams.Single(), 12);
        }

        [Fact]
        public void AudioOnly()
        {
            AviFile avi = Record(false, true, 10);
            AssertAudio(avi.Streams.Single(), 12);
        }

        [Fact]
        public void CancelStopsTheRecordingAndLeavesAValidFile()
        {
            string output = Path.Combine(Folder, "cancel.avi");
            using (Recorder recorder = new Recorder(LoadTests.WriteProject(Folder)))
            {
                // 100000 frames keep the recording running long enough to be cancelled, and the
                // callback runs on every pass of Record's wait loop.
                string message = recorder.Record(output, 100000, during: r =>
                {
                    // The trailing space stops frames 30 to 39 from matching frame 3.
                    if (r.Dialog.Text.Contains("Frame : 3 ")) r.Button("キャンセル").PerformClick();
                });
                // Cancelling still ends with the finishing message, and the create button is
                // enabled again.
                Assert.Equal("録画が終了しました。", message);
                Assert.True(recorder.Button("動画作成").Enabled);
            }
            AviFile avi = new AviFile(output);
            // Some frames may be written between the click and the stop, so any count from 3 up to
            // 10 is accepted.
            Assert.InRange(avi.Streams[0].Chunks.Count, 3, 10);
            // The index holds one entry per chunk of both streams, so the cancelled file still
            // ends with a complete index.
            Assert.Equal(avi.Streams[0].Chunks.Count + avi.Streams[1].Chunks.Count, avi.IndexEntries);
        }

        [Fact]
        public void EachCheckShowsItsMessageAndRecordsNothing()
        {
            string output = Path.Combine(Folder, "never.avi");
            // Deleting the file first lets the final File.Exists check prove that none of the five
            // refused attempts created it.
            File.Delete(output);
            using (Recorder recorder = new Recorder(LoadTests.WriteProject(Folder)))
            {
                // Each step breaks one setting, checks its message and then restores it, so only
                // one check fails at a time.
                string project = recorder.Box("tbFilePath").Text;
                recorder.Box("tbFilePath").Text = "";
                Assert.Equal("入力ファイルを設定して下さい", recorder.Record(output, 10));
                recorder.Box("tbFilePath").Text = project;
                recorder.Get<System.Windows.Forms.ComboBox>("cbSelectAnim").SelectedIndex = -1;
                Assert.Equal("アニメーションを指定して下さい", recorder.Record(output, 10));
                recorder.Get<System.Windows.Forms.ComboBox>("cbSelectAnim").SelectedIndex = 1;
                Assert.Equal("出力パスを設定して下さい", recorder.Record("", 10));
                Assert.Equal("０フレームの動画は作成できません。", recorder.Record(output, 0));
                Assert.Equal("画像か音声どちらかにチェックを入れてください。", recorder.Record(output, 10, false, false));
            }
            Assert.False(File.Exists(output));
        }
    }
}
