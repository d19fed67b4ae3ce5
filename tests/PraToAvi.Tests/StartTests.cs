/*
 * Shows the dialog over a renderer that draws to a fresh PictureBox, checks its title and its
 * input group box, then clicks the end button and checks that the dialog closes.
 */
using System.Linq;
using System.Windows.Forms;
using Graphics;
using Rendering;
using Xunit;

namespace PraToAvi.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheDialogOpensAndTheEndButtonClosesIt()
        {
            PictureBox surface = new PictureBox();
            D3DRenderer renderer = new D3DRenderer(surface);
            Program.MainForm = new AviSettingsDialog(renderer);
            AviSettingsDialog dialog = Program.MainForm;
            dialog.Show();
            // DoEvents lets the pending show message be processed before the asserts.
            Application.DoEvents();

            Assert.Equal("PraToAvi", dialog.Text);
            Assert.Contains(dialog.Controls.OfType<GroupBox>(), g => g.Text == "入力設定");
            bool closed = false;
            dialog.FormClosed += delegate { closed = true; };
            Button end = dialog.Controls.OfType<Button>().Single(b => b.Text == "終了");
            end.PerformClick();
            // The close is handled only once messages are pumped here, so FormClosed has fired by
            // the next assert.
            Application.DoEvents();

            Assert.True(closed);
            Assert.False(dialog.Visible);
            renderer.Dispose();
        }
    }
}
