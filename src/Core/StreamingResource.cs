using Geometry;
using System;

namespace Core
{
	/// <summary>
	/// A named resource that loads asynchronously through the engine. Its state moves from Unloaded
	/// to Loading to Loaded to Ready or Failed.
	/// </summary>
	public abstract class StreamingResource : IDisposable
	{
		private IBlob mBlob;
		private string mName;
		private StateKind mState;
		private bool mKeepAlive;
		private Project mProject;

		public abstract Direction Kind
		{
			get;
		}

		public abstract ResultKind Parse(byte[] data);

		public abstract void Dispose();

		protected StreamingResource(string name)
		{
			Name = name;
			State = StateKind.Unloaded;
		}

		public string Name
		{
			get { return mName; }
			private set { mName = value; }
		}

		public StateKind State
		{
			get { return mState; }
			protected set { mState = value; }
		}

		public bool KeepAlive
		{
			get { return mKeepAlive; }
			set { mKeepAlive = value; }
		}

		public bool IsReady
		{
			get { return State == StateKind.Ready; }
		}

		public virtual void Load(Project project)
		{
			if (IsReady) return;

			// Only a resource not yet loaded, or one that failed, is requested again.
			if (State != StateKind.Unloaded && State != StateKind.Failed) return;

			IAudioEngine engine = SessionController.Instance.Factory;
			mBlob = engine.OpenBlob(project, Name);
			State = StateKind.Loading;
		}

		/// <summary>
		/// Remembers the project this resource belongs to, for the loads that name none.
		/// </summary>
		public void Attach(Project project)
		{
			mProject = project;
		}

		/// <summary>
		/// Starts the load if needed and pumps it once, so repeated calls bring it to Ready or
		/// Failed.
		/// </summary>
		public void EnsureLoaded()
		{
			Load(mProject);
			Update();
		}

		public virtual void Update()
		{
			switch (State)
			{
			case StateKind.Loading:
				// The blob is polled each update. Parsing starts on the next Update after the data
				// arrives.
				mBlob.Release();
				if (!mBlob.IsLoaded) return;
				State = StateKind.Loaded;
				return;
			case StateKind.Loaded:
				break;
			default:
				return;
			}

			// A Pending result leaves the state Loaded, so the same blob is parsed again on the
			// next Update; data handed to ApplyData has no blob and is not passed again.
			switch (Parse(mBlob == null ? null : mBlob.Data))
			{
			case ResultKind.Success:
				FinishLoading(StateKind.Ready);
				break;
			case ResultKind.Failed:
				FinishLoading(StateKind.Failed);
				break;
			}
		}

		internal virtual void Unload()
		{
			if (mBlob != null)
			{
				mBlob.Reset();
				mBlob = null;
			}

			if (IsReady)
			{
				// Dispose runs only for Ready resources. Failed ones never had their parsed data
				// built.
				Dispose();
			}

			State = StateKind.Unloaded;
		}

		public void ApplyData(byte[] data)
		{
			// This bypasses the blob: the caller supplies the bytes and the engine is not asked.
			if (IsReady) return;

			switch (Parse(data))
			{
			case ResultKind.Success:
				State = StateKind.Ready;
				break;
			case ResultKind.Failed:
				State = StateKind.Failed;
				break;
			case ResultKind.Pending:
				State = StateKind.Loaded;
				break;
			}
		}

		private void FinishLoading(StateKind state)
		{
			if (mBlob != null) mBlob.Reset();
			mBlob = null;
			State = state;
		}
	}
}
