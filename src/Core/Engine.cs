namespace Core
{
	using Geometry;

	/// <summary>
	/// The input state the scripts and the hit test ask for. A recording has no mouse and no keys:
	/// the cursor stays far outside every node and no channel is on.
	/// </summary>
	public class Engine
	{
		private static readonly Vector2 NoCursor = new Vector2(-1e6f, -1e6f);
		private static readonly Engine current = new Engine();

		public static Engine Current { get { return current; } }

		public Vector2 Cursor { get { return NoCursor; } }

		public bool IsActive { get { return false; } }

		/// <summary>
		/// The cursor hit is applied once per frame; with no cursor there is nothing to clear.
		/// </summary>
		public void ClearCursor()
		{
		}

		public bool HasChannel(ChannelFlags channels)
		{
			return false;
		}

		public bool IsChannelReady(ChannelFlags channels)
		{
			return false;
		}
	}
}
