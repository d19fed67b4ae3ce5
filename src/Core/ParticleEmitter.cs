/*
 * Runs one live particle system for a scene node. Particles come from a fixed pool, allocated at
 * construction and sized by the effect's MaxParticles. They move between a free list used as a
 * stack and an active doubly linked list whose head and tail this emitter tracks. Each Animate
 * call ages the active particles, returns expired ones to the pool, applies the node's
 * EmitterSettings when its trigger event fires, and spawns particles at SpawnRate per frame
 * duration. Update draws the active list from head to tail through the effect's batch.
 */
using System;

namespace Core
{
    internal class ParticleEmitter : ElementInstance
    {
        public override Element Element
        {
            get
            {
                return this.effect;
            }
        }

        public override Geometry.Vector2 GetSize()
        {
            return this.effect.Position;
        }

        /// <summary>
        /// Pushes onto the front of the free list. The free list keeps Previous links but is only
        /// used as a stack.
        /// </summary>
        private void PushFree(ParticleEmitter.Particle particle)
        {
            particle.Next = this.freeList;
            if (this.freeList != null)
            {
                this.freeList.Previous = particle;
            }
            this.freeList = particle;
            particle.Previous = null;
        }

        /// <summary>
        /// Pops the front of the free list and returns it with no links, or returns null when the
        /// pool is exhausted.
        /// </summary>
        private ParticleEmitter.Particle PopFree()
        {
            ParticleEmitter.Particle particle = this.freeList;
            if (particle != null)
            {
                this.freeList = particle.Next;
                if (this.freeList != null)
                {
                    this.freeList.Previous = null;
                }
                particle.Next = null;
            }
            return particle;
        }

        /// <summary>
        /// Lets Animate try Spawn on the next free particle before taking it, so a particle whose
        /// spawn fails stays in the pool.
        /// </summary>
        private ParticleEmitter.Particle PeekFree()
        {
            return this.freeList;
        }

        /// <summary>
        /// Only the constructor calls this, so the pool size stays at MaxParticles as it was when
        /// this emitter was made. A count of zero or less leaves the pool empty, and then no
        /// particle ever spawns.
        /// </summary>
        private void AllocatePool(int count)
        {
            this.head = null;
            this.tail = null;
            this.freeList = null;
            for (int index = 0; index < count; index++)
            {
                this.PushFree(new ParticleEmitter.Particle(this));
            }
        }

        /// <summary>
        /// Moves every active particle back to the free list, leaving the active list empty.
        /// </summary>
        private void ReleaseAll()
        {
            while (this.head != null)
            {
                ParticleEmitter.Particle particle = this.head;
                this.head = particle.Next;
                particle.Next = null;
                particle.Previous = null;
                this.PushFree(particle);
            }
            this.tail = null;
        }

        /// <summary>
        /// Fresh EmitterSettings and PointState objects from NodeFactory are kept in fields and
        /// registered in the node's Emitter and Offset slots after its extra slots are cleared.
        /// Animate reads the settings through the field.
        /// </summary>
        internal ParticleEmitter(SceneNode node, ParticleEffect effect)
        {
            this.AllocatePool(effect.Settings.MaxParticles);
            this.node = node;
            this.effect = effect;
            this.accumulator = 0f;
            this.emitterSettings = (EmitterSettings)NodeFactory.Instance.Create(EffectType.Emitter);
            this.pointState = (PointState)NodeFactory.Instance.Create(EffectType.Offset);
            this.node.Slots.ClearExtraSlots();
            this.node.Slots.SetSlot(EffectType.Emitter, this.emitterSettings);
            this.node.Slots.SetSlot(EffectType.Offset, this.pointState);
        }

        /// <summary>
        /// Drops all live particles and resets the emitter's own mode fields to the same defaults
        /// EmitterSettings starts with. Emission stays off until the next trigger event.
        /// </summary>
        internal override void Refresh()
        {
            this.ReleaseAll();
            this.accumulator = 0f;
            this.emitting = false;
            this.angleMode = SurfaceKind.kParticleMotionWorldSpace;
            this.scaleWithNode = false;
            this.sortMode = SpaceKind.kParticleSpawnPosition_TopDown;
            this.emitShape = TargetKind.kParticleSpawnDir_Random;
        }

        /// <summary>
        /// Draws only when AutoPlay is off. MatrixPool.Scoped supplies the drawable whose scratch
        /// transform Draw reuses.
        /// </summary>
        internal override void Update()
        {
            if (SessionController.Instance.AutoPlay)
            {
                return;
            }
            MatrixPool.Instance.Scoped(new Action<IDrawable>(this.Draw));
        }

        /// <summary>
        /// Ages and culls live particles, reacts to the trigger event, then spawns. delta must be
        /// in the same units as the song's FrameDuration, because both particle lifetimes and the
        /// spawn interval are derived from it.
        /// </summary>
        internal override void Animate(float delta)
        {
            ParticleEmitter.Particle particle = this.head;
            while (particle != null)
            {
                // Read before Advance and unlinking, because Unlink clears Next.
                ParticleEmitter.Particle next = particle.Next;
                if (!particle.Advance(delta))
                {
                    // Unlink only rewires neighbours, so the list ends are moved here before it
                    // runs.
                    if (particle == this.tail)
                    {
                        this.tail = particle.Previous;
                    }
                    if (particle == this.head)
                    {
                        this.head = particle.Next;
                    }
                    particle.Unlink();
                    this.PushFree(particle);
                }
                particle = next;
            }
            Sequencer trigger = this.node.Slots.GetSlot(EffectType.Emitter);
            // Stays true unless a _Reset event fires, and is written back to emitting after
            // spawning, so _Reset spawns one frame's worth of particles and then stops. When no
            // event fires, emitting keeps its previous value.
            bool keepEmitting = true;
            if (trigger != null && trigger.EventFired)
            {
                switch (this.emitterSettings.EmitMode)
                {
                case EffectKind.kParticleEmissionContinuousMode_Disable:
                    this.emitting = true;
                    keepEmitting = true;
                    break;
                case EffectKind.kParticleEmissionContinuousMode_Reset:
                    this.emitting = true;
                    keepEmitting = false;
                    break;
                case EffectKind.kParticleEmissionContinuousMode_Stop:
                    this.emitting = false;
                    this.accumulator = 0f;
                    break;
                }
                // The other modes are copied into the emitter's own fields only when they hold a
                // known value. Spawn reads these fields, so live particles keep the choices they
                // were born with.
                if (this.emitterSettings.AngleModeSetting != SurfaceKind.kUnknown)
                {
                    this.angleMode = this.emitterSettings.AngleModeSetting;
                }
                if (this.emitterSettings.SortMode != SpaceKind.kUnknown)
                {
                    this.sortMode = this.emitterSettings.SortMode;
                }
                if (this.emitterSettings.EmitShapeSetting != TargetKind.kUnknown)
                {
                    this.emitShape = this.emitterSettings.EmitShapeSetting;
                }
                switch (this.emitterSettings.LoopMode)
                {
                case ShapeKind.kParticleMotionWorldLocal_Enable:
                    this.scaleWithNode = true;
                    break;
                case ShapeKind.kParticleMotionWorldLocal_Disable:
                    this.scaleWithNode = false;
                    break;
                }
            }
            // The positive rate check also keeps the interval below from dividing by zero.
            if (this.emitting && this.emitterSettings.SpawnRate > 0f)
            {
                this.accumulator += delta;
                float frameTime = SessionController.Instance.CurrentProject.Song.FrameDuration;
                // In _Reset mode the accumulated time is replaced by exactly one frame, so a burst
                // spawns about SpawnRate particles whatever delta is. Example: frame duration 1
                // and SpawnRate 4 give interval 0.25 and overshoots 0.75, 0.5, 0.25 and 0, which
                // makes four spawns.
                if (this.emitterSettings.EmitMode == EffectKind.kParticleEmissionContinuousMode_Reset)
                {
                    this.accumulator = frameTime;
                }
                Geometry.Vector2 current = this.node.Slots.Metrics.Point;
                Geometry.Vector2 previous = this.node.Slots.PreviousPoint;
                // total is the time gathered this frame. It is used to spread each spawn along the
                // node's motion.
                float total = this.accumulator;
                float interval = frameTime / (float)this.emitterSettings.SpawnRate;
                // Each pass spawns one particle that is already overshoot old. shift moves it from
                // the current node point back toward the previous one in the proportion overshoot
                // / total. With total 1 and overshoot 0.75 it sits three quarters of the way back.
                while (this.accumulator >= interval)
                {
                    float overshoot = this.accumulator - interval;
                    Geometry.Vector2 shift = previous;
                    shift.Subtract(current);
                    shift.Scale(overshoot / total);
                    particle = this.PeekFree();
                    // Spawn sets the particle up and advances it by overshoot, and the particle is
                    // taken from the pool only if it survives that. When the pool is empty the
                    // interval is still consumed, so surplus spawns are dropped, not deferred.
                    if (particle != null && particle.Spawn(this.random, overshoot, shift))
                    {
                        particle = this.PopFree();
                        if (this.tail == null)
                        {
                            this.head = this.tail = particle;
                        }
                        else if (this.sortMode == SpaceKind.kParticleSpawnPosition_TopDown)
                        {
                            this.tail.InsertAfter(particle);
                            this.tail = particle;
                        }
                        else
                        {
                            particle.Next = this.head;
                            this.head.Previous = particle;
                            this.head = particle;
                            particle.Previous = null;
                        }
                    }
                    // Consuming one interval per pass carries the remainder into later frames.
                    // Example: rate 0.5 with frame duration 1 gives interval 2, so a particle
                    // spawns every second frame.
                    this.accumulator -= interval;
                }
                this.emitting = keepEmitting;
            }
        }

        /// <summary>
        /// The pooled transform is overwritten for each particle with the particle matrix, combined
        /// with the node's local transform through PreMultiply. The color is then tinted by the
        /// parent node's blend color.
        /// </summary>
        private void Draw(IDrawable drawable)
        {
            Geometry.ITransform transform = drawable.GetTransform();
            for (ParticleEmitter.Particle particle = this.head; particle != null; particle = particle.Next)
            {
                transform.CopyFrom(particle.Matrix);
                transform.PreMultiply(this.node.Slots.LocalTransform);
                Geometry.Color32 color = particle.Color;
                color.Modulate(this.node.Parent.Slots.Blend);
                this.effect.Emit(this.node.ElementId, transform, color);
            }
        }

        private ParticleEffect effect;

        private SceneNode node;

        private ParticleEmitter.Particle head;

        private ParticleEmitter.Particle tail;

        private ParticleEmitter.Particle freeList;

        private bool emitting;

        private bool scaleWithNode;

        /// <summary>
        /// Seeded from the millisecond field of the current time, a value from 0 to 999.
        /// </summary>
        private System.Random random = new System.Random(System.DateTime.Now.Millisecond);

        private SurfaceKind angleMode;

        private SpaceKind sortMode;

        private TargetKind emitShape;

        private EmitterSettings emitterSettings;

        private PointState pointState;

        private float accumulator;

        /// <summary>
        /// One pooled particle whose links belong to whichever list holds it. Spawn fixes its
        /// lifetime, offset, two velocity terms, rotation, scale, tint and alignment. Advance
        /// recomputes Color and Matrix from those values and the age.
        /// </summary>
        internal class Particle
        {
            public ParticleEmitter.Particle Previous
            {
                get
                {
                    return this.previous;
                }

                set
                {
                    this.previous = value;
                }
            }

            public ParticleEmitter.Particle Next
            {
                get
                {
                    return this.next;
                }

                set
                {
                    this.next = value;
                }
            }

            public Geometry.Color32 Color
            {
                get
                {
                    return this.color;
                }

                private set
                {
                    this.color = value;
                }
            }

            public Geometry.ITransform Matrix
            {
                get
                {
                    return this.matrix;
                }

                private set
                {
                    this.matrix = value;
                }
            }

            /// <summary>
            /// Each particle keeps its own factory transform and reuses it for every life.
            /// </summary>
            public Particle(ParticleEmitter owner)
            {
                this.owner = owner;
                this.Matrix = SessionController.Instance.Factory.GetTransform();
            }

            /// <summary>
            /// Returns false when elapsedTime already reaches the new lifetime, for example when
            /// both lifetime bounds are 0.
            /// </summary>
            public bool Spawn(System.Random random, float elapsedTime, Geometry.Vector2 shift)
            {
                ParticleSettings settings = this.owner.effect.Settings;
                int minLifetime = settings.MinLifetime;
                int maxLifetime = settings.MaxLifetime;
                // Random.Next excludes its upper bound, so the defaults 10 and 13 give 10, 11 or
                // 12 frames and equal bounds give exactly that value. Swapped bounds are
                // reordered. The frame count is then converted to time with the frame duration.
                this.lifetime = ((maxLifetime >= minLifetime) ? random.Next(minLifetime, maxLifetime) : random.Next(maxLifetime, minLifetime)) * SessionController.Instance.CurrentProject.Song.FrameDuration;
                if (elapsedTime >= this.lifetime)
                {
                    return false;
                }
                // Random rotation in degrees within [-RotationRange, RotationRange). Random size
                // factor between 1 and ScaleRange: ScaleRange 3 gives [1, 3), and the default 1
                // always gives 1.
                this.rotation = (float)random.NextDouble() * settings.RotationRange * 2f - settings.RotationRange;
                float size = (float)random.NextDouble() * (settings.ScaleRange - 1f) + 1f;
                this.scale.Set(size, size);
                SceneNode node = this.owner.node;
                Geometry.ITransform transform = node.Transform;
                // Mapping the origin and the two unit axes through the node transform gives the
                // node's position and its angle (center to axisX). The center-to-axisX and
                // center-to-axisY distances give its scale along each axis.
                Geometry.Vector2 center = transform.Transform(Geometry.Vector2.Zero);
                Geometry.Vector2 axisX = transform.Transform(new Geometry.Vector2(1f, 0f));
                Geometry.Vector2 axisY = transform.Transform(new Geometry.Vector2(0f, 1f));
                float nodeAngle = GeometryUtil.AngleBetween(center, axisX);
                Geometry.Vector2 origin = node.Instance.GetSize();
                // The node's blend color at spawn time tints the particle for its whole life.
                this.tint = node.Slots.Blend;
                // A node scaled by 2 along X doubles the X size of every new particle.
                if (this.owner.scaleWithNode)
                {
                    this.scale.X = this.scale.X * (float)GeometryUtil.Distance(center, axisX);
                    this.scale.Y = this.scale.Y * (float)GeometryUtil.Distance(center, axisY);
                }
                this.alignToPath = false;
                switch (this.owner.angleMode)
                {
                case SurfaceKind.kParticleMotionLocalSpace:
                    this.rotation += nodeAngle;
                    break;
                case SurfaceKind.kParticleMotionWorldSpace_Draw:
                    this.alignToPath = true;
                    break;
                }
                // Builds the spawn area: the unit square scaled by the emitter origin, then the
                // node's local transform, then shifted by the negated start pivot. A point from
                // the unit square is mapped through it: random for Random, its centre (0.5, 0.5)
                // for Center.
                MatrixPool.Instance.Scoped(delegate (IDrawable drawable)
                {
                    Geometry.ITransform scaling = drawable.GetTransform();
                    Geometry.ITransform translation = drawable.GetTransform();
                    Geometry.ITransform local = drawable.GetTransform();
                    node.ResetTransform(local);
                    scaling.Scale(origin);
                    Geometry.Vector2 pivot = this.EvaluateDirection(settings, 0f);
                    pivot.Scale(-1f);
                    translation.Translate(pivot);
                    local.Multiply(translation);
                    local.PreMultiply(scaling);
                    switch (this.owner.emitShape)
                    {
                    case TargetKind.kParticleSpawnDir_Random:
                        this.offset = local.Transform(new Geometry.Vector2((float)random.NextDouble(), (float)random.NextDouble()));
                        break;
                    case TargetKind.kParticleSpawnDir_Center:
                        this.offset = local.Transform(new Geometry.Vector2(0.5f, 0.5f));
                        break;
                    }
                });
                // Moves the spawn point back along this frame's node motion.
                this.offset.Add(shift);
                float angleOffset = 0f;
                // The lambda captures angleOffset as a variable, not a value, so setting it before
                // each call picks the extra rotation: the node angle for the start velocity, none
                // for the target. Each call scales the vector by a random factor between 1 and
                // variance. It then rotates it by a random angle within ±spread degrees, with
                // angleOffset added after the degree-to-radian conversion.
                Geometry.TernaryFunction<Geometry.Vector2, float, float, Geometry.Vector2> randomizeVelocity = delegate (Geometry.Vector2 velocity, float spread, float variance)
                {
                    velocity.Scale((variance - 1f) * (float)random.NextDouble() + 1f);
                    double angle = spread * 2f * (float)random.NextDouble() - spread;
                    angle = angle * Math.PI / 180.0 + (double)angleOffset;
                    float sin = (float)Math.Sin(angle);
                    float cos = (float)Math.Cos(angle);
                    // Standard 2D rotation (x cos − y sin, x sin + y cos). Example: (10, 0) at
                    // angle π/2 becomes about (0, 10).
                    return new Geometry.Vector2(velocity.X * cos - velocity.Y * sin, velocity.X * sin + velocity.Y * cos);
                };
                EmitterSettings emitterSettings = this.owner.emitterSettings;
                angleOffset = nodeAngle;
                this.startPosition = randomizeVelocity(emitterSettings.BaseVelocity, emitterSettings.SpreadAngle, emitterSettings.SpeedVariance);
                angleOffset = 0f;
                this.endPosition = randomizeVelocity(emitterSettings.TargetVelocity, emitterSettings.TargetSpread, emitterSettings.TargetSpeedVariance);
                // Restarting age at 0 and advancing by elapsedTime gives the particle its
                // overshoot age and computes its first color and matrix.
                this.age = 0f;
                return this.Advance(elapsedTime);
            }

            /// <summary>
            /// Blends the curve's Start to End by the weight its keys give for progress. Vector2 is
            /// a struct, since CurveTrack requires one, so these steps change only the local copy.
            /// Spawn uses the value at 0 as the spawn pivot; UpdateVisual uses the value at the
            /// current progress.
            /// </summary>
            private Geometry.Vector2 EvaluateDirection(ParticleSettings settings, float progress)
            {
                ParticleSettings.CurveTrack<Geometry.Vector2> curve = settings.DirectionCurve;
                Geometry.Vector2 value = curve.End;
                value.Subtract(curve.Start);
                value.Scale(CurvePoint.Evaluate(progress, curve.Keys));
                value.Add(curve.Start);
                return value;
            }

            /// <summary>
            /// Sets Color and Matrix for progress in [0, 1). Size is the VelocityCurve blend times
            /// the particle's own scale, and the pivot comes from DirectionCurve.
            /// </summary>
            private void UpdateVisual(float progress, Geometry.Vector2 position)
            {
                ParticleSettings settings = this.owner.effect.Settings;
                ParticleSettings.CurveTrack<Geometry.Vector2> velocityCurve = settings.VelocityCurve;
                Geometry.Vector2 size = velocityCurve.End;
                size.Subtract(velocityCurve.Start);
                size.Scale(CurvePoint.Evaluate(progress, velocityCurve.Keys));
                size.Add(velocityCurve.Start);
                size.Multiply(this.scale);
                Geometry.Vector2 pivot = this.EvaluateDirection(settings, progress);
                ParticleSettings.CurveTrack<Geometry.Color32> colorCurve = settings.ColorCurve;
                Geometry.Color32 from = colorCurve.Start;
                Geometry.Color32 to = colorCurve.End;
                float weight = CurvePoint.Evaluate(progress, colorCurve.Keys);
                // Each channel is from + (to − from) × weight, truncated toward zero. Example: 255
                // to 0 at weight 0.5 gives −127.5, truncated to −127, plus 255 = 128.
                Geometry.Color32 color = new Geometry.Color32((byte)((int)((to.Red - from.Red) * weight) + from.Red), (byte)((int)((to.Green - from.Green) * weight) + from.Green), (byte)((int)((to.Blue - from.Blue) * weight) + from.Blue), (byte)((int)((to.Alpha - from.Alpha) * weight) + from.Alpha));
                color.Modulate(this.tint);
                this.Color = color;
                float angle = 0f;
                // Aligned particles face from the current point toward where they will be half a
                // frame later. Others use the blended rotation curve plus the spawn rotation,
                // reduced modulo 360 (which keeps the sign) and converted to radians. Example:
                // curve 0 to 90 at weight 0.5 gives 45, plus 20 is 65 degrees, about 1.134
                // radians.
                if (this.alignToPath)
                {
                    Geometry.Vector2 ahead = this.PositionAt(this.age + SessionController.Instance.CurrentProject.Song.FrameDuration * 0.5f);
                    angle = GeometryUtil.AngleBetween(position, ahead);
                }
                else
                {
                    ParticleSettings.CurveTrack<float> rotationCurve = settings.RotationCurve;
                    angle = (rotationCurve.End - rotationCurve.Start) * CurvePoint.Evaluate(progress, rotationCurve.Keys) + rotationCurve.Start;
                    angle = (angle + this.rotation) % 360f;
                    angle = angle / 180f * (float)Math.PI;
                }
                GeometryUtil.ComposeTransform(this.Matrix, pivot, size, angle, position);
            }

            /// <summary>
            /// With f = time / lifetime clamped to [0, 1], S = startPosition and E = endPosition,
            /// the steps give offset + 2f·S + f²·(E − S). That is a quadratic Bézier from offset
            /// through control point offset + S to offset + S + E. Example: S (10, 0), E (0, 0) and
            /// f 0.5 give offset + (7.5, 0). The clamp holds the end point for look-ahead times
            /// past the lifetime.
            /// </summary>
            private Geometry.Vector2 PositionAt(float time)
            {
                float factor = Math.Min(1f, Math.Max(0f, time / this.lifetime));
                Geometry.Vector2 start = this.startPosition;
                start.Scale(factor);
                Geometry.Vector2 end = this.endPosition;
                end.Scale(factor);
                end.Add(this.startPosition);
                Geometry.Vector2 position = end;
                position.Subtract(start);
                position.Scale(factor);
                position.Add(start);
                position.Add(this.offset);
                return position;
            }

            /// <summary>
            /// Returns false once age reaches lifetime, without updating visuals. A spawned
            /// particle always has a lifetime above its starting age of at least 0, so the division
            /// below is by a positive value and progress stays below 1.
            /// </summary>
            public bool Advance(float delta)
            {
                this.age += delta;
                if (this.age >= this.lifetime)
                {
                    return false;
                }
                Geometry.Vector2 position = this.PositionAt(this.age);
                float progress = this.age / this.lifetime;
                this.UpdateVisual(progress, position);
                return true;
            }

            /// <summary>
            /// Links particle right after this one; the caller moves the list's tail if needed.
            /// </summary>
            public void InsertAfter(ParticleEmitter.Particle particle)
            {
                particle.Next = this.Next;
                particle.Previous = this;
                if (this.Next != null)
                {
                    this.Next.Previous = particle;
                }
                this.Next = particle;
            }

            /// <summary>
            /// Joins the two neighbours and clears both links. The owner's head and tail are left
            /// to the caller.
            /// </summary>
            public void Unlink()
            {
                if (this.Previous != null)
                {
                    this.Previous.Next = this.Next;
                }
                if (this.Next != null)
                {
                    this.Next.Previous = this.Previous;
                }
                this.Next = null;
                this.Previous = null;
            }

            private Geometry.Color32 tint;

            private float lifetime;

            private float age;

            private ParticleEmitter owner;

            /// <summary>
            /// Holds the randomized BaseVelocity; PositionAt uses it as the first path term.
            /// </summary>
            public Geometry.Vector2 startPosition;

            /// <summary>
            /// Holds the randomized TargetVelocity; PositionAt uses it as the second path term.
            /// </summary>
            public Geometry.Vector2 endPosition;

            /// <summary>
            /// Spawn point plus motion shift; the path starts here.
            /// </summary>
            public Geometry.Vector2 offset;

            private float rotation;

            /// <summary>
            /// Random size factor from ScaleRange, multiplied by the node's axis scale when
            /// scaleWithNode was set at spawn.
            /// </summary>
            private Geometry.Vector2 scale;

            private bool alignToPath;

            private ParticleEmitter.Particle previous;

            private ParticleEmitter.Particle next;

            private Geometry.Color32 color;

            private Geometry.ITransform matrix;
        }
    }
}
