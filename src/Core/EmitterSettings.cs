/*
 * Holds the emission trigger settings that ParticleEmitter reads whenever its node's emitter event
 * fires. These are the continuous mode, the draw order, the angle, node-scaling and spawn-point
 * choices, and the start and target velocity with their random variance and spread. Apply fills
 * every field from a value stream in a fixed order, and Assign copies every field from another
 * instance. Merge copies the same fields but keeps the current value of any enum the source leaves
 * at kUnknown. Duplicate and the copy constructor both go through Assign, so a new field has to be
 * added to Assign, Merge and Apply together.
 */
namespace Core
{
    public class EmitterSettings : IBlendable
    {
        /// <summary>
        /// Particles spawned per frame duration. ParticleEmitter uses frameDuration / SpawnRate as
        /// the spawn interval, so 4 spawns four particles per frame and 0.5 spawns one every second
        /// frame. Zero or below stops spawning.
        /// </summary>
        public float SpawnRate
        {
            get
            {
                return this.spawnRate;
            }

            set
            {
                this.spawnRate = value;
            }
        }

        public int BurstCount
        {
            get
            {
                return this.burstCount;
            }

            set
            {
                this.burstCount = value;
            }
        }

        /// <summary>
        /// Read by ParticleEmitter.Animate on each fired event. _Disable keeps emitting every
        /// frame, _Reset emits one frame's worth and then stops, and _Stop halts emission and
        /// clears the accumulated time. kUnknown matches none of these and changes nothing.
        /// </summary>
        public EffectKind EmitMode
        {
            get
            {
                return this.emitMode;
            }

            set
            {
                this.emitMode = value;
            }
        }

        /// <summary>
        /// Draw order of new particles. With TopDown they are appended after the newest and drawn
        /// last; any other known value prepends them so they are drawn first.
        /// </summary>
        public SpaceKind SortMode
        {
            get
            {
                return this.sortMode;
            }

            set
            {
                this.sortMode = value;
            }
        }

        /// <summary>
        /// On an event, _Enable makes new particles multiply their size by the node's axis lengths
        /// and _Disable turns that off. Any other value leaves the emitter's current choice.
        /// </summary>
        public ShapeKind LoopMode
        {
            get
            {
                return this.loopMode;
            }

            set
            {
                this.loopMode = value;
            }
        }

        /// <summary>
        /// kParticleMotionLocalSpace adds the node's angle to each new particle's rotation.
        /// kParticleMotionWorldSpace_Draw turns particles to face along their path. Other values
        /// leave rotation to the rotation curve and the random range.
        /// </summary>
        public SurfaceKind AngleModeSetting
        {
            get
            {
                return this.angleMode;
            }

            set
            {
                this.angleMode = value;
            }
        }

        /// <summary>
        /// Random places each new particle at a random point of the spawn area, and Center places
        /// it at the area's middle.
        /// </summary>
        public TargetKind EmitShapeSetting
        {
            get
            {
                return this.emitShape;
            }

            set
            {
                this.emitShape = value;
            }
        }

        /// <summary>
        /// Start velocity of each particle. It is scaled by a random factor between 1 and
        /// SpeedVariance and rotated by a random angle within ±SpreadAngle degrees plus the node's
        /// angle. It becomes the first velocity term of the particle's path.
        /// </summary>
        public Geometry.Vector2 BaseVelocity
        {
            get
            {
                return this.baseVelocity;
            }

            set
            {
                this.baseVelocity = value;
            }
        }

        public float SpeedVariance
        {
            get
            {
                return this.speedVariance;
            }

            set
            {
                this.speedVariance = value;
            }
        }

        public float SpreadAngle
        {
            get
            {
                return this.spreadAngle;
            }

            set
            {
                this.spreadAngle = value;
            }
        }

        /// <summary>
        /// Second velocity term. It is randomized like BaseVelocity, using TargetSpeedVariance and
        /// TargetSpread, but without the node's angle. The particle's path runs from its spawn
        /// point toward spawn point + BaseVelocity + TargetVelocity.
        /// </summary>
        public Geometry.Vector2 TargetVelocity
        {
            get
            {
                return this.targetVelocity;
            }

            set
            {
                this.targetVelocity = value;
            }
        }

        public float TargetSpeedVariance
        {
            get
            {
                return this.targetSpeedVariance;
            }

            set
            {
                this.targetSpeedVariance = value;
            }
        }

        public float TargetSpread
        {
            get
            {
                return this.targetSpread;
            }

            set
            {
                this.targetSpread = value;
            }
        }

        /// <summary>
        /// Defaults give the _Disable continuous mode at one particle per frame, random spawn
        /// points, no velocity and no spread.
        /// </summary>
        public EmitterSettings()
        {
            this.SpawnRate = 1f;
            this.BurstCount = 0;
            this.EmitMode = EffectKind.kParticleEmissionContinuousMode_Disable;
            this.SortMode = SpaceKind.kParticleSpawnPosition_TopDown;
            this.AngleModeSetting = SurfaceKind.kParticleMotionWorldSpace;
            this.LoopMode = ShapeKind.kParticleMotionWorldLocal_Disable;
            this.EmitShapeSetting = TargetKind.kParticleSpawnDir_Random;
            this.BaseVelocity = Geometry.Vector2.Zero;
            // With a speed variance of 1 the start speed is not scaled.
            this.SpeedVariance = 1f;
            this.SpreadAngle = 0f;
            this.TargetVelocity = Geometry.Vector2.Zero;
            this.TargetSpeedVariance = 1f;
            this.TargetSpread = 0f;
        }

        /// <summary>
        /// Fills every field through Assign, so the parameterless defaults are not needed first.
        /// </summary>
        public EmitterSettings(EmitterSettings source)
        {
            this.Assign(source);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other IBlendable type. Numeric fields are
        /// always copied, but each enum is copied only when the source holds a value other than
        /// kUnknown. Example: a source with EmitMode kUnknown and SpreadAngle 30 leaves EmitMode as
        /// it was and sets SpreadAngle to 30.
        /// </summary>
        public void Merge(IBlendable source)
        {
            EmitterSettings other = (EmitterSettings)source;
            this.SpawnRate = other.SpawnRate;
            this.BurstCount = other.BurstCount;
            if (other.EmitMode != EffectKind.kUnknown)
            {
                this.EmitMode = other.EmitMode;
            }
            if (other.SortMode != SpaceKind.kUnknown)
            {
                this.SortMode = other.SortMode;
            }
            if (other.AngleModeSetting != SurfaceKind.kUnknown)
            {
                this.AngleModeSetting = other.AngleModeSetting;
            }
            if (other.LoopMode != ShapeKind.kUnknown)
            {
                this.LoopMode = other.LoopMode;
            }
            this.SpawnRate = other.SpawnRate;
            if (other.EmitShapeSetting != TargetKind.kUnknown)
            {
                this.EmitShapeSetting = other.EmitShapeSetting;
            }
            this.BaseVelocity = other.BaseVelocity;
            this.SpeedVariance = other.SpeedVariance;
            this.SpreadAngle = other.SpreadAngle;
            this.TargetVelocity = other.TargetVelocity;
            this.TargetSpeedVariance = other.TargetSpeedVariance;
            this.TargetSpread = other.TargetSpread;
        }

        /// <summary>
        /// Copies every field, kUnknown enums included, unlike Merge.
        /// </summary>
        public void Assign(IBlendable source)
        {
            EmitterSettings other = (EmitterSettings)source;
            this.SpawnRate = other.SpawnRate;
            this.BurstCount = other.BurstCount;
            this.EmitMode = other.EmitMode;
            this.SortMode = other.SortMode;
            this.AngleModeSetting = other.AngleModeSetting;
            this.LoopMode = other.LoopMode;
            this.SpawnRate = other.SpawnRate;
            this.EmitShapeSetting = other.EmitShapeSetting;
            this.BaseVelocity = other.BaseVelocity;
            this.SpeedVariance = other.SpeedVariance;
            this.SpreadAngle = other.SpreadAngle;
            this.TargetVelocity = other.TargetVelocity;
            this.TargetSpeedVariance = other.TargetSpeedVariance;
            this.TargetSpread = other.TargetSpread;
        }

        public void Blend(IBlendable from, IBlendable to, float weight)
        {
        }

        /// <summary>
        /// The order of these reads is the stream layout, so reordering them misreads existing
        /// data.
        /// </summary>
        public void Apply(IValueReader reader)
        {
            this.SpawnRate = reader.ReadFloat();
            this.BurstCount = reader.ReadInt();
            this.EmitMode = reader.Read<EffectKind>();
            this.SortMode = reader.Read<SpaceKind>();
            this.AngleModeSetting = reader.Read<SurfaceKind>();
            this.LoopMode = reader.Read<ShapeKind>();
            this.EmitShapeSetting = reader.Read<TargetKind>();
            this.BaseVelocity = ReaderExtensions.ReadVector2(reader);
            this.SpeedVariance = reader.ReadFloat();
            this.SpreadAngle = reader.ReadFloat();
            this.TargetVelocity = ReaderExtensions.ReadVector2(reader);
            this.TargetSpeedVariance = reader.ReadFloat();
            this.TargetSpread = reader.ReadFloat();
        }

        /// <summary>
        /// Returns an independent settings object filled through the copy constructor.
        /// </summary>
        public IBlendable Duplicate()
        {
            return new EmitterSettings(this);
        }

        private float spawnRate;

        private int burstCount;

        private EffectKind emitMode;

        private SpaceKind sortMode;

        private ShapeKind loopMode;

        private SurfaceKind angleMode;

        private TargetKind emitShape;

        private Geometry.Vector2 baseVelocity;

        private float speedVariance;

        private float spreadAngle;

        private Geometry.Vector2 targetVelocity;

        private float targetSpeedVariance;

        private float targetSpread;
    }
}
