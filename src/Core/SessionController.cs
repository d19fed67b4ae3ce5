/*
 * Coordinates the active project and the loading of the next one. OpenSource starts a source, and
 * Update pumps it until it is ready. The ready source then replaces the current project, which is
 * reset first. Until then, Update seeks the current project by the elapsed time. The constructor
 * registers the newest controller as Instance, which StreamingResource.Load uses to reach Factory.
 */
using Geometry;

namespace Core
{
	public sealed class SessionController
	{
		private ComponentInstance mPending;
		private static SessionController mInstance;
		private IAudioEngine mFactory;
		private ITransform mRenderer;
		private Project mCurrentProject;
		private bool mAutoPlay;
		private IChannelState mScheduler;
		private IBufferSettings mClock;
		private IStateStore mInput;
		private ILogger mObserver;

		public static SessionController Instance
		{
			get { return mInstance; }
			private set { mInstance = value; }
		}

		public IAudioEngine Factory
		{
			get { return mFactory; }
			private set { mFactory = value; }
		}

		public ITransform Renderer
		{
			get { return mRenderer; }
			private set { mRenderer = value; }
		}

		public Project CurrentProject
		{
			get { return mCurrentProject; }
			private set { mCurrentProject = value; }
		}

		public bool AutoPlay
		{
			get { return mAutoPlay; }
			set { mAutoPlay = value; }
		}

		public IChannelState Scheduler
		{
			get { return mScheduler; }
			private set { mScheduler = value; }
		}

		public IBufferSettings Clock
		{
			get { return mClock; }
			private set { mClock = value; }
		}

		public event Consumer<Project> ProjectLoaded;

		public IStateStore Input
		{
			get { return mInput; }
			set { mInput = value; }
		}

		public ILogger Observer
		{
			get { return mObserver; }
			set { mObserver = value; }
		}

		public bool IsSourceOpen
		{
			get { return mPending != null; }
		}

		public void CloseSource()
		{
			if (mPending == null) return;

			mPending.Unload();
			mPending.Dispose();
			mPending = null;
		}

		public Color32 CurrentColor
		{
			get
			{
				// With no source loading, the color comes from the current project, or the
				// fallback when there is none. While a source is still loading the fallback is
				// used, and once it is ready its own song color is shown.
				if (mPending == null) return CurrentProject == null ? mDefaultColor : CurrentProject.Song.BackColor;
				if (!mPending.IsReady) return mDefaultColor;
				return mPending.Model.Song.BackColor;
			}
		}

		public void OpenSource(string path, string startName)
		{
			if (mPending != null)
			{
				mPending.Dispose();
			}

			mPending = new ComponentInstance(path);
			mPendingName = startName;
			// The start name is kept until the source is ready, when Update queues it on the new
			// project.
			mPending.Load(null);
		}

		public void StartPlayback()
		{
			if (CurrentProject == null) return;

			SceneLayer layer = CurrentProject.Timeline;
			if (layer == null) return;

			layer.HitTest(Engine.Current.Cursor, true);
			Engine.Current.ClearCursor();
			layer.UpdateAll();
		}

		public void Update(float elapsed)
		{
			if (mPending != null)
			{
				mPending.Update();
				if (mPending.IsReady)
				{
					// Once loaded, the source replaces the current project.
					if (CurrentProject != null)
					{
						CurrentProject.Reset();
					}

					CurrentProject = mPending.TakeModel();
					CurrentProject.Queue(mPendingName);
					mPending.Dispose();
					mPending = null;

					if (ProjectLoaded != null)
					{
						ProjectLoaded(CurrentProject);
					}

					// The frame that swaps projects returns after advancing the new timeline, so
					// no seek with this elapsed time happens on it.
					CurrentProject.Timeline.Advance();
					return;
				}
			}

			if (CurrentProject != null)
			{
				CurrentProject.Seek(elapsed);
			}
		}

		public void Stop()
		{
			if (CurrentProject == null) return;

			CurrentProject.Timeline.ApplyDefaultStyle();
		}

		public void ResetProject()
		{
			if (CurrentProject == null) return;

			CurrentProject.Reset();
		}

		private string mPendingName = string.Empty;

		public SessionController(IAudioEngine factory, IChannelState scheduler, IBufferSettings clock)
		{
			// Each construction replaces the static Instance, so the last controller built is the
			// one others see.
			Instance = this;
			Input = null;
			Observer = null;
			Factory = factory;
			Renderer = Factory.GetTransform();
			Renderer.LoadIdentity();
			Scheduler = scheduler;
			Clock = clock;
		}

		private static Color32 mDefaultColor = new Color32(0, 0, 0, 255);
	}
}
