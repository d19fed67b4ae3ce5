/*
 * Keeps named pages in a keyed store, one key per name, with CurrentIndex recording the key last
 * looked up or assigned and -1 meaning none.
 */
namespace Core
{
	public class NamedPageStore : KeyedStore<PageEntry>
	{
		public NamedPageStore()
		{
			CurrentIndex = -1;
		}

		public int CurrentIndex
		{
			get;
			set;
		}

		public void Reset()
		{
			base.Clear();
			CurrentIndex = -1;
		}

		public int AcquireIndex(string name)
		{
			AssignIndex(name, NextFreeKey());

			return CurrentIndex;
		}

		/// <summary>
		/// An existing name keeps its key and the slot is ignored, so among duplicate names the
		/// first slot wins.
		/// </summary>
		public void AssignIndex(string name, int slot)
		{
			CurrentIndex = IndexOfName(name);
			if(CurrentIndex == -1)
			{
				CurrentIndex = slot;

				base.SetAt(slot, new PageEntry(name));
			}
		}

		/// <summary>
		/// AllMatch visits keys in ascending order, so its first visit gives the smallest key.
		/// </summary>
		public int FirstKey()
		{
			int found = -1;

			AllMatch((idx, entry) =>
			{
				found = idx;
				return false;
			});

			return found;
		}

		public int IndexOfName(string name)
		{
			int found = -1;

			AllMatch((idx, entry) =>
			{
				if(entry.Name == name)
				{
					found = idx;
					return false;
				}
				return true;
			});

			return found;
		}

		internal void ReadFrom(IValueReader reader)
		{
			Reset();

			// The stream holds a short count followed by pairs of key and name.
			var count = reader.ReadShort();

			FileFormat.Trace("AnimCount", count);

			for(int i = 0; i < count; i++)
			{
				var idx  = reader.ReadShort();
				var name = reader.ReadString();
				this.AssignIndex(name, idx);

			}
		}

	}
}
