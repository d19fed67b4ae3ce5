/*
 * Plays one sound on a channel taken from the main form's mixer. The constructor opens the
 * resource by name, Play starts it with or without a length, and Reset stops it.
 */
using System;
using Core;
using Graphics;
using Geometry;

namespace Rendering {
    public class TimelineController : IAudioCursor, IDisposable {
        private AudioPlayer player;              // Sound buffer.
        private bool paused;
		
		public bool IsPaused {get {return(paused);} private set {paused = value;}}
        /// <summary>
        /// True once the player no longer plays.
        /// </summary>
        public bool IsFinished {
			get {
				return( !player.IsPlaying);
			}
		}

        
        public TimelineController(ReadOnlyResource sound) {
            player = Program.MainForm.Mixer.AddChannel();
            player.Open(sound.Name);
        }

        
        public void SetPan(int pan) {
            // Pan and volume arrive as thousandths, so 1000 sets 1.0 and -500 sets -0.5.
            player.Pan = 0.001f * pan;
        }
        
        public void SetVolume(int volume) {
            player.Volume = 0.001f * volume;
        }

        
        public void Play(int index, float start, bool looping) {
            // The start offset and looping flag pass straight to the player.
            player.Start(start, looping);
        }
        public void Play(int index, float start, float length, bool looping) {
            player.Start(start, length, looping);
        }
        
        public void Reset() {
            // Reset only stops playback; Dispose also closes the player.
            player.Stop();
        }
        
        /// <summary>
        /// Rendering does nothing; disposal stops the player and closes its file.
        /// </summary>
        public void Render(ITransform transform, int volume, int pan) {
        }
        
        public void Dispose() {
            player.Stop();
            player.Close();
        }
    }
}
