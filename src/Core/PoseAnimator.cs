/*
 * Draws a control object that a pattern index can swap out, laid out as a grid of tiles with
 * optional mirrored copies. The constructor registers four slot values that animation writes and
 * this class reads. Animate chooses the active drawer, sets the offset transform and works out the
 * mirror spacing. Update then draws either one tile directly or the whole grid inside
 * MatrixPool.Scoped, where PoseRenderState builds the mirror transforms and walks rows and
 * columns.
 */
using System;

using Geometry;

namespace Core
{
	internal class PoseAnimator : ElementInstance
	{
		private ControlObject baseObject;
		private SceneNode node;
		private ControlObject overrideObject;
		private ITransform offsetTransform;
		private CounterValue patternIndex;
		private DataNode patternData;
		private FlagAndIntValue tiling;
		private PointState offset;

		public override Element Element { get { return this.baseObject; } }
		/// <summary>
		/// After a pattern event the override is drawn in place of the base object, until Refresh
		/// clears it.
		/// </summary>
		private ControlObject Drawer
		{
			get
			{
				if (this.overrideObject != null)		return this.overrideObject;
				return this.baseObject;
			}
		}

		public override Vector2 GetSize()
		{
			return this.Drawer.Start;
		}

		private ITransform[] tileTransforms = new ITransform[4];
		private Vector2 tileSpacing = Vector2.Zero;
		internal PoseAnimator(SceneNode node, ControlObject baseObject)
		{
			this.node = node;
			this.baseObject = baseObject;

			this.offsetTransform = SessionController.Instance.Factory.GetTransform();

			this.patternIndex = (CounterValue)NodeFactory.Instance.Create(EffectType.Pattern);
			this.patternData = (DataNode)NodeFactory.Instance.Create(EffectType.PatternData);
			this.tiling = (FlagAndIntValue)NodeFactory.Instance.Create(EffectType.Tiling);
			this.offset = (PointState)NodeFactory.Instance.Create(EffectType.Offset);

			this.node.Slots.ClearExtraSlots();
			this.node.Slots.SetSlot(EffectType.Pattern, this.patternIndex);
			this.node.Slots.SetSlot(EffectType.PatternData, this.patternData);
			this.node.Slots.SetSlot(EffectType.Tiling, this.tiling);
			this.node.Slots.SetSlot(EffectType.Offset, this.offset);
		}

		internal override void Refresh()
		{
			this.overrideObject = null;
		}

		private void DrawTiles(ITransform transform, Color32 color)
		{
			PoseRenderState state = new PoseRenderState();
			state.transform = transform;
			state.color = color;
			state.owner = this;
			state.drawer = this.Drawer;
			state.slotIndex = this.node.ElementId;

			// A 1×1 grid is drawn directly, without taking transforms from the pool.
			if (this.tiling.Order == 1 && this.tiling.Level == 1)
			{
				state.drawer.DrawLinePair(state.slotIndex, state.transform, this.offsetTransform, state.color);
				return;
			}

			MatrixPool.Instance.Scoped(state.Draw);
		}

		internal override void Update()
		{
			this.DrawTiles(this.node.Transform, this.node.Slots.Blend);
		}

		internal override void Animate(float moveTime)
		{
			// The constructor always registers the Pattern slot, so the trigger is expected to be
			// present here.
			Sequencer trigger = this.node.Slots.GetSlot(EffectType.Pattern);
			if (trigger.EventFired)
			{
				int index = this.patternIndex.Value;
				// -1 returns to the base object. An entry that is not a ControlObject gives null
				// through the as cast, which also falls back to the base object.
				this.overrideObject = index == -1
					? null
					: this.baseObject.Context.Sequencer.Get(index) as ControlObject;
			}

			this.offsetTransform.Offset(this.offset.Point);

			TextureBase texture = this.Drawer.Target;
			if (texture == null)
			{
				this.tileSpacing = Vector2.Zero;
				return;
			}

			// With Start (32,16), texture size (64,64) and End (0.1,0.2), start becomes (0.5,0.25)
			// and the spacing becomes (0.2,0.4)+(0.5,0.25) = (0.7,0.65).
			Vector2 start = this.Drawer.Start;
			start.Divide(new Vector2(texture.Size));
			this.tileSpacing = this.Drawer.End;
			this.tileSpacing.Scale(2f);
			this.tileSpacing.Add(start);
		}

		private sealed class PoseRenderState
		{
			public ControlObject drawer;
			public int slotIndex;
			public PoseAnimator owner;
			public ITransform transform;
			public Color32 color;

			public void Draw(IDrawable pool)
			{
				// The tile step always comes from the base object's Start, even while an override
				// is drawn.
				Vector2 step = owner.baseObject.Start;
				ITransform cell = pool.GetTransform();
				pool.GetTransform();

				// Order gives the rows and Level the columns, and a negative value reverses the
				// step: Level -3 gives three columns stepping by -Start.X.
				int rows = Math.Abs(owner.tiling.Order);
				int columns = Math.Abs(owner.tiling.Level);
				float stepX = owner.tiling.Level >= 0 ? step.X : -step.X;
				float stepY = owner.tiling.Order >= 0 ? step.Y : -step.Y;
				int mirrorX = 0;
				int mirrorY = 0;

				// Slot 0 holds the plain offset, 1 is mirrored in X, 2 in Y, and 3 in both. Each
				// mirrored slot is only built when its flag is set.
				owner.tileTransforms[0] = owner.offsetTransform;
				owner.tileTransforms[1] = pool.GetTransform();
				owner.tileTransforms[2] = pool.GetTransform();
				owner.tileTransforms[3] = pool.GetTransform();
				ITransform shift = pool.GetTransform();

				// Setting mirrorX to 1 lets the column bit reach slot 1, and leaving it at 0 keeps
				// every column on slot 0.
				if (owner.tiling.IsEnabled)
				{
					mirrorX = 1;
					owner.tileTransforms[1].Scale(-1f, 1f);
					shift.Offset(owner.tileSpacing.X, 0f);
					owner.tileTransforms[1].Multiply(shift);
					owner.tileTransforms[1].Multiply(owner.offsetTransform);
				}
				if (owner.tiling.IsVisible)
				{
					mirrorY = 2;
					owner.tileTransforms[2].Scale(1f, -1f);
					shift.Offset(0f, owner.tileSpacing.Y);
					owner.tileTransforms[2].Multiply(shift);
					owner.tileTransforms[2].Multiply(owner.offsetTransform);
					if (owner.tiling.IsEnabled)
					{
						owner.tileTransforms[3].Scale(-1f, -1f);
						shift.Offset(owner.tileSpacing);
						owner.tileTransforms[3].Multiply(shift);
						owner.tileTransforms[3].Multiply(owner.offsetTransform);
					}
				}

				// With both mirrors on, row 0 uses slots 0,1,0,1 and row 1 uses 2,3,2,3,
				// alternating as each XOR flips a bit.
				int rowMirror = 0;
				for (int row = 0; row < rows; row++)
				{
					int columnMirror = 0;
					for (int column = 0; column < columns; column++)
					{
						// The same cell transform is reused for every tile: it is translated by
						// the tile's grid position, then combined with the node transform.
						cell.Translate(column * stepX, row * stepY);
						cell.Multiply(transform);
						drawer.DrawLinePair(slotIndex, cell, owner.tileTransforms[rowMirror | columnMirror], color);
						columnMirror ^= mirrorX;
					}
					rowMirror ^= mirrorY;
				}
			}
		}
	}
}
