/*
 * Tests that load a project through the settings dialog, through a component instance and from a
 * file that is not a project. WriteProject puts a 4x4 PNG, a short silent WAV and a .pra with two
 * elements and two animations into a folder. The other test classes reuse it as their shared
 * fixture. Find picks a dialog control by name, searching nested controls too.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Core;
using Graphics;
using Rendering;
using Xunit;

namespace PraToAvi.Tests
{
    public class LoadTests
    {
        /// <summary>A sprite (a PNG texture) and a sound (a WAV), two animations.</summary>
        internal static string WriteProject(string folder)
        {
            Directory.CreateDirectory(folder);
            using (Bitmap bitmap = new Bitmap(4, 4)) bitmap.Save(Path.Combine(folder, "sprite.png"), ImageFormat.Png);
            // 441 samples at 44100 Hz is 10 ms of mono silence.
            File.WriteAllBytes(Path.Combine(folder, "beep.wav"), Wav.Pcm16(44100, 1, new short[441]));
            // 64x48 pixels and 40 ms frames; the two instruments follow, with ids 1 and 2.
            PraWriter w = new PraWriter().Start(64, 48, 40);
            w.I16(2).Texture(1, "sprite.png").Sound(2, "beep.wav");
            w.I16(2);
            w.E(BufferKind.Control).I16(0).Vec(4, 4).Vec(0, 0).I16(1).Rgba(255, 255, 255, 255);
            w.E(BufferKind.Symbol).I16(1).I16(2).F32(0).F32(-1);
            // One animation name is Japanese, so the listing test also checks that a non-ASCII
            // Unicode name comes back unchanged.
            w.I16(2).I16(0).Str("walk").I16(1).Str("ラン");
            w.Node(0, -1).I16(0);
            w.I16(2);
            w.Node(1, 0).I16(0).I16(0);
            w.Node(2, 1).I16(0).I16(0);
            string path = Path.Combine(folder, "two.pra");
            File.WriteAllBytes(path, w.Bytes);
            return path;
        }

        internal static T Find<T>(Control dialog, string name) where T : Control
        {
            // Single throws if no control, or more than one control, has the name, so each lookup
            // has to match exactly once.
            return (T)dialog.Controls.Find(name, true).Single();
        }

        [Fact]
        public void PastingAPathListsTheProjectsAnimationsAndAMissingFileClearsTheBox()
        {
            string path = WriteProject(Path.Combine(Path.GetTempPath(), "pra-load"));
            using (AviSettingsDialog dialog = new AviSettingsDialog(new D3DRenderer(new PictureBox())))
            {
                Find<TextBox>(dialog, "tbFilePath").Text = path;

                ComboBox animations = Find<ComboBox>(dialog, "cbSelectAnim");
                Assert.Equal(new[] { "walk", "ラン" }, animations.Items.Cast<string>());
                Assert.Equal(0, animations.SelectedIndex);
                // Until an output file is chosen, the title shows the project's file name and
                // "???" for the AVI.
                Assert.Equal("two.pra->???.avi", dialog.Text);

                TextBox pathBox = Find<TextBox>(dialog, "tbFilePath");
                // Pointing the box at a file that does not exist is expected to empty both the box
                // and the animation list.
                pathBox.Text = path + ".missing";
                Assert.Equal("", pathBox.Text);
                Assert.Empty(animations.Items);
            }
        }

        [Fact]
        public void ProjectBytesHandedInWhileTheirTextureLoadsBecomeReady()
        {
            string path = WriteProject(Path.Combine(Path.GetTempPath(), "pra-load"));
            PlaybackTests.EnsureSession();
            // The project names its texture and sound relative to its own folder, and the test
            // makes that folder the current directory before loading.
            Environment.CurrentDirectory = Path.GetDirectoryName(path);
            ComponentInstance source = new ComponentInstance(path);
            source.ApplyData(File.ReadAllBytes(path));
            Assert.Equal(StateKind.Loaded, source.State);
            // Polls up to 1000 times with 1 ms sleeps, so the test gives the texture at least
            // about a second before it fails.
            for (int i = 0; i < 1000 && !source.IsReady; i++)
            {
                source.Update();
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(source.IsReady);
            // The two instruments are the texture and the sound that WriteProject declared.
            Assert.Equal(2, source.Model.Instruments.Count);
        }

        [Fact]
        public void AFileThatIsNotAProjectIsAFailedLoad()
        {
            string path = Path.Combine(Path.GetTempPath(), "pra-load", "notes.pra");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "hello, not a project");
            using (Recorder recorder = new Recorder(path))
            {
                // Exactly one message is expected: the load-failure notice.
                Assert.Equal(new[] { "ファイルのロードに失敗しました。" }, recorder.Messages);
                Assert.Equal("", recorder.Box("tbFilePath").Text);
                Assert.Empty(recorder.Get<ComboBox>("cbSelectAnim").Items);
                // A failed load leaves the dialog open with an empty path box and list.
                Assert.True(recorder.Dialog.Visible);
            }
        }
    }
}
