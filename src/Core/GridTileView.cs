/*
 * Queues a grid tile for drawing each Update, using the node's transform, blend color, anchor
 * point and an offset that this view owns.
 */
using Geometry;

namespace Core
{
	internal class GridTileView : ElementInstance
	{
		private GridTile tile;
		private SceneNode node;
		private PointState offset;

		public override Element Element { get { return this.tile; } }

		public override Vector2 GetSize()
		{
			return this.tile.Size;
		}

		internal GridTileView(SceneNode node, GridTile tile)
		{
			// The offset is registered as the node's Offset slot, so values written into that slot
			// are the ones Update reads.
			this.offset = (PointState)NodeFactory.Instance.Create(EffectType.Offset);
			this.node = node;
			this.tile = tile;
			this.node.Slots.ClearExtraSlots();
			this.node.Slots.SetSlot(EffectType.Offset, this.offset);
		}

		internal override void Update()
		{
			this.tile.QueueRender(this.node.ElementId, this.node.Transform, this.node.Slots.Blend, this.node.Slots.AnchorX.Point, this.offset.Point);
		}

		internal override void Animate(float moveTime)
		{
		}
	}
}
