namespace Core
{
    /// <summary>
    /// A short integer paired with a toggle. Merge replaces both values and Blend leaves them
    /// unchanged.
    /// </summary>
    public class IntAndRefValue : IBlendable
    {
        private int intValue;
        private Toggle refValue;

        public int IntValue
        {
            get
            {
                return intValue;
            }
            set
            {
                intValue = value;
            }
        }

        public Toggle RefValue
        {
            get
            {
                return refValue;
            }
            set
            {
                refValue = value;
            }
        }

        public IntAndRefValue()
        {
        }

        public IBlendable Duplicate()
        {
            IntAndRefValue copy = new IntAndRefValue();
            copy.Assign(this);
            return copy;
        }

        public void Assign(IBlendable other)
        {
            IntAndRefValue source = (IntAndRefValue)other;
            IntValue = source.IntValue;
            RefValue = source.RefValue;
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
            // Reads a short first and then the toggle; the order matches the stored layout.
            IntValue = reader.ReadShort();
            RefValue = reader.Read<Toggle>();
        }
    }
}
