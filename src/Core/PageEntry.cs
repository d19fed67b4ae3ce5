/*
 * Holds the name of one page kept in a named page store.
 */
namespace Core
{
	public class PageEntry
	{
		internal PageEntry(string name)
		{
			Name = name;
		}

		public string Name
		{
			get;
			set;
		}
	}
}
