/*
 * Keeps a scene's node tree under one root and registers every node under its id. Advance and
 * Shift update the nodes through the tree and then call RebuildOrder. RebuildOrder relinks the
 * enabled, unculled nodes through NextSibling and PrevSibling into one list from first to last,
 * sorted by depth. HitTest walks that list backwards from last, while AllNodesMatch and
 * ApplyDefaultStyle walk it forwards from first. Position and FrameIndex keep the start time in
 * seconds and in frames in step, using the song's frame duration. The root comes from Initialize
 * or the RootNode setter.
 */
using System.Collections.Generic;
using Geometry;

namespace Core
{
	/// <summary>
	/// レイヤ上のオブジェクトを管理する
	/// </summary>
	public class SceneLayer : KeyedStore<SceneNode>
	{
		/// <summary>
		/// The owner passed to the constructor. Its Song.FrameDuration converts between seconds and
		/// frames, and it becomes the Owner of the root's owner slot.
		/// </summary>
		private Project project;		// アニメーションデータ

		/// <summary>
		/// startSeconds and startFrame describe the same start; each setter of Position and
		/// FrameIndex recomputes the other one.
		/// </summary>
		private float startSeconds = 0.0f;	///< 開始位置（秒）
		private int startFrame = 0;		///< 開始位置（フレーム）
		/// <summary>
		/// Starts at -1 from the constructor until SelectClip sets it.
		/// </summary>
		private int currentClip;			///< 選択中のクリップ

		// オブジェクト再構築処理
		private static BinaryFunction<int, Element, bool> rebuildObjects;

		#region get/set
		internal int CurrentClip {
			get { return this.currentClip; }
			private set { this.currentClip = value; }
		}
		/// <summary>
		/// Each assignment clears the new root's extra slots and installs a new owner BranchNode
		/// that points at project, so a root always carries this layer's project.
		/// </summary>
		public SceneNode RootNode {
			get { return this.root; }
			set {
				root = value;
				root.Slots.ClearExtraSlots();
				BranchNode branch = (BranchNode)NodeFactory.Instance.Create(EffectType.Owner);
				branch.Owner = project;
				root.Slots.SetSlot(EffectType.Owner, branch);
			}
		}
		#endregion
		
		/// <summary>
		/// first and last are the ends of the draw list built by RebuildOrder; both stay null when
		/// there is no root or no node is collected. The layers dictionary below maps depth to
		/// chain, and its sorted keys put lower depths earlier in the list.
		/// </summary>
		private SceneNode first = null;
		private SceneNode last = null;
		//表示上のオブジェクト<レイヤ, オブジェクト>
		private System.Collections.Generic.SortedDictionary<int, NodeChain> layers =
			new System.Collections.Generic.SortedDictionary<int, NodeChain>();

		/// <summary>
		/// The tree root that VisitRoot, UpdateAll and the Advance overloads start from.
		/// </summary>
		private SceneNode root = null;						///< ルートのオブジェクト

		public SceneLayer(Project owner) {
			this.project = owner;
			this.CurrentClip = -1;
		}

		/// <summary>
		/// すべてのオブジェクトをたどります
		/// </summary>
		/// <param name="predicate">オブジェクトごとに呼ばれます</param>
		/// <returns></returns>
		public bool AllNodesMatch(Projection<SceneNode, bool> predicate) {
			// Walks the draw list, not the tree, so only nodes collected by the last RebuildOrder
			// are seen. It stops at the first false and returns true for an empty list.
			for (SceneNode node = this.first; null != node; node = node.NextSibling)
				if (false == predicate(node))
					return false;
			return true;
		}
		/// <summary>
		/// 表示順更新関数
		/// </summary>
		private void RebuildOrder() {
			// chains is the same dictionary as layers, so the collect lambda and the linking loop
			// share it.
			SortedDictionary<int, NodeChain> chains = layers;
			NodeCollector visitor = new NodeCollector();
			visitor.owner = this;
			visitor.collector = null;
			// A culled node drops its whole subtree. A node that is disabled but not culled is
			// left out of the list, while its children are still visited.
			Consumer<SceneNode> collect = (node) => {
				if (true == node.IsCulled)
					return;
				if (true == node.IsEnabled) {
					// Nodes of equal depth keep visit order, parent before children, because
					// Append adds at the tail.
					int layer = node.Slots.Depth;
					NodeChain chain;
					if (false == visitor.owner.layers.TryGetValue(layer, out chain)) {
						chain = new NodeChain();
						visitor.owner.layers.Add(layer, chain);
					}
					chain.Append(node);
				}
				foreach (SceneNode child in node.Children)
					visitor.collector(child);
			};
			// The lambda cannot name itself while it is being declared, so recursion goes through
			// visitor.collector, which is set here before the first call.
			visitor.collector = collect;
			// Clearing drops every old chain and both ends, so with a null root the draw list
			// becomes empty.
			chains.Clear();
			first = null;
			last = null;
			if (root != null) {
				collect(root);
				NodeChain previous = null;
				// Values come in ascending depth, and each chain's tail is joined to the next
				// chain's head. Example: depth 2 holds A and B and depth 5 holds C, giving A, B, C
				// with first = A and last = C.
				foreach (NodeChain current in chains.Values) {
					if (previous != null) {
						previous.tail.NextSibling = current.head;
						current.head.PrevSibling = previous.tail;
					} else {
						// The last tail's NextSibling is already null from Append, so only the
						// head of the first chain needs clearing.
						first = current.head;
						first.PrevSibling = null;
					}
					last = current.tail;
					previous = current;
				}
			}
		}

		/// <summary>
		/// 背景の色
		/// </summary>
		public Color32 TintColor {
			get {
				// Without a root the colour reads as White and assignments are dropped.
				if (this.RootNode == null)
					return Color32.White;
				return RootNode.Slots.Blend;
			}
			set {
				if (this.RootNode == null)
					return;
				RootNode.Slots.Blend = value;
			}
		}
		/// <summary>
		/// 開始位置
		/// </summary>
		public float Position {
			get { return this.startSeconds; }
			set {
				this.startSeconds = value;
				// The frame index is truncated toward zero. Example: at a duration of 1/30 s, 1.0
				// s gives frame 30 and 0.05 s gives frame 1.
				float frameDuration = this.project.Song.FrameDuration;
				this.startFrame = (int)(this.startSeconds / frameDuration);
			}
		}
		/// <summary>
		/// 開始位置（フレーム）
		/// </summary>
		public int FrameIndex {
			get { return this.startFrame; }
			set {
				this.startFrame = value;
				// Example: frame 30 at 1/30 s gives 1.0 s.
				float frameDuration = this.project.Song.FrameDuration;
				this.startSeconds = frameDuration * this.startFrame;
			}
		}
		/// <summary>
		/// 内部保持データ初期化
		/// </summary>
		internal void Reset() {
			// Clears the id store and the root and sets the start back to zero in both units.
			this.Clear();
			this.root = null;
			this.startSeconds = 0.0f;
			this.startFrame = 0;
		}
		/// <summary>
		/// 全オブジェクトを対象に関数を実行
		/// </summary>
		/// <param name="predicate">関数ポインタ</param>
		/// <returns></returns>
		public bool VisitRoot(Projection<SceneNode, bool> predicate) {
			// Walks the whole tree, including culled and disabled nodes, and gives false when
			// there is no root.
			if (null == this.root)
				return false;
			return this.root.AllDescendants(predicate);
		}
		/// <summary>
		/// 指定したクリップにすべての追加アイテムを合わせる
		/// </summary>
		/// <param name="clipIndex">新しいクリップ番号</param>
		public void SelectClip(int clipIndex) {
			// The owner slot plays first with no track, then each node applies its tracks for the
			// new clip.
			this.CurrentClip = clipIndex;
			/// データを取得
			this.root.Slots.GetSlot(EffectType.Owner).Play(null);
			/// すべての要素の描画位置を更新
			SessionController session = SessionController.Instance;
			Projection<SceneNode, bool> apply = (SceneNode node) => {
				// With AutoPlay on, each node's slots are detached before the clip is applied.
				if (session.AutoPlay)
					node.Slots.Detach();
				/// 描画中データだけ行う
				AnimationClip clip = node.Animations.Get(this.CurrentClip);
				// A node with no animation for this clip keeps its current state, and the walk
				// goes on.
				if (null == clip)
					return true;
				// Each track plays on the slot chosen by its EasingCurve.
				clip.ForEachState((Track track) => {
					Sequencer player = node.Slots.GetSlot(track.EasingCurve);
					player.Play(track);
				});
				return true;
			};
			this.VisitRoot(apply);
			if (session.Observer != null) {
				// The instrument list must have an entry at the current clip index, or entry is
				// null here.
				PageEntry entry = session.CurrentProject.Instruments.Get(this.CurrentClip);
				session.Observer.Log(entry.Name);
			}
		}
		/// <summary>
		/// 全アイテム情報更新
		/// </summary>
		public void Advance() {
			if (this.RootNode == null)
				return;
			// The start time comes from the frame index. Example: frame 90 at 1/30 s gives
			// position 3.0 s.
			float frameDuration = this.project.Song.FrameDuration;
			this.Advance(this.FrameIndex * frameDuration, frameDuration, SessionController.Instance.Renderer);
		}
		/// <summary>
		/// 全アイテム情報更新
		/// </summary>
		/// <param name="position">開始位置（秒）</param>
		/// <param name="frameDuration">1フレームの長さ（秒）</param>
		/// <param name="transform">動画再生時だけ必要</param>
		public void Advance(float position, float frameDuration, ITransform transform) {
			// Every node in the tree advances before the order is rebuilt, so the draw list
			// reflects the new enabled, culled and depth states.
			Projection<SceneNode, bool> apply = (SceneNode node) => {
				node.Advance(transform, frameDuration, position);
				return true;
			};
			this.VisitRoot(apply);
			this.RebuildOrder();
		}
		/// <summary>
		/// 描画設定を既定に戻してすべてのオブジェクトに反映
		/// </summary>
		public void ApplyDefaultStyle() {
			// The default settings are applied to the clock first, then each node in the draw list
			// updates from them.
			IBufferSettings settings = SessionController.Instance.Clock;
			settings.BlendStage = SampleFormat.Normal;
			settings.AlphaTestMode = ChannelMode.Off;
			settings.AlphaReference = 255;
			settings.Apply();
			Projection<SceneNode, bool> apply = (node) => {
				node.UpdateState(settings);
				return true;
			};
			this.AllNodesMatch(apply);
			SessionController.Instance.Factory.ClearDepth();
		}
		/// <summary>
		/// 再生位置を進める
		/// </summary>
		/// <param name="seek">動かす分</param>
		internal void Shift(float seek) {
			Shift(SessionController.Instance.Renderer, seek);
		}
		/// <summary>
		/// dev指定版
		/// </summary>
		/// <param name="transform"></param>
		/// <param name="seek">動かす分</param>
		internal void Shift(ITransform transform, float seek) {
			ShiftVisitor visitor;
			OffsetParams args = new OffsetParams();
			args.Offset = transform;
			args.Distance = seek;
			if (RootNode != null) {
				visitor = new ShiftVisitor();
				visitor.Params = args;
				// Moving Position also recomputes startFrame. This happens only when there is a
				// root.
				this.Position += args.Distance;
				visitor.Scale = project.Song.FrameDuration;
				Consumer<SceneNode> shift = visitor.ShiftNode;
				visitor.childCollector = shift;
				// Descent continues only below nodes whose TryAdvance returns true. RebuildOrder
				// runs even without a root, which leaves the draw list empty.
				visitor.childCollector(RootNode);
			}
			RebuildOrder();
		}
		/// <summary>
		/// すべてのオブジェクトに親の変換を反映させます
		/// </summary>
		/// <param name="transform">変換</param>
		public void ApplyOffset(ITransform transform) {
			PlacementVisitor visitor = new PlacementVisitor();
			visitor.offset = transform;
			VisitRoot(visitor.ApplyPlacement);
		}

		/// <summary>
		/// 指定した要素を参照しているオブジェクトの要素を置き換えます
		/// </summary>
		/// <param name="replacement">置き換え後の要素</param>
		/// <param name="current">置き換え対象の要素</param>
		public void ReplaceItem(Element replacement, Element current) {
			// Every node whose instance's Element equals current gets a new instance from
			// replacement, or none when replacement is null.
			ItemSwapper swapper = new ItemSwapper();
			swapper.replacement = replacement;
			swapper.current = current;
			this.VisitRoot(swapper.SwapItem);
		}
		/// <summary>
		/// ファイルドロップ判定・宛先登録
		/// </summary>
		/// <param name="point">マウス位置</param>
		/// <param name="accept">受付可能かどうか</param>
		/// <returns></returns>
		public bool HitTest(Vector2 point, bool accept) {
			// Goes from last to first, so the topmost depth is tested first. Each hit node gets
			// Accept while accepting holds and Reject afterwards. Example: with accept true and
			// overlapping nodes at depths 5 and 2, depth 5 gets Accept, depth 2 gets Reject, and
			// the result is false.
			bool accepting = accept;
			SceneNode node = this.last;
			for (; null != node; node = node.PrevSibling) {
				node.Mode = LayerKind.None;
				/// 再帰分
				ImageView view = node.Instance as ImageView;
				// An ImageView node passes the test to its nested project's timeline and carries
				// that result on; the node itself keeps Mode None.
				if (null != view) {
					Project child = view.CurrentProject;
					if (null != child) {
						accepting = child.Timeline.HitTest(point, accepting);
					}
					continue;
				}
				if (false == node.ContainsPoint(point))
					continue;
				bool hit = true;
				// A per-pixel test runs only when the hit slot asks for Pixel; otherwise the
				// containment test above is enough.
				DataNode data = (DataNode)node.Slots[EffectType.Hit];
				if (null != data && data.Position == InterpolationMode.Pixel)
					hit = node.TestDrop(point);
				if (false == hit)
					continue;
				node.Mode = accepting ? LayerKind.Accept : LayerKind.Reject;
				accepting = false;
			}
			return accepting;
		}

		/// <summary>
		/// 全オブジェクトの参照を更新する
		/// </summary>
		public void UpdateAll() {
			if (null == this.root)
				return;
			this.root.AllDescendants((node) => {
				if (node.Effect != null)
					node.Effect.SetRoot(project);
				ImageView view = node.Instance as ImageView;
				if (view != null)
					view.Sync();
				return true;
			});
		}

		/// <summary>
		/// Keeps every node under its id, for the scripts that name a node.
		/// </summary>
		internal void RegisterNodes() {
			// Walks the whole tree, so disabled and culled nodes are registered too.
			this.RootNode.AllDescendants((node) => { this.SetAt(node.ElementId, node); return true; });
		}
		/// <summary>
		/// 初期化
		/// </summary>
		internal void Initialize(IValueReader reader, Project owner) {
			// The root gets an empty name and loads from the reader before the nodes are
			// registered by id.
			this.RootNode = new SceneNode(string.Empty, null, -1);
			this.RootNode.Load(reader, owner);
			this.RegisterNodes();
			ObjectList objects = owner.Sequencer;
			BinaryFunction<int, Element, bool> rebuild = (index, element) => {
				if (element.Kind == BufferKind.Object) {
					ObjectNode objectNode = (ObjectNode)element;
					objectNode.Rebuild();
					objectNode.VisitAll();
				}
				return true;
			};
			// The lambda captures nothing, so the copy cached on the first call behaves the same
			// for every layer.
			if (null == rebuildObjects)
				rebuildObjects = rebuild;
			objects.AllMatch(rebuildObjects);
		}

		/// <summary>
		/// オブジェクトのレイヤ別一時保管クラス
		/// </summary>
		private class NodeChain
		{
			/// <summary>
			/// One depth's nodes, linked through their own sibling fields rather than a separate
			/// list.
			/// </summary>
			internal SceneNode tail = null;
			internal SceneNode head = null;

			internal void Clear() {
				this.head = this.tail = null;
			}
			internal void Append(SceneNode node) {
				// Each append sets the new tail's NextSibling to null, so links left from an
				// earlier order cannot leak into the chain.
				if (null == this.head) {
					this.head = node;
					this.tail = node;
					this.head.PrevSibling = null;
				} else {
					this.tail.NextSibling = node;
					node.PrevSibling = this.tail;
					this.tail = node;
				}
				this.tail.NextSibling = null;
			}
		}

		/// <summary>
		/// Holds the collect delegate so that the lambda can call itself recursively.
		/// </summary>
		private class NodeCollector
		{
			internal Consumer<SceneNode> collector;
			internal SceneLayer owner;
		}

		private class OffsetParams
		{
			internal ITransform Offset;
			internal float Distance;
		}

		/// <summary>
		/// The depth-first walk used by Shift. Params and Scale are the same for every node.
		/// </summary>
		private class ShiftVisitor
		{
			internal OffsetParams Params;
			internal float Scale;
			internal Consumer<SceneNode> childCollector;

			internal void ShiftNode(SceneNode node) {
				// When TryAdvance fails, the node's subtree is left unshifted.
				if (!node.TryAdvance(Params.Offset, Scale, Params.Distance))
					return;
				foreach (SceneNode child in node.Children)
					childCollector(child);
			}
		}

		private class PlacementVisitor
		{
			internal ITransform offset;

			/// <summary>
			/// Applied through VisitRoot, so it reaches every node in the tree.
			/// </summary>
			internal bool ApplyPlacement(SceneNode node) {
				node.ApplyParentTransform(offset);
				return true;
			}
		}

		private class ItemSwapper
		{
			internal Element replacement;
			internal Element current;

			/// <summary>
			/// Nodes with no instance are skipped.
			/// </summary>
			internal bool SwapItem(SceneNode node) {
				if (node.Instance == null)
					return true;
				if (node.Instance.Element == current)
					node.Instance = replacement == null ? null : replacement.CreateInstance(node);
				return true;
			}
		}
	}
}
