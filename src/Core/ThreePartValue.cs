/*
 * A blendable value of three enums: a filter, a mask mode and a wrap mode. Assign copies all
 * three. Merge copies a field only when the source's value is nonzero, so zero means unset; for
 * example, a source of (0, 2, 0) changes only Second. Blend does nothing, so these values switch
 * instead of interpolating. Apply reads the three fields in declaration order.
 */
namespace Core
{
    public class ThreePartValue : IBlendable
    {
        private Filter first;
        private MaskMode second;
        private WrapMode third;

        public Filter First
        {
            get
            {
                return first;
            }
            set
            {
                first = value;
            }
        }

        public MaskMode Second
        {
            get
            {
                return second;
            }
            set
            {
                second = value;
            }
        }

        public WrapMode Third
        {
            get
            {
                return third;
            }
            set
            {
                third = value;
            }
        }

        public ThreePartValue()
        {
        }

        public IBlendable Duplicate()
        {
            ThreePartValue copy = new ThreePartValue();
            copy.Assign(this);
            return copy;
        }

        public void Assign(IBlendable other)
        {
            // The cast throws InvalidCastException if other is a different IBlendable type.
            ThreePartValue source = (ThreePartValue)other;
            First = source.First;
            Second = source.Second;
            Third = source.Third;
        }

        public void Merge(IBlendable other)
        {
            ThreePartValue source = (ThreePartValue)other;
            if (source.First != 0)
            {
                First = source.First;
            }
            if (source.Second != 0)
            {
                Second = source.Second;
            }
            if (source.Third != 0)
            {
                Third = source.Third;
            }
        }

        public void Blend(IBlendable end, IBlendable start, float amount)
        {
        }

        public void Apply(IValueReader reader)
        {
            First = reader.Read<Filter>();
            Second = reader.Read<MaskMode>();
            Third = reader.Read<WrapMode>();
        }
    }
}
