/*
 * Maps each ParameterKind to an Element, using one array slot per enum value. Apply fills every
 * slot by reading a short per kind and resolving it through Table. Assign and Merge share the
 * source's Table and copy its element references. Blend does nothing.
 */
using System;
using Geometry;

namespace Core
{
    public class ValueTable : IBlendable
    {
        /// <summary>
        /// SlotCount is the number of ParameterKind values. Casting a kind to int indexes the
        /// array, so the kinds must run from 0 to SlotCount-1.
        /// </summary>
        private static readonly int SlotCount = EnumValues<ParameterKind>.GetValues().Length;

        private ObjectList table;
        private Element[] values = new Element[SlotCount];

        public ObjectList Table
        {
            get
            {
                return table;
            }
            set
            {
                table = value;
            }
        }

        public bool TryEach(BinaryFunction<ParameterKind, Element, bool> predicate)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                // Stops at the first slot for which the predicate returns false. Slots can be null
                // and are passed through as they are.
                if (!predicate((ParameterKind)i, values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public void SetValue(ParameterKind kind, Element value)
        {
            values[(int)kind] = value;
        }

        public Element GetValue(ParameterKind kind)
        {
            return values[(int)kind];
        }

        public ValueTable()
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = null;
            }
        }

        public IBlendable Duplicate()
        {
            ValueTable copy = new ValueTable();
            copy.Assign(this);
            return copy;
        }

        public void Blend(IBlendable end, IBlendable start, float amount)
        {
        }

        public void Assign(IBlendable other)
        {
            ValueTable source = (ValueTable)other;
            Table = source.Table;
            // Array.Copy copies the references, so both tables point to the same Element objects.
            Array.Copy(source.values, values, values.Length);
        }

        public void Merge(IBlendable other)
        {
            Assign(other);
        }

        public void Apply(IValueReader reader)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // Table must be set before Apply. The shorts are read in ParameterKind order, one
                // per slot.
                values[i] = Table.Get(reader.ReadShort());
            }
        }
    }
}
