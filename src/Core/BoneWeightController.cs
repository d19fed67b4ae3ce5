/*
 * Draws a skinned mesh. On each Update, every vertex position is blended from the bones'
 * transforms and written through MeshWriter before the mesh is drawn with the node's transform and
 * blend color. DrawImpl only blends when both Bones and MeshWriter are set. Blending runs as a
 * callback of MatrixPool.Scoped, which takes its temporary transforms from the IDrawable it is
 * given. Per-bone matrices are stored in boneTransforms on the controller between calls.
 */
using Geometry;

namespace Core
{
	internal class BoneWeightController : ElementInstance
	{
		private ObjectNode mesh;
		private SceneNode node;
		/// <summary>
		/// Static, so one transform is created on the first construction and shared by every
		/// instance.
		/// </summary>
		private static ITransform tmpTrans;
		private IBufferWriter meshWriter;
		private SceneNode[] bones;
		internal IBufferWriter MeshWriter
		{
			get { return this.meshWriter; }
			set { this.meshWriter = value; }
		}

		public SceneNode[] Bones
		{
			get { return this.bones; }
			set { this.bones = value; }
		}

		public override Element Element { get { return this.mesh; } }

		public override Vector2 GetSize()
		{
			return this.mesh.TextureSize;
		}

		/// <summary>
		/// Resized in Blend to Bones.Length. Slot 0 is never filled, because both blending loops
		/// start at index 1.
		/// </summary>
		private ITransform[] boneTransforms = new ITransform[1];
		internal BoneWeightController(SceneNode node, ObjectNode mesh, IBufferWriter meshWriter)
		{
			if(tmpTrans == null)
			{
				tmpTrans = SessionController.Instance.Factory.GetTransform();
				tmpTrans.LoadIdentity();
			}
			this.MeshWriter = meshWriter;
			this.node = node;
			this.mesh = mesh;
			// Extra slots are cleared because this element registers none of its own.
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

			if (this.Bones != null && this.MeshWriter != null)
			{
				BlendWorker worker = new BlendWorker();
				worker.context = state;
				worker.influences = this.mesh.Vertices;
				worker.count = worker.influences.Length;
				MatrixPool.Instance.Scoped(worker.Blend);
			}
			this.mesh.Draw(this.node.ElementId, state.target, color);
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
				BoneWeightController controller = this.context.controller;
				int length = controller.Bones.Length;

				if (controller.boneTransforms.Length != length) controller.boneTransforms = new ITransform[length];

				// The node transform is inverted once, and each bone matrix starts from that
				// inverse combined with the bone's own transform.
				ITransform t = a.GetTransform();
				t.CopyFrom(this.context.target);
				t.Invert();

				for (int i = 1; i < length; i++)
				{
					ITransform matrix = a.GetTransform();

					matrix.CopyFrom(t);

					// A missing bone gets an identity matrix, so its share of the weight maps the
					// rest position unchanged.
					if (controller.Bones[i] == null)
					{
						matrix.LoadIdentity();
					}
					else
					{
						matrix.PreMultiply(controller.Bones[i].Transform);
					}
					controller.boneTransforms[i] = matrix;
				}

				// Positions are only written between Lock and Unlock for this element's id.
				controller.MeshWriter.Lock(controller.node.ElementId);

				for (int index = 0; index < this.count; index++)
				{
					Vector2 position = Vector2.Zero;

					byte remaining = 255;
					VertexWeight vertex = this.influences[index];
					// Weights[i] selects boneTransforms[i], so a vertex's weight array must not be
					// longer than Bones.
					for (int i = 1; i < vertex.Weights.Length; i++)
					{
						byte level = vertex.Weights[i];

						if (level > 0)
						{
							if(level > remaining)
							{
								level = remaining;
							}

							Vector2 weighted = controller.boneTransforms[i].Transform(vertex.Pos);
							weighted.Scale(level / 255f);
							position.Add(weighted);
							remaining -= level;
							if (remaining == 0) break;
						}
					}
					if (remaining > 0)
					{
						Vector2 v = vertex.Pos;
						v.Scale(remaining / 255f);
						position.Add(v);
					}
					controller.MeshWriter.SetPosition(index, position);
				}
				controller.MeshWriter.Unlock();
			}
		}
	}
}
