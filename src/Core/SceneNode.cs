/*
 * Implements one node of a scene tree, the per-node effect slots and transforms it owns, the
 * loading of its animation clips, and the abstract element and instance types it renders. A frame
 * calls Advance parent before child: slots are reset and ticked, movement is composed into
 * BaseTransform, and ApplyParentTransform merges the parent's slots into LocalTransform.
 * UpdateState then applies render state and updates the element instance. Hit tests and GetCorners
 * rebuild the drawn transform through ResetTransform, adding mirroring and tree extent on top of
 * LocalTransform, using pooled transforms lent by MatrixPool. Load reads a node and, recursively,
 * its children in a fixed stream order.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Core
{
	/// <summary>
	/// A node of the scene tree
	/// </summary>
	public class SceneNode
	{
		#region HitTest
		/// <summary>
		/// Tells whether the point lies inside the node's box
		/// </summary>
		/// <param name="point">The point</param>
		public bool ContainsPoint(Vector2 point)
		{
			// With no element instance there is no size to test against, so the point is never
			// inside.
			if ( Instance == null ) {
				return false;
			}

			bool result = false;
			// Scoped lends a drawable whose transforms are only used inside the callback; the
			// result leaves the delegate through the captured local.
			MatrixPool.Instance.Scoped(delegate(IDrawable drawable)
			{
				ITransform transform = drawable.GetTransform();
				ResetTransform(transform);
				// The path test runs in the space set up by ResetTransform.
				Vector2 size = Instance.GetSize();
				result = GeometryUtil.BoxContains(size, transform, point);
			});
			return result;
		}

		internal bool TestDrop(Vector2 point)
		{
			if ( Instance == null ) {
				return false;
			}

			Element element = Instance.Element;
			// Only Control elements are tested; any other kind, or a Control without a resource
			// texture, reports no hit.
			if ( element.Kind != BufferKind.Control ) {
				return false;
			}
			TextureBase grid = ((IHasResource)element).Target;
			if ( grid == null ) {
				return false;
			}
			// The node size is the size of one repeated cell; the texture is tiled across cells.
			Vector2 cell = Instance.GetSize();
			bool result = false;
			MatrixPool.Instance.Scoped(delegate(IDrawable drawable)
			{
				ITransform transform = drawable.GetTransform();
				// Works in a pooled transform copy so the node's own local transform is not
				// changed by Invert.
				transform.CopyFrom(Transform);
				transform.Invert();
				Vector2 local = transform.Transform(point);
				int column = (int)local.X / (int)cell.X;
				int row = (int)local.Y / (int)cell.Y;
				local.X = local.X - column * cell.X;
				local.Y = local.Y - row * cell.Y;
				Vector2 end = ((ControlObject)element).End;
				PointState offsetState = (PointState)Slots[EffectType.Offset];
				Vector2 offset = offsetState.Point;
				// The scroll offset is the Offset slot point plus the element's End point.
				offset.Add(end);
				// Keeping only the fractional part wraps the offset into [0, 1). Casting truncates
				// toward zero, so -0.25 stays -0.25 here and the check below turns it into 0.75.
				offset.X = offset.X - (int)offset.X;
				offset.Y = offset.Y - (int)offset.Y;
				if ( offset.X < 0f ) {
					offset.X = offset.X + 1f;
				}
				if ( offset.Y < 0f ) {
					offset.Y = offset.Y + 1f;
				}
				// Scales the fractional offset into texture pixels, e.g. 0.75 on a 64-pixel-wide
				// texture becomes 48.
				offset.Multiply(new Vector2(grid.Size));
				IntPoint pixel = new IntPoint((int)(local.X + offset.X), (int)(local.Y + offset.Y));
				FlagAndIntValue mirror = (FlagAndIntValue)Slots[EffectType.Mirror];
				if ( mirror != null ) {
					// Odd columns are flipped horizontally when IsEnabled is set, and odd rows
					// vertically when IsVisible is set, so neighbouring cells mirror each other.
					if ( mirror.IsEnabled && (column & 1) == 1 ) {
						pixel.X = (int)(offset.X + cell.X - local.X);
					}
					if ( mirror.IsVisible && (row & 1) == 1 ) {
						pixel.Y = (int)(offset.Y + cell.Y - local.Y);
					}
				}
				// Wraps the pixel back into the texture before the per-pixel hit test.
				pixel.X = pixel.X % grid.Size.X;
				pixel.Y = pixel.Y % grid.Size.Y;
				result = grid.HitTest(pixel);
			});
			return result;
		}
		#endregion

		#region Transform
		private void ApplyTransform(ITransform target, ITransform baseTransform)
		{
			// With no instance the target is left exactly as the caller passed it, without even
			// the base copy.
			if ( Instance == null ) {
				return;
			}

			// The base is copied first so every later PreMultiply stacks on top of it rather than
			// on whatever the target held.
			target.CopyFrom(baseTransform);
			MatrixPool.Instance.Scoped(delegate(IDrawable drawable)
			{
				FlagAndIntValue mirror = (FlagAndIntValue)Slots[EffectType.Mirror];
				if ( mirror != null ) {
					ITransform shift = drawable.GetTransform();
					ITransform scale = drawable.GetTransform();
					Vector2 size = Instance.GetSize();
					// A non-negative Level zeroes the X shift and a non-negative Order zeroes the
					// Y shift, so only a mirrored axis is shifted back by the size.
					if ( mirror.Level >= 0 ) {
						// Example: Level -1, Order 1, size (40, 20) gives shift (40, 0) and scale
						// (-1, 1), so x from 0 to 40 maps to 40 down to 0 while y is unchanged.
						size.X = Vector2.Zero.X;
					}
					if ( mirror.Order >= 0 ) {
						size.Y = Vector2.Zero.Y;
					}
					// The mirroring scale by Level and Order is applied first, then the shift by
					// the size.
					shift.Translate(size);
					scale.Scale((float)mirror.Level, (float)mirror.Order);
					target.PreMultiply(shift);
					target.PreMultiply(scale);
				}
				// Tree elements are shifted by their extent before any mirroring.
				if ( Instance.Element.Kind == BufferKind.Tree ) {
					TreeNode tree = (TreeNode)Instance.Element;
					ITransform extent = drawable.GetTransform();
					extent.Translate(tree.Extent);
					target.PreMultiply(extent);
				}
			});
		}

		public void ResetTransform(ITransform target)
		{
			// Hit testing and corner queries start from LocalTransform, so they reflect the state
			// left by the last Advance.
			ApplyTransform(target, Slots.LocalTransform);
		}

		public Vector2[] GetCorners()
		{
			// Callers get null rather than an empty array when the node has no instance.
			if ( Instance == null ) {
				return null;
			}

			Vector2 offset = Instance.GetSize();
			Vector2[] corners = new Vector2[cornerOffsets.Length];
			MatrixPool.Instance.Scoped(delegate(IDrawable drawable)
			{
				ITransform transform = drawable.GetTransform();
				ResetTransform(transform);
				int cornerIndex = 0;
				// The unit offsets are scaled by the size, so size (40, 20) yields local corners
				// (0,0), (40,0), (40,20), (0,20) in that order before transforming.
				Array.ForEach<Vector2>(cornerOffsets, delegate(Vector2 vecCorner)
				{
					Vector2 corner = vecCorner;
					corner.Multiply(offset);
					corners[cornerIndex] = transform.Transform(corner);
					cornerIndex++;
				}
				);
			});
			return corners;
		}
		#endregion

		#region State
		public void UpdateState(IBufferSettings settings)
		{
			// IsEnabled is false only when Merge resolved EnabledState to Disabled.
			if ( !IsEnabled ) {
				return;
			}

			if ( Instance != null ) {
				// Render state is applied before the marker outline and the instance update so
				// both draw with the new settings.
				Slots.ApplyRenderState(settings);
				MaskMode reflection = Slots.Status.Second;
				if ( reflection == MaskMode.Marker ) {
					MatrixPool.Instance.Scoped(DrawMarkerOutline);
				}
				Instance.Update();
				// Status.Second is read again after Update; Highlight clears the depth buffer once
				// the instance has drawn.
				if ( Slots.Status.Second == MaskMode.Highlight ) {
					SessionController.Instance.Factory.ClearDepth();
				}
			}
		}

		/// <summary>
		/// Only reached from UpdateState after its Instance check, so Instance is non-null here.
		/// </summary>
		private void DrawMarkerOutline(IDrawable drawable)
		{
			ITransform transform = drawable.GetTransform();
			Vector2 size = Instance.GetSize();
			ResetTransform(transform);
			SessionController.Instance.Factory.EndScene(transform, size);
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a node with the given label, parent and element index
		/// </summary>
		public SceneNode(string label,
		                           SceneNode parentNode,
		                           int index)
		{
			Mode = LayerKind.None;
			Parent = parentNode;
			ElementId = index;
			Label = label;
			// AddChild runs before Slots and Animations exist, so the parent's list holds this
			// node while it is still being built.
			if ( Parent != null )
			{
				Parent.AddChild(this);
			}
			Slots = new NodeSlots();
			Animations = new AnimationSet();
		}

		private SceneNode(SceneNode rhs,
		                           SceneNode parentNode,
		                           Project project)
		{
			Mode = LayerKind.None;
			Parent = parentNode;
			ElementId = rhs.ElementId;
			Label = rhs.Label;
			if ( Parent != null )
			{
				Parent.AddChild(this);
			}
			Slots = new NodeSlots();
			ElementInstance rhsInstance = rhs.Instance;
			// The clone gets a fresh instance created from the same element, bound to the clone.
			Instance = rhsInstance == null ? null : rhsInstance.Element.CreateInstance(this);
			Slots.CopyFrom(rhs.Slots);
			// The clone shares the same AnimationSet object with the source node.
			Animations = rhs.Animations;
			if ( rhs.Effect != null )
			{
				// The effect graph is recreated for the clone through CreateChild instead of being
				// shared.
				Effect = rhs.Effect.CreateChild(this, project);
			}
		}
		#endregion

		#region Advance
		internal bool TryAdvance(ITransform parentTransform, float delta, float time)
		{
			// Inactive or hidden nodes report false and do no work.
			if ( IsInactive )
			{
				return false;
			}
			if ( IsHidden )
			{
				return false;
			}
			// A blocked node still reports true but keeps its slots and transforms frozen.
			if ( !IsBlocked )
			{
				AdvanceSlots(parentTransform, delta, time);
			}
			return true;
		}

		internal void Advance(ITransform parentTransform, float delta, float time)
		{
			// Culling is inherited, so the parent must already have been advanced this frame; a
			// hidden ancestor hides the whole subtree.
			IsCulled = IsHidden;
			if ( Parent != null )
			{
				IsCulled |= Parent.IsCulled;
			}

			if ( IsCulled )
			{
				return;
			}

			// Resetting slots also records PreviousPoint before this frame's tick.
			Slots.Reset();

			if ( Instance != null )
			{
				Instance.Refresh();
			}

			AdvanceSlots(parentTransform, delta, time);
		}

		private void AdvanceSlots(ITransform parentTransform, float delta, float time)
		{
			// Tick reports whether any slot changed, which becomes this node's animating flag.
			IsAnimating = Slots.Tick(delta, time);
			if ( Parent == null )
			{
				// Only the root checks the Branch slot; when its event fired the branch target is
				// evaluated.
				Sequencer branch = Slots.GetSlot(EffectType.Branch);
				if ( branch.EventFired )
				{
					((BranchNode)branch.Target).Evaluate();
				}
			}
			else
			{
				// Children OR in the parent's flag, so animation anywhere above marks the whole
				// subtree as animating.
				IsAnimating |= Parent.IsAnimating;
			}

			// Runs after Tick so the merge uses this frame's BaseTransform, and before Animate so
			// the instance sees the updated local transform.
			ApplyParentTransform(parentTransform);

			if ( Instance != null )
			{
				Instance.Animate(time);
			}
		}

		internal void ApplyParentTransform(ITransform parentTransform)
		{
			SceneNode refNode = Parent;
			if ( refNode == null )
			{
				// A root given a null parent transform keeps the LocalTransform left from before.
				if ( parentTransform != null )
				{
					Slots.SetLocal(parentTransform);
					return;
				}
			}
			else
			{
				// Merge reads the parent's resolved Depth, Blend, EnabledState and transforms,
				// which is why parents advance before children.
				Slots.Merge(refNode.Slots);
			}
		}
		#endregion

		#region Tree
		public SceneNode CloneTree(SceneNode parent, Project project)
		{
			// The constructor attaches the clone to parent, so the recursive calls only need to
			// pass the clone as parent.
			SceneNode clone = new SceneNode(this, parent, project);
			foreach ( SceneNode child in childList )
			{
				child.CloneTree(clone, project);
			}
			return clone;
		}

		/// <summary>
		/// Visits the tree in pre-order and stops at the first node for which func returns false;
		/// true means every visited node passed.
		/// </summary>
		public bool AllDescendants(Projection<SceneNode, bool> func)
		{
			if ( !func(this) )
			{
				return false;
			}
			foreach ( SceneNode node in childList )
			{
				if ( !node.AllDescendants(func) )
				{
					return false;
				}
			}
			return true;
		}

		public void RemoveChild(SceneNode node)
		{
			childList.Remove(node);
			// PrevSibling and NextSibling are not changed by removing or adding a child.
			node.Parent = null;
		}

		public void AddChild(SceneNode node)
		{
			childList.Add(node);
			// Sets the back link so Parent matches the list that now holds the node.
			node.Parent = this;
		}

		public void Load(IValueReader properties,
		                                                  Project project)
		{
			// Field order in the stream: element id, label, element index, hidden flag, effect
			// flag, animations, optional effect graph, child count, then each child.
			ElementId = properties.ReadShort();
			FileFormat.Trace("ElemID", ElementId);
			// The label is stored only when the project's ShowFrame is set; otherwise nothing is
			// read and the label is empty.
			Label = project.Song.ShowFrame ? properties.ReadString() : string.Empty;
			int elementIndex = properties.ReadShort();
			Element element = project.Sequencer.Get(elementIndex);
			// An index the sequencer does not resolve leaves the node without an instance, which
			// the hit-test and state methods treat as nothing to do.
			Instance = element == null ? null : element.CreateInstance(this);
			// The two ReadBool calls consume consecutive flags. Their order, hidden first and
			// effect second, is part of the format.
			IsHidden = properties.ReadBool();
			bool hasEffect = properties.ReadBool();
			Animations.Load(properties, project);
			if ( hasEffect )
			{
				Effect = new SceneGraph(this, project);
				Effect.Deserialize(properties);
			} else {
				Effect = null;
			}
			int nodesCount = properties.ReadShort();
			FileFormat.Trace("ChildCount", nodesCount);
			for ( int i = 0;
			           i < nodesCount;
			           i++ )
			{
				// Each child is attached by its constructor with id -1, then overwritten by its
				// own Load; existing children are not cleared first.
				SceneNode node = new SceneNode(string.Empty, this, -1);
				node.Load(properties, project);
			}
		}
		#endregion

		#region Properties
		public bool IsBlocked
		{
			get { return isBlocked; }
			set { isBlocked = value; }
		}

		public bool IsInactive
		{
			get { return isInactive; }
			set { isInactive = value; }
		}

		public LayerKind Mode
		{
			get { return mode; }
			internal set { mode = value; }
		}

		public bool IsHidden
		{
			get { return isHidden; }
			set { isHidden = value; }
		}

		public bool IsCulled
		{
			get { return isCulled; }
			set { isCulled = value; }
		}

		/// <summary>
		/// The parent node
		/// </summary>
		public SceneNode Parent
		{
			get { return parent; }
			private set { parent = value; }
		}

		public int ElementId
		{
			get { return elementId; }
			private set { elementId = value; }
		}

		public string Label
		{
			get { return label; }
			set { label = value; }
		}

		public SceneNode PrevSibling
		{
			get { return prevSibling; }
			internal set { prevSibling = value; }
		}

		public SceneNode NextSibling
		{
			get { return nextSibling; }
			internal set { nextSibling = value; }
		}

		internal bool IsAnimating
		{
			get { return isAnimating; }
			private set { isAnimating = value; }
		}

		public SceneGraph Effect
		{
			get { return effect; }
			set { effect = value; }
		}

		public AnimationSet Animations
		{
			get { return animations; }
			private set { animations = value; }
		}

		public ElementInstance Instance
		{
			get { return instance; }
			set { instance = value; }
		}

		public NodeSlots Slots
		{
			get { return slots; }
			private set { slots = value; }
		}

		public ReadOnlyCollection<SceneNode> Children
		{
			// Wraps the live child list, so later adds and removes show through the returned
			// collection.
			get { return childList.AsReadOnly(); }
		}

		public ITransform Transform
		{
			// Returns the slots' LocalTransform object itself, so TestDrop copies it before
			// inverting.
			get { return Slots.LocalTransform; }
		}

		internal bool IsEnabled
		{
			get
			{
				// Any state other than Disabled, including Inherit, counts as enabled.
				if ( Slots.EnabledState == WrapMode.Disabled )
				{
					return false;
				}
				return true;
			}
		}
		#endregion

		#region Fields
		private List<SceneNode> childList = new List<SceneNode>();
		private bool isBlocked;
		private bool isInactive;
		private LayerKind mode;
		private bool isHidden;
		private bool isCulled;
		private SceneNode parent;
		private int elementId;
		private string label;
		private SceneNode prevSibling;
		private SceneNode nextSibling;
		private bool isAnimating;
		private SceneGraph effect;
		private AnimationSet animations;
		private ElementInstance instance;
		private NodeSlots slots;
		#endregion
		#region static data
		/// <summary>
		/// Corners of the unit square in order, scaled by the node size in GetCorners.
		/// </summary>
		private static readonly Vector2[] cornerOffsets = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
		#endregion
	}


	public class NodeSlots
	{
		/// <summary>
		/// Indexed by the numeric EffectType value; entries may be null when a type has no
		/// sequencer.
		/// </summary>
		private Sequencer[] slots;
		/// <summary>
		/// Reusable transform for Merge, so each merge overwrites the previous result.
		/// </summary>
		private ITransform scratch;

		internal Vector2 PreviousPoint { get; private set; }

		public WrapMode EnabledState { get; private set; }

		public ITransform BaseTransform { get; private set; }

		public ITransform ParentTransform { get; private set; }

		public ITransform LocalTransform { get; private set; }

		public Color32 Blend { get; internal set; }

		public int Depth { get; private set; }

		public IntValue Priority { get; private set; }

		public ThreePartValue Status { get; private set; }

		public ColorSetting Motion { get; private set; }

		public CurveState Metrics { get; private set; }

		public PointState AnchorX { get; private set; }

		public PointState AnchorY { get; private set; }

		public SpeedSetting Speed { get; private set; }

		public IntValue Repeat { get; private set; }

		internal void Reset()
		{
			foreach ( Sequencer slot in slots )
			{
				if ( slot != null )
				{
					slot.Reset();
				}
			}
			// PreviousPoint remembers the metrics point before slots advance, and ApplyMovement uses it
			// to derive the direction of motion.
			PreviousPoint = Metrics.Point;
		}

		internal bool Tick(float delta, float time)
		{
			// Captures the point before advancing so ApplyMovement can compare old and new
			// positions.
			PreviousPoint = Metrics.Point;
			bool changed = false;
			foreach ( Sequencer slot in slots )
			{
				if ( slot != null )
				{
					// The non-short-circuit |= lets every slot advance even after one has already
					// reported a change.
					changed |= slot.Advance(delta, time);
				}
			}
			if ( changed )
			{
				// BaseTransform is only recomposed when some slot changed, so an idle node keeps
				// its last base.
				ApplyMovement();
			}
			return changed;
		}

		internal void Detach()
		{
			foreach ( Sequencer slot in slots )
			{
				if ( slot != null )
				{
					// Each sequencer is given null to play, and PreviousPoint is resynced so the
					// next movement angle starts from the current point.
					slot.Play(null);
				}
			}
			PreviousPoint = Metrics.Point;
		}

		public IBlendable this[EffectType type]
		{
			get
			{
				// Returns the sequencer's current target value, or null when no sequencer sits at
				// that index.
				Sequencer slot = slots[(int)type];
				if ( slot != null )
				{
					return slot.Target;
				}
				return null;
			}
		}

		public Sequencer GetSlot(EffectType type)
		{
			return slots[(int)type];
		}

		internal void CopyFrom(NodeSlots source)
		{
			if ( source == null )
			{
				return;
			}
			Sequencer slot;
			foreach ( EffectType type in EnumValues<EffectType>.GetValues() )
			{
				slot = slots[(int)type];
				if ( slot != null )
				{
					// Only types that have a sequencer here are copied, each target taking the
					// source's value for the same type.
					slot.Target.Assign(source[type]);
				}
			}
		}

		internal void ApplyMovement()
		{
			// When auto play is off and Speed is in Auto mode, the angle follows the direction
			// from PreviousPoint to the current metrics point; otherwise the Speed value is used
			// directly.
			float angle = !SessionController.Instance.AutoPlay && Speed.Mode == LoopMode.Auto ? GeometryUtil.AngleBetween(PreviousPoint, Metrics.Point) : Speed.Value;
			GeometryUtil.ComposeTransform(BaseTransform, AnchorY.Point, AnchorX.Point, angle, Metrics.Point);
		}

		internal void SetLocal(ITransform parentTransform)
		{
			// ParentTransform keeps the passed reference while LocalTransform gets a copy of it
			// with BaseTransform premultiplied.
			ParentTransform = parentTransform;
			LocalTransform.CopyFrom(parentTransform);
			LocalTransform.PreMultiply(BaseTransform);
		}

		internal void Merge(NodeSlots parent)
		{
			int depth = Priority.Value;
			// A Priority of 0 inherits the parent's depth. Example: parent Depth 3 with Priority 0
			// gives 3, with Priority 5 gives 5.
			Depth = depth == 0 ? parent.Depth : depth;
			Color32 blend = Motion.Color;
			// A looping Motion slot tints its own color by the parent's resolved blend; otherwise
			// the node's own color stands alone.
			if ( IsLooping(EffectType.Motion) )
			{
				blend.Modulate(parent.Blend);
			}
			Blend = blend;
			EnabledState = Status.Third;
			// Inherit takes the parent's already-resolved state, so Disabled spreads down to every
			// child that inherits.
			if ( EnabledState == WrapMode.Inherit )
			{
				EnabledState = parent.EnabledState;
			}
			bool inheritAnchorY = IsLooping(EffectType.AnchorY);
			bool inheritMetrics = IsLooping(EffectType.Metrics);
			bool inheritAnchorX = IsLooping(EffectType.AnchorX);
			bool inheritSpeed = IsLooping(EffectType.Speed);
			// When all four geometry slots loop, the parent's full local transform is reused as
			// is.
			if ( inheritAnchorY && inheritMetrics && inheritAnchorX && inheritSpeed )
			{
				SetLocal(parent.LocalTransform);
				return;
			}
			// Otherwise only the looping components come from the parent, with the fallbacks Zero,
			// One, 0 and Zero for the rest, and the result is placed on the parent's
			// ParentTransform.
			GeometryUtil.ComposeTransform(scratch,
			                         inheritAnchorY ? parent.AnchorY.Point : Vector2.Zero,
			                         inheritAnchorX ? parent.AnchorX.Point : Vector2.One,
			                         inheritSpeed ? parent.Speed.Value : 0f,
			                         inheritMetrics ? parent.Metrics.Point : Vector2.Zero);
			scratch.Multiply(parent.ParentTransform);
			SetLocal(scratch);
		}

		internal void ApplyRenderState(IBufferSettings settings)
		{
			SampleFormat format = SampleFormat.Point;
			// Only Linear selects linear sampling; Point, None and anything else use point
			// sampling.
			switch ( Status.First )
			{
			case Filter.Linear:
				format = SampleFormat.Linear;
				break;
			case Filter.Point:
				format = SampleFormat.Point;
				break;
			case Filter.None:
			default:
				format = SampleFormat.Point;
				break;
			}
			ChannelMode channels = ChannelMode.None;
			bool volumeChanged = false;
			switch ( Status.Second )
			{
			case MaskMode.None:
				channels = ChannelMode.None;
				break;
			case MaskMode.Marker:
				channels = ChannelMode.Marker;
				// Marker mode also sets the alpha reference from the Repeat value, counting as a
				// change only when the value differs.
				int volume = Repeat.Value;
				if ( settings.AlphaReference != volume )
				{
					settings.AlphaReference = volume;
					volumeChanged = true;
				}
				break;
			case MaskMode.Overlay:
				channels = ChannelMode.Overlay;
				break;
			// Highlight uses the same channel mode as Overlay; its extra depth clear happens in
			// SceneNode.UpdateState.
			case MaskMode.Highlight:
				channels = ChannelMode.Overlay;
				break;
			}
			// Settings are applied only when sampling, channels or alpha reference differ,
			// avoiding an Apply per node per frame.
			if ( settings.BlendStage != format || settings.AlphaTestMode != channels || volumeChanged )
			{
				settings.BlendStage = format;
				settings.AlphaTestMode = channels;
				settings.Apply();
			}
		}

		internal void SetSlot(EffectType type, IBlendable value)
		{
			// Replaces any sequencer already at that index with a new one wrapping value.
			slots[(int)type] = new Sequencer(value, true);
		}

		internal void ClearExtraSlots()
		{
			// Indices 0 through 7 hold the sequencers created by the constructor; every later slot
			// is cleared.
			for ( int i = 8; i < slots.Length; i++ )
			{
				slots[i] = null;
			}
		}

		internal NodeSlots()
		{
			EnabledState = WrapMode.Inherit;
			Blend = Color32.White;
			Depth = 0;
			Priority = (IntValue)NodeFactory.Instance.Create(EffectType.Priority);
			Status = (ThreePartValue)NodeFactory.Instance.Create(EffectType.Status);
			Motion = (ColorSetting)NodeFactory.Instance.Create(EffectType.Motion);
			Metrics = (CurveState)NodeFactory.Instance.Create(EffectType.Metrics);
			AnchorX = (PointState)NodeFactory.Instance.Create(EffectType.AnchorX);
			AnchorY = (PointState)NodeFactory.Instance.Create(EffectType.AnchorY);
			Speed = (SpeedSetting)NodeFactory.Instance.Create(EffectType.Speed);
			Repeat = (IntValue)NodeFactory.Instance.Create(EffectType.Repeat);

			// The array has one entry per EffectType value, all null except the eight filled
			// below.
			EffectType[] keys = EnumValues<EffectType>.GetValues();
			slots = new Sequencer[keys.Length];
			// The indexer and GetSlot reach these through (int)type, so each fixed index must
			// equal the numeric value of the matching EffectType.
			slots[1] = new Sequencer(Status, true);
			slots[0] = new Sequencer(Priority, true);
			slots[2] = new Sequencer(Metrics, true);
			slots[5] = new Sequencer(AnchorY, true);
			slots[4] = new Sequencer(AnchorX, true);
			slots[3] = new Sequencer(Speed, true);
			slots[6] = new Sequencer(Repeat, true);
			slots[7] = new Sequencer(Motion, true);

			Status.Second = MaskMode.None;
			Status.Third = WrapMode.Inherit;
			Status.First = Filter.None;

			IAudioEngine engine = SessionController.Instance.Factory;
			// BaseTransform, LocalTransform and scratch are separate engine transforms, each
			// starting as identity.
			BaseTransform = engine.GetTransform();
			BaseTransform.LoadIdentity();
			LocalTransform = engine.GetTransform();
			LocalTransform.LoadIdentity();
			scratch = engine.GetTransform();
			scratch.LoadIdentity();
		}

		private bool IsLooping(EffectType type)
		{
			// Merge treats a looping slot as taking its value from the parent.
			return GetSlot(type).Loop;
		}
	}


	/// <summary>
	/// The tracks of one animation, by slot
	/// </summary>
	public class AnimationClip
	{
		/// <summary>
		/// Sorted by effect type, so ForEachState visits tracks in key order.
		/// </summary>
		private SortedDictionary<EffectType, Track> tracks;

		public void ForEachState(Action<Track> e)
		{
			// A null action does nothing.
			if ( e == null )
			{
				return;
			}

			foreach ( Track anim in tracks.Values )
			{
				e.Invoke(anim);
			}
		}

		/// <summary>
		/// Creates an empty clip
		/// </summary>
		public AnimationClip()
		{
			tracks = new SortedDictionary<EffectType, Track>();
		}

		#region Initialize/Reinitialize
		public void Load(IValueReader properties, Project project)
		{
			int count = properties.ReadShort();
			FileFormat.Trace("StateCount", count);
			for ( int i = 0;
			           i < count;
			           i++ )
			{
				EffectType id = properties.Read<EffectType>();
				Track animState = new Track(id);
				animState.ReadFrom(properties, project);
				// A repeated id replaces the earlier track, and tracks loaded before are kept.
				tracks[id] = animState;
			}
		}
		#endregion
	}


	public class AnimationSet : KeyedStore<AnimationClip>
	{
		public void Load(IValueReader properties, Project project)
		{
			// Clearing first means a load replaces the whole set rather than adding to it.
			Clear();
			int count = properties.ReadShort();
			FileFormat.Trace("AnimCount", count);
			for ( int i = 0;
			           i < count;
			           i++ )
			{
				int animIndex = properties.ReadShort();
				FileFormat.Trace("AnimID", animIndex);
				AnimationClip stateAnim = new AnimationClip();
				stateAnim.Load(properties, project);
				// Each clip is stored under the index read from the stream, not its position in
				// the loop.
				SetAt(animIndex, stateAnim);
			}
		}
	}

	public abstract class Element
	{
		private int index;
		private Project context;

		public abstract BufferKind Kind
		{
			get;
		}

		public abstract ElementInstance CreateInstance(SceneNode p0);

		public int Index
		{
			get { return index; }
			private set { index = value; }
		}

		public Project Context
		{
			get { return context; }
			private set { context = value; }
		}

		public Element()
		{
			// -1 until Initialize or Read assigns a real index.
			Index = -1;
		}

		internal virtual void Initialize(int index, Project project)
		{
			Index = index;
			Context = project;
		}

		internal virtual void Reset()
		{
		}

		internal virtual void Read(IValueReader properties, Project project)
		{
			Index = properties.ReadShort();
			// Set before the body is read, since text layout reads the project's header.
			Context = project;
		}

		/// <summary>
		/// Maps a kind to a new empty element; None and unknown kinds return null.
		/// </summary>
		public static Element Create(BufferKind kind)
		{
			switch ( kind )
			{
			case BufferKind.Line:
				return new LineObject();
			case BufferKind.Control:
				return new ControlObject();
			case BufferKind.Image:
				return new ImageObject();
			case BufferKind.Symbol:
				return new SymbolObject();
			case BufferKind.Group:
				return new GroupObject();
			case BufferKind.SlotTable:
				return new SlotTableObject();
			case BufferKind.GridTile:
				return new GridTile();
			case BufferKind.Object:
				return new ObjectNode();
			case BufferKind.Tree:
				return new TreeNode();
			case BufferKind.GridTile2:
				return new GridTile2();
			case BufferKind.Particle:
				return new ParticleEffect();
			case BufferKind.None:
			default:
				return null;
			}
		}
	}

	public abstract class ElementInstance
	{
		public abstract Element Element
		{
			get;
		}
		public abstract Vector2 GetSize();
		internal abstract void Update();
		internal abstract void Animate(float time);
		/// <summary>
		/// Called from SceneNode.Advance before slots tick; by default it does nothing.
		/// </summary>
		internal virtual void Refresh()
		{
		}
		protected ElementInstance()
		{
		}
	}
}
