/*
 * Draws a line object with the node's transform and blend color, and has no animation of its own.
 */
using Geometry;

namespace Core
{
	internal class LineView : ElementInstance
	{
		private LineObject line;
		private SceneNode node;

		public override Element Element { get { return this.line; } }

		public override Vector2 GetSize()
		{
			// The reported size is the line's Position.
			return this.line.Position;
		}

		internal LineView(SceneNode node, LineObject line)
		{
			this.node = node;
			this.line = line;
			this.node.Slots.ClearExtraSlots();
		}

		internal override void Update()
		{
			this.line.DrawShape(this.node.ElementId, this.node.Transform, this.node.Slots.Blend);
		}

		internal override void Animate(float moveTime)
		{
		}
	}
}
