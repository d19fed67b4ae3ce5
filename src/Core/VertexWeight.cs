using Geometry;

namespace Core
{
	/// <summary>
	/// A mesh vertex with its rest position and one weight byte per bone.
	/// </summary>
	public class VertexWeight
	{
		private byte[] levels;
		private Vector2 pos;
		private Vector2 scheduledPos;
		public byte[] Effect
		{
			get { return this.levels; }
			internal set { this.levels = value; }
		}
		public Vector2 Pos
		{
			get { return this.pos; }
			set { this.pos = value; }
		}
		public Vector2 ScheduledPos
		{
			get { return this.scheduledPos; }
			set { this.scheduledPos = value; }
		}

		public VertexWeight(Vector2 pos, Vector2 scheduledPos, byte[] data)
		{
			this.Pos = pos;
			this.ScheduledPos = scheduledPos;
			this.Effect = data;
		}

		/// <summary>
		/// The weight array is shared with the copy, not cloned.
		/// </summary>
		public VertexWeight Duplicate()
		{
			return new VertexWeight(this.Pos, this.ScheduledPos, this.Effect);
		}
	}
}
