/*
 * Holds the per-effect look and lifetime of particles. It has four curve tracks, each blending a
 * Start value to an End value by keyed weights, plus random ranges, lifetime bounds in frames and
 * the pool size. ParticleEmitter reads the curves on every Advance, so a changed curve affects
 * particles already in flight. The ranges and lifetime bounds are read only at spawn. Apply fills
 * everything from a stream: first the start and end values and scalars, then the keys of each
 * curve in the same curve order.
 */
using System.Collections.Generic;

namespace Core
{
    public class ParticleSettings : IBlendable
    {
        /// <summary>
        /// Blended per channel by the curve weight, then tinted by the node's blend color from
        /// spawn time.
        /// </summary>
        public ParticleSettings.CurveTrack<Geometry.Color32> ColorCurve
        {
            get
            {
                return this.colorCurve;
            }

            private set
            {
                this.colorCurve = value;
            }
        }

        /// <summary>
        /// Degrees, blended over the life and added to each particle's random spawn rotation. It is
        /// unused for particles aligned to their path.
        /// </summary>
        public ParticleSettings.CurveTrack<float> RotationCurve
        {
            get
            {
                return this.rotationCurve;
            }

            private set
            {
                this.rotationCurve = value;
            }
        }

        /// <summary>
        /// Half-width in degrees of the random spawn rotation: 30 gives values in [−30, 30).
        /// </summary>
        public float RotationRange
        {
            get
            {
                return this.rotationRange;
            }

            set
            {
                this.rotationRange = value;
            }
        }

        /// <summary>
        /// ParticleEmitter uses this blend as the particle's size, multiplied by its random scale.
        /// The default One to One leaves the size at that scale.
        /// </summary>
        public ParticleSettings.CurveTrack<Geometry.Vector2> VelocityCurve
        {
            get
            {
                return this.velocityCurve;
            }

            private set
            {
                this.velocityCurve = value;
            }
        }

        /// <summary>
        /// Upper end of the random size factor, which starts at 1. Values below 1 give factors
        /// between ScaleRange and 1, for example 0.5 gives (0.5, 1].
        /// </summary>
        public float ScaleRange
        {
            get
            {
                return this.scaleRange;
            }

            set
            {
                this.scaleRange = value;
            }
        }

        /// <summary>
        /// Gives the pivot of each particle's transform over its life. Its value at progress 0 also
        /// shifts the spawn area by the opposite amount.
        /// </summary>
        public ParticleSettings.CurveTrack<Geometry.Vector2> DirectionCurve
        {
            get
            {
                return this.directionCurve;
            }

            private set
            {
                this.directionCurve = value;
            }
        }

        /// <summary>
        /// Lifetime bounds in frames. Spawn picks an integer from the lower bound up to but not
        /// including the upper one, and accepts the bounds in either order.
        /// </summary>
        public int MinLifetime
        {
            get
            {
                return this.minLifetime;
            }

            set
            {
                this.minLifetime = value;
            }
        }

        public int MaxLifetime
        {
            get
            {
                return this.maxLifetime;
            }

            set
            {
                this.maxLifetime = value;
            }
        }

        /// <summary>
        /// Pool size of each ParticleEmitter, read once when the emitter is created.
        /// </summary>
        public int MaxParticles
        {
            get
            {
                return this.maxParticles;
            }

            set
            {
                this.maxParticles = value;
            }
        }

        /// <summary>
        /// Defaults: white color, no rotation, size 1, no pivot shift, 10 to 12 frames of life and
        /// a pool of 100 particles.
        /// </summary>
        public ParticleSettings()
        {
            this.ColorCurve = new ParticleSettings.CurveTrack<Geometry.Color32>();
            this.RotationCurve = new ParticleSettings.CurveTrack<float>();
            this.RotationRange = 0f;
            this.VelocityCurve = new ParticleSettings.CurveTrack<Geometry.Vector2>();
            this.ScaleRange = 1f;
            this.DirectionCurve = new ParticleSettings.CurveTrack<Geometry.Vector2>();
            this.ColorCurve.Start = Geometry.Color32.White;
            this.ColorCurve.End = Geometry.Color32.White;
            this.RotationCurve.Start = 0f;
            this.RotationCurve.End = 0f;
            this.VelocityCurve.Start = Geometry.Vector2.One;
            this.VelocityCurve.End = Geometry.Vector2.One;
            this.DirectionCurve.Start = Geometry.Vector2.Zero;
            this.DirectionCurve.End = Geometry.Vector2.Zero;
            this.MinLifetime = 10;
            this.MaxLifetime = 13;
            this.MaxParticles = 100;
        }

        public ParticleSettings(ParticleSettings source) : this()
        {
            this.Assign(source);
        }

        public IBlendable Duplicate()
        {
            return new ParticleSettings(this);
        }

        public void Assign(IBlendable source)
        {
        }

        public void Merge(IBlendable source)
        {
            this.Assign(source);
        }

        public void Blend(IBlendable from, IBlendable to, float weight)
        {
        }

        /// <summary>
        /// Stream layout: all start and end values and scalars first, then the key lists in the
        /// same curve order. A MaxParticles value read here reaches only emitters created
        /// afterward.
        /// </summary>
        public void Apply(IValueReader reader)
        {
            this.ColorCurve.Start = ReaderExtensions.ReadColor(reader);
            this.ColorCurve.End = ReaderExtensions.ReadColor(reader);
            this.RotationCurve.Start = reader.ReadFloat();
            this.RotationCurve.End = reader.ReadFloat();
            this.RotationRange = reader.ReadFloat();
            this.VelocityCurve.Start = ReaderExtensions.ReadVector2(reader);
            this.VelocityCurve.End = ReaderExtensions.ReadVector2(reader);
            this.ScaleRange = reader.ReadFloat();
            this.DirectionCurve.Start = ReaderExtensions.ReadVector2(reader);
            this.DirectionCurve.End = ReaderExtensions.ReadVector2(reader);
            this.MinLifetime = reader.ReadInt();
            this.MaxLifetime = reader.ReadInt();
            this.MaxParticles = reader.ReadInt();
            this.ColorCurve.ReadKeys(reader);
            this.RotationCurve.ReadKeys(reader);
            this.VelocityCurve.ReadKeys(reader);
            this.DirectionCurve.ReadKeys(reader);
        }

        private ParticleSettings.CurveTrack<Geometry.Color32> colorCurve;

        private ParticleSettings.CurveTrack<float> rotationCurve;

        private float rotationRange;

        private ParticleSettings.CurveTrack<Geometry.Vector2> velocityCurve;

        private float scaleRange;

        private ParticleSettings.CurveTrack<Geometry.Vector2> directionCurve;

        private int minLifetime;

        private int maxLifetime;

        private int maxParticles;

        /// <summary>
        /// A Start and End value plus keys whose weight, from CurvePoint.Evaluate, blends between
        /// them. T must be a struct, so Start and End hand out copies that callers can change
        /// freely.
        /// </summary>
        public class CurveTrack<T> where T : struct
        {
            public T Start
            {
                get
                {
                    return this.start;
                }

                set
                {
                    this.start = value;
                }
            }

            public T End
            {
                get
                {
                    return this.end;
                }

                set
                {
                    this.end = value;
                }
            }

            public List<CurvePoint> Keys
            {
                get
                {
                    return this.keys;
                }

                private set
                {
                    this.keys = value;
                }
            }

            /// <summary>
            /// Replaces the keys with a count followed by that many points. A count of 0 or less
            /// leaves the list empty.
            /// </summary>
            public void ReadKeys(IValueReader reader)
            {
                this.Keys.Clear();
                for (int count = reader.ReadInt(), index = 0; index < count; index++)
                {
                    CurvePoint point = new CurvePoint();
                    point.Read(reader);
                    this.Keys.Add(point);
                }
            }

            /// <summary>
            /// Default keys are a point at (0, 0) and a linear point at (1, 1).
            /// </summary>
            public CurveTrack()
            {
                CurvePoint last = new CurvePoint(1f, 1f);
                last.SetCurveType(SortKind.Linear);
                List<CurvePoint> points = new List<CurvePoint>();
                points.Add(new CurvePoint(0f, 0f));
                points.Add(last);
                this.Keys = points;
            }

            private T start;

            private T end;

            private List<CurvePoint> keys;
        }
    }
}
