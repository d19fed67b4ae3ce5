using Geometry;

namespace Core
{
	/// <summary>
	/// Deforms a mesh by blending each vertex between bone transforms using per-vertex byte
	/// weights.
	/// </summary>
	internal class BoneWeightController : ElementInstance
	{
		private ObjectNode mainPic;
		private SceneNode node;
		/// <summary>
		/// Shared by all instances and created only once.
		/// </summary>
		private static ITransform tmpTrans;
		private IBufferWriter effect;
		private SceneNode[] modelItem;
		internal IBufferWriter WeightTable
		{
			get { return this.effect; }
			set { this.effect = value; }
		}

		public SceneNode[] Bones
		{
			get { return this.modelItem; }
			set { this.modelItem = value; }
		}

		public override Element Element { get { return this.mainPic; } }

		public override Vector2 GetPosition()
		{
			return this.mainPic.TextureSize;
		}

		private ITransform[] indexedMatrix = new ITransform[1];
		internal BoneWeightController(SceneNode node, ObjectNode mainPic, IBufferWriter weightTable)
		{
			if(tmpTrans == null)
			{
				tmpTrans = SessionController.Instance.Factory.GetTransform();
				tmpTrans.LoadIdentity();
			}
			this.WeightTable = weightTable;
			this.node = node;
			this.mainPic = mainPic;
			this.node.Slots.ClearExtraSlots();
		}

		internal override void Refresh()
		{
		}

		private void DrawImpl(ITransform m, Color32 color)
		{
			BlendContext state = new BlendContext();

			state.target = m;
			state.controller = this;

			// Without bones or a weight table the mesh is drawn undeformed.
			if (this.Bones != null && this.WeightTable != null)
			{
				BlendWorker worker = new BlendWorker();
				worker.context = state;
				worker.influences = this.mainPic.Faces;
				worker.count = worker.influences.Length;
				MatrixPool.Instance.Scoped(worker.Blend);
			}
			this.mainPic.Draw(this.node.ElementId, state.target, color);
		}

		internal override void Update()
		{
			this.DrawImpl(this.node.Transform, this.node.Slots.Blend);
		}

		internal override void Animate(float moveTime)
		{
		}

		private sealed class BlendContext
		{
			public BoneWeightController controller;
			public ITransform target;
		}

		private sealed class BlendWorker
		{
			public BlendContext context;
			public VertexWeight[] influences;
			public int count;

			public void Blend(IDrawable a)
			{
				BoneWeightController pra = this.context.controller;
				int length = pra.Bones.Length;

				// The array is resized to match the bone count; index 0 is never filled.
				if (pra.indexedMatrix.Length != length) pra.indexedMatrix = new ITransform[length];

				ITransform t = a.GetTransform();
				t.CopyFrom(this.context.target);
				t.Invert();

				// Bone 0 is skipped, so weights start at index 1.
				for (int i = 1; i < length; i++)
				{
					ITransform matrix = a.GetTransform();

					matrix.CopyFrom(t);

					if (pra.Bones[i] == null)
					{
						matrix.LoadIdentity();
					}
					else
					{
						matrix.PreMultiply(pra.Bones[i].Transform);
					}
					pra.indexedMatrix[i] = matrix;
				}

				pra.WeightTable.Lock(pra.node.ElementId);

				for (int index = 0; index < this.count; index++)
				{
					Vector2 alpha = Vector2.Zero;

					// Weights share a budget of 255; once it runs out, later bones are ignored.
					byte remaining = 255;
					VertexWeight vd = this.influences[index];
					for (int i = 1; i < vd.Effect.Length; i++)
					{
						byte level = vd.Effect[i];

						if (level > 0)
						{
							if(level > remaining)
							{
								level = remaining;
							}

							Vector2 mulvec = pra.indexedMatrix[i].Transform(vd.Pos);
							mulvec.Scale(level / 255f);
							alpha.Add(mulvec);
							remaining -= level;
							if (remaining == 0) break;
						}
					}
					// Any leftover weight keeps the vertex at its rest position; e.g. a weight of
					// 200 leaves 55/255 at Pos.
					if (remaining > 0)
					{
						Vector2 v = vd.Pos;
						v.Scale(remaining / 255f);
						alpha.Add(v);
					}
					pra.WeightTable.Mix(index, alpha);
				}
				pra.WeightTable.Unlock();
			}
		}
	}
}
