/*
 * Base for streaming resources whose Kind is always Input.
 */
namespace Core
{
	public abstract class ReadOnlyResource : StreamingResource
	{
		protected ReadOnlyResource(string name)
			: base(name)
		{
		}

		public override Direction Kind
		{
			get { return Direction.Input; }
		}
	}
}
