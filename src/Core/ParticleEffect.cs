/*
 * Describes a particle effect element. It owns a draw batch, a texture chosen by material index, a
 * default tint, a size and offset, and the ParticleSettings shared by every ParticleEmitter that
 * CreateInstance makes for it. Read loads these values from a stream, Initialize builds the batch,
 * and the emitters call Emit once per particle. Emit, Position, Offset and Material all use the
 * batch, so Initialize must run before them. The texture is looked up lazily and is retried until
 * it reports ready.
 */
namespace Core
{
    public class ParticleEffect : Element
    {
        public override BufferKind Kind
        {
            get
            {
                return BufferKind.Particle;
            }
        }

        /// <summary>
        /// Starts with no material and nothing to resolve. Settings is created here once and
        /// afterward only changed in place.
        /// </summary>
        public ParticleEffect()
        {
            this.DefaultColor = Geometry.Color32.White;
            this.materialDirty = false;
            this.Settings = new ParticleSettings();
        }

        /// <summary>
        /// base.Initialize runs first because the batch is keyed by base.Index. A batch from an
        /// earlier call is disposed before the new one replaces it.
        /// </summary>
        internal override void Initialize(int index, Project project)
        {
            base.Initialize(index, project);
            if (this.batch != null)
            {
                this.batch.Dispose();
            }
            this.batch = SessionController.Instance.Factory.CreateBatch(base.Index);
            // Reading Material here resolves any pending texture against the newly created batch.
            this.batch.SetTexture(this.Material);
            this.batch.SetSize(this.position);
            this.batch.SetOffset(this.offset);
        }

        public override ElementInstance CreateInstance(SceneNode node)
        {
            return new ParticleEmitter(node, this);
        }

        /// <summary>
        /// Resolves the texture if the index changed, then tints the color by DefaultColor and
        /// queues one draw in the batch. Color32 is a struct, so the caller's value is not changed.
        /// </summary>
        public void Emit(int elementId, Geometry.ITransform transform, Geometry.Color32 color)
        {
            this.ResolveMaterial();
            color.Modulate(this.DefaultColor);
            this.batch.Draw(elementId, transform, color);
        }

        /// <summary>
        /// Same as the overload above, except that it also hands the batch a second transform.
        /// </summary>
        public void Emit(int elementId, Geometry.ITransform transform, Geometry.ITransform secondary, Geometry.Color32 color)
        {
            this.ResolveMaterial();
            color.Modulate(this.DefaultColor);
            this.batch.Draw(elementId, transform, color, secondary);
        }

        /// <summary>
        /// Stream layout: size, offset, material index as a short, default color, then the particle
        /// settings.
        /// </summary>
        internal override void Read(IValueReader reader, Project project)
        {
            base.Read(reader, project);
            this.position = ReaderExtensions.ReadVector2(reader);
            this.offset = ReaderExtensions.ReadVector2(reader);
            this.MaterialIndex = reader.ReadShort();
            this.DefaultColor = ReaderExtensions.ReadColor(reader);
            this.Settings.Apply(reader);
        }

        public Geometry.Color32 DefaultColor
        {
            get
            {
                return this.defaultColor;
            }

            set
            {
                this.defaultColor = value;
            }
        }

        /// <summary>
        /// Serves as the batch size and, through ParticleEmitter.GetSize, as the size of the spawn
        /// area. It defaults to (10, 10).
        /// </summary>
        public Geometry.Vector2 Position
        {
            get
            {
                return this.position;
            }

            set
            {
                this.position = value;
                this.batch.SetSize(this.position);
            }
        }

        public Geometry.Vector2 Offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
                this.batch.SetOffset(this.offset);
            }
        }

        /// <summary>
        /// -1 means no texture. Setting any value, even the same one, makes the next Emit or
        /// Material read look the texture up again.
        /// </summary>
        public int MaterialIndex
        {
            get
            {
                return this.materialIndex;
            }

            set
            {
                this.materialIndex = value;
                this.materialDirty = true;
            }
        }

        public TextureBase Material
        {
            get
            {
                this.ResolveMaterial();
                return this.material;
            }
        }

        /// <summary>
        /// Does nothing unless the index changed. Index -1 clears the texture; otherwise the entry
        /// is fetched from the context's effect list, and a result that is not a TextureBase also
        /// clears it. If the texture exists but is not ready, the batch is left untextured and the
        /// dirty flag stays set, so each later call tries again.
        /// </summary>
        private void ResolveMaterial()
        {
            if (!this.materialDirty)
            {
                return;
            }
            if (this.materialIndex == -1)
            {
                this.material = null;
            }
            else
            {
                this.material = (base.Context.Effects.Get(this.materialIndex) as TextureBase);
                if (this.material != null && !this.material.IsReady)
                {
                    this.material = null;
                    this.batch.SetTexture(null);
                    return;
                }
            }
            this.batch.SetTexture(this.material);
            this.materialDirty = false;
        }

        public ParticleSettings Settings
        {
            get
            {
                return this.settings;
            }

            private set
            {
                this.settings = value;
            }
        }

        internal void CopySettings(ParticleSettings source)
        {
            this.Settings.Assign(source);
        }

        private IBatch batch;

        private bool materialDirty;

        private TextureBase material;

        private Geometry.Color32 defaultColor;

        private Geometry.Vector2 position = new Geometry.Vector2(10f, 10f);

        private Geometry.Vector2 offset = Geometry.Vector2.Zero;

        private int materialIndex = -1;

        private ParticleSettings settings;
    }
}
