/*
 * Gathers the parts of one loaded project and manages its playback state. Load checks two header
 * ints, then reads the parts in a fixed order. Clone builds a copy that shares most parts with the
 * original but gets its own timeline tree and automation scope. Indices queued by name or number
 * go to the timeline when Seek flushes them, before the timeline moves.
 */
using System.Collections.Generic;

namespace Core
{
	public class Project
	{
		private bool mIsClone;
		private Project mParent;
		private string mName;
		private StringMapSettings mHeader;
		private CaptureSettings mSong;
		private ObjectList mSequencer;
		private NamedPageStore mInstruments;
		private ResourceCache mEffects;
		private SceneLayer mTimeline;
		private ByNameList mMixer;
		private VariableScope mAutomation;

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public StringMapSettings Header
		{
			get { return mHeader; }
			private set { mHeader = value; }
		}

		public CaptureSettings Song
		{
			get { return mSong; }
			private set { mSong = value; }
		}

		public ObjectList Sequencer
		{
			get { return mSequencer; }
			private set { mSequencer = value; }
		}

		public NamedPageStore Instruments
		{
			get { return mInstruments; }
			private set { mInstruments = value; }
		}

		public ResourceCache Effects
		{
			get { return mEffects; }
			private set { mEffects = value; }
		}

		public SceneLayer Timeline
		{
			get { return mTimeline; }
			private set { mTimeline = value; }
		}

		public ByNameList Mixer
		{
			get { return mMixer; }
			private set { mMixer = value; }
		}

		public VariableScope Automation
		{
			get { return mAutomation; }
			private set { mAutomation = value; }
		}

		public bool IsQueued(int index)
		{
			return mQueue.Contains(index);
		}

		public void Queue(int index)
		{
			// -1 is ignored, and an index already queued is not added twice, so each flush selects
			// it once.
			if (-1 == index) return;

			if (!mQueue.Contains(index))
			{
				mQueue.Add(index);
			}
		}

		public void Queue(string name)
		{
			Queue(Instruments.IndexOfName(name));
		}

		internal void FlushQueue()
		{
			foreach (int index in mQueue)
			{
				Timeline.SelectClip(index);
			}
			mQueue.Clear();
		}

		public Project Parent
		{
			get { return mParent; }
			set
			{
				mParent = value;
				// A project with a parent takes the parent's Header object, and clearing the
				// parent clears Header.
				Header = mParent != null ? mParent.Header : null;
			}
		}

		private List<int> mQueue = new List<int>();

		public Project(string name)
		{
			mIsClone = false;
			Header = null;
			Name = name;
			Song = new CaptureSettings();
			Timeline = new SceneLayer(this);
			Sequencer = new ObjectList(this);
			Instruments = new NamedPageStore();
			Effects = new ResourceCache();
			Mixer = new ByNameList();
			Automation = new VariableScope();
		}

		// Shares the data that can be shared and makes only the playback state anew.
		private Project(Project other)
		{
			mIsClone = true;
			Name = other.Name;
			Timeline = new SceneLayer(this);
			if (other.Timeline.RootNode != null)
			{
				// The clone gets its own copy of the node tree, built for this project, and
				// registers it with its new layer.
				Timeline.RootNode = other.Timeline.RootNode.CloneTree(null, this);
				Timeline.RegisterNodes();
			}
			Song = other.Song;
			Sequencer = other.Sequencer;
			Instruments = other.Instruments;
			Effects = other.Effects;
			Header = other.Header;
			Mixer = other.Mixer;
			Automation = other.Automation.Clone();
		}

		public void Reset()
		{
			mQueue.Clear();
			Timeline.Reset();
			Automation.ClearVariables();
			// A clone clears only its own queue, timeline and automation. The parts it shares with
			// the original are left for the original to reset.
			if (!mIsClone)
			{
				Song.ResetDefaults();
				Sequencer.Clear();
				Instruments.Reset();
				Effects.ReleaseAll();
				Mixer.Clear();
			}
			Name = string.Empty;
		}

		public Project Clone()
		{
			return new Project(this);
		}

		public void Seek(float time)
		{
			FlushQueue();
			Timeline.Shift(time);
		}

		public void Load(IValueReader reader)
		{
			// A wrong magic number or version stamp ends the load silently and leaves the project
			// as it was.
			if (reader.ReadInt() != FileFormat.HeaderMagic) return;
			if (reader.ReadInt() != FileFormat.VersionStamp) return;

			Automation.Load(reader);
			Song.ReadFrom(reader);
			// Header entries are in the data only when the song settings just read say Enabled;
			// otherwise the next part starts at once.
			if (Song.Enabled)
			{
				Header = new StringMapSettings();
				Header.ReadEntries(reader);
			}
			Effects.Deserialize(reader, this);
			Sequencer.LoadObjects(reader);
			Instruments.ReadFrom(reader);
			Timeline.Initialize(reader, this);
		}
	}
}
