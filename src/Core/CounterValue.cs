/*
 * Blendable holder for one integer. Apply reads it as an int from a value reader, Duplicate makes
 * a separate holder with the same number, and Assign and Merge copy another CounterValue's number.
 */
namespace Core {
    public class CounterValue : IBlendable {
        private int storedValue;
        public int Value {
            get {return storedValue;}
            set {storedValue = value;}
        }

        public CounterValue() {}
        public CounterValue(int value) {Value = value;}
        
        /// <summary>
        /// Throws InvalidCastException if the argument is not a CounterValue.
        /// </summary>
        public void Assign(IBlendable arg) {
            Value = ((CounterValue) arg).Value;
        }
        
        /// <summary>
        /// Merge replaces the number outright, so nothing of the old value survives.
        /// </summary>
        public void Merge(IBlendable arg) {
            Assign(arg);
        }
        
        public void Apply(IValueReader br) {
            Value = br.ReadInt();
        }
        
        public IBlendable Duplicate() {
            return new CounterValue(Value);
        }
        
        public void Blend(IBlendable arg1, IBlendable arg2, float arg3) {
        }
    }
}
