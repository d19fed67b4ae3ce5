/*
 * Drives the recording dialog from a test the way a user would, all on the test's own thread. The
 * constructor shows the dialog and starts a 20 ms timer that closes every message box and stores
 * its text in Messages. Record fills in the settings and clicks the create button. It then pumps
 * window messages until a new text arrives, and that text is its return value. Dispose stops the
 * timer and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Graphics;
using Rendering;

namespace PraToAvi.Tests
{
    /// <summary>
    /// Drives the dialog as a user does: it is shown, its boxes are filled and its buttons
    /// clicked. Message boxes are answered with OK and their texts kept.
    /// </summary>
    internal class Recorder : IDisposable
    {
        public readonly AviSettingsDialog Dialog;
        public readonly List<string> Messages = new List<string>();
        private readonly System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 20 };

        public Recorder(string project)
        {
            // With this context installed, work posted back to the UI thread runs when Record or
            // Dispose pumps messages with DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Dialog = new AviSettingsDialog(new D3DRenderer(new PictureBox()));
            Program.MainForm = Dialog;
            Dialog.Show();
            // Timer ticks are handled inside any message loop, including the one a modal message
            // box runs, so an open box still gets closed.
            answer.Tick += delegate { AnswerMessageBoxes(); };
            answer.Start();
            Box("tbFilePath").Text = project;
        }

        public TextBox Box(string name) { return LoadTests.Find<TextBox>(Dialog, name); }
        public T Get<T>(string name) where T : Control { return LoadTests.Find<T>(Dialog, name); }
        /// <summary>
        /// Only the dialog's direct children are searched, and Single throws unless exactly one
        /// button has that text.
        /// </summary>
        public Button Button(string text) { return Dialog.Controls.OfType<Button>().Single(b => b.Text == text); }

        private void AnswerMessageBoxes()
        {
            // The open forms are copied first because closing one changes Application.OpenForms
            // during the loop. Only forms with a non-public instance field named msgbox_text count
            // as message boxes; others, such as the dialog, are skipped.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text == null) continue;
                Messages.Add((string)text.GetValue(form));
                form.DialogResult = DialogResult.OK;
                form.Close();
            }
        }

        /// <summary>Sets the output, rate, frame count and boxes, clicks 動画作成 and waits for a message.</summary>
        public string Record(string output, int frames, bool video = true, bool audio = true, int rate = 25, Action<Recorder> during = null)
        {
            Box("tbOutPath").Text = output;
            // NumericUpDown throws if the value lies outside its Minimum and Maximum.
            Get<NumericUpDown>("nudFrameRate").Value = rate;
            Get<NumericUpDown>("nudRecFrame").Value = frames;
            Get<CheckBox>("cbVideo").Checked = video;
            Get<CheckBox>("cbAudio").Checked = audio;
            // Only a text added after this count answers this click, and the result is null if
            // none arrives within 60 seconds.
            int seen = Messages.Count;
            Button("動画作成").PerformClick();
            Stopwatch clock = Stopwatch.StartNew();
            while (Messages.Count == seen && clock.Elapsed.TotalSeconds < 60)
            {
                Application.DoEvents();
                if (during != null) during(this);
                Thread.Sleep(5);
            }
            return Messages.Count > seen ? Messages[seen] : null;
        }

        public void Dispose()
        {
            answer.Stop();
            Dialog.Close();
            Application.DoEvents();
        }
    }
}
