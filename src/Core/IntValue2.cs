namespace Core {
    /// <summary>
    /// An integer parameter with no blending: Blend leaves Value unchanged.
    /// </summary>
    public class IntValue2 : IBlendable {
        private int storedValue;
        public int Value {
            get {return storedValue;}
            set {storedValue = value;}
        }

        public IntValue2() {}
        public IntValue2(int time) {Value = time;}
        
        /// <summary>
        /// Throws InvalidCastException if the argument is not an IntValue2.
        /// </summary>
        public void Assign(IBlendable arg) {
            Value = ((IntValue2) arg).Value;
        }
        
        public void Merge(IBlendable arg) {
            Assign(arg);
        }
        
        public void Apply(IValueReader br) {
            Value = br.ReadInt();
        }
        
        public IBlendable Duplicate() {
            return new IntValue2(Value);
        }
        
        public void Blend(IBlendable arg1, IBlendable arg2, float arg3) {
        }
    }
}
