/*
 * Starts the program: it sets Windows Forms visual styles, creates a D3DRenderer on a PictureBox
 * that is not placed on any form here, shows AviSettingsDialog modally, and disposes the renderer
 * once the dialog closes.
 */
namespace Graphics
{
    using Rendering;
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        /// <summary>
        /// A static reference that lets other code reach the running dialog.
        /// </summary>
        public static AviSettingsDialog MainForm;

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PictureBox surface = new PictureBox();
            D3DRenderer renderer = new D3DRenderer(surface);
            MainForm = new AviSettingsDialog(renderer);
            MainForm.ShowDialog();
            // ShowDialog blocks until the dialog closes, so the renderer is disposed only after
            // that.
            renderer.Dispose();
        }
    }
}
