/*
 * Holds the playback state that GroupView advances: frame, page, time per frame, pending delay and
 * accumulated time. Setting Project copies the song's frame duration.
 */
namespace Core
{
	internal class Target
	{
		private Project project;
		private int frame;
		private int page;
		private float frameDuration;
		private float delay;
		private float elapsed;

		internal int Frame
		{
			get { return this.frame; }
			set { this.frame = value; }
		}
		internal int Page
		{
			get { return this.page; }
			set { this.page = value; }
		}
		internal float FrameDuration
		{
			get { return this.frameDuration; }
			set { this.frameDuration = value; }
		}
		internal float Delay
		{
			get { return this.delay; }
			set { this.delay = value; }
		}
		internal float Elapsed
		{
			get { return this.elapsed; }
			set { this.elapsed = value; }
		}
		internal Project Project
		{
			get { return this.project; }
			set
			{
				this.project = value;
				// Assigning null leaves FrameDuration unchanged, while Reset sets it to 0 when
				// there is no project.
				if (this.project != null)
				{
					this.FrameDuration = this.project.Song.FrameDuration;
				}
			}
		}

		internal void Reset()
		{
			this.Frame = 0;
			if (this.project != null)
			{
				this.FrameDuration = this.project.Song.FrameDuration;
			}
			else
			{
				this.FrameDuration = 0f;
			}
			this.Delay = 0f;
			this.Elapsed = 0f;
		}

		/// <summary>
		/// Rewind only returns to frame 0 and keeps the duration, delay and elapsed time.
		/// </summary>
		internal void Rewind()
		{
			this.Frame = 0;
		}

		public Target()
		{
			this.Reset();
		}
	}
}
