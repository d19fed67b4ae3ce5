/*
 * Wraps a LoopState flag set. Merge replaces it as a whole, and Blend does nothing, so the value
 * switches instead of interpolating.
 */
namespace Core
{
    public class FlagsValue : IBlendable
    {
        private LoopState flags;

        public LoopState Flags
        {
            get
            {
                return flags;
            }
            set
            {
                flags = value;
            }
        }

        public bool HasFlags(LoopState mask)
        {
            // True only when every bit in mask is set. A zero mask always returns true.
            return (Flags & mask) == mask;
        }

        public FlagsValue()
        {
        }

        public FlagsValue(LoopState flags)
        {
            Flags = flags;
        }

        public IBlendable Duplicate()
        {
            return new FlagsValue(Flags);
        }

        public void Assign(IBlendable other)
        {
            Flags = ((FlagsValue)other).Flags;
        }

        public void Merge(IBlendable other)
        {
            Assign(other);
        }

        public void Blend(IBlendable end, IBlendable start, float amount)
        {
        }

        public void Apply(IValueReader reader)
        {
            Flags = reader.Read<LoopState>();
        }
    }
}
