/*
 * A blendable style record made of a Falloff kind, an animation mode, three blend modes and four
 * integer placement values. Values of this type switch rather than interpolate, because Blend does
 * nothing. Assign copies every field. Merge treats a zero enum value in the source as unset, while
 * the four integers are always taken from the source.
 */
namespace Core
{
    public class CompositeValue : IBlendable
    {
        private Falloff kind;
        private AnimationMode mode;
        private BlendMode start;
        private BlendMode end;
        private BlendMode fill;
        private int width;
        private int height;
        private int left;
        private int top;

        public Falloff Kind
        {
            get
            {
                return kind;
            }
            set
            {
                kind = value;
            }
        }

        public AnimationMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        public BlendMode Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }

        public BlendMode End
        {
            get
            {
                return end;
            }
            set
            {
                end = value;
            }
        }

        public BlendMode Fill
        {
            get
            {
                return fill;
            }
            set
            {
                fill = value;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public int Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
            }
        }

        public int Top
        {
            get
            {
                return top;
            }
            set
            {
                top = value;
            }
        }

        /// <summary>
        /// Kind keeps its default zero value. Mode defaults to Linear and all three blend modes
        /// default to Alpha.
        /// </summary>
        public CompositeValue()
        {
            Mode = AnimationMode.Linear;
            Start = BlendMode.Alpha;
            End = BlendMode.Alpha;
            Fill = BlendMode.Alpha;
        }

        public IBlendable Duplicate()
        {
            // Assign overwrites the constructor defaults, so the copy matches the source field for
            // field.
            CompositeValue copy = new CompositeValue();
            copy.Assign(this);
            return copy;
        }

        public void Blend(IBlendable end, IBlendable start, float amount)
        {
        }

        public void Assign(IBlendable other)
        {
            // The cast throws InvalidCastException if other is any other IBlendable type. The same
            // is true for Merge.
            CompositeValue source = (CompositeValue)other;
            Kind = source.Kind;
            Mode = source.Mode;
            Start = source.Start;
            End = source.End;
            Width = source.Width;
            Height = source.Height;
            Left = source.Left;
            Top = source.Top;
            Fill = source.Fill;
        }

        public void Merge(IBlendable other)
        {
            CompositeValue source = (CompositeValue)other;
            // For example, a source with Kind 0 and Mode Linear leaves this Kind as it is and
            // takes Linear.
            if (source.Kind != 0)
            {
                Kind = source.Kind;
            }
            if (source.Mode != 0)
            {
                Mode = source.Mode;
            }
            if (source.Start != 0)
            {
                Start = source.Start;
            }
            if (source.End != 0)
            {
                End = source.End;
            }
            // The four integers are copied without a zero check, so a source Width of 0 overwrites
            // this Width.
            Width = source.Width;
            Height = source.Height;
            Left = source.Left;
            Top = source.Top;
            if (source.Fill != 0)
            {
                Fill = source.Fill;
            }
        }

        /// <summary>
        /// The read order (Kind, Mode, Start, End, Fill, then Width, Height, Left, Top as shorts)
        /// is the stream layout. It differs from the field order used in Assign.
        /// </summary>
        public void Apply(IValueReader reader)
        {
            Kind = reader.Read<Falloff>();
            Mode = reader.Read<AnimationMode>();
            Start = reader.Read<BlendMode>();
            End = reader.Read<BlendMode>();
            Fill = reader.Read<BlendMode>();
            Width = reader.ReadShort();
            Height = reader.ReadShort();
            Left = reader.ReadShort();
            Top = reader.ReadShort();
        }
    }
}
