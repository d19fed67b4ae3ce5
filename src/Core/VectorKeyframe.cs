/*
 * Blendable keyframe of three 2D points, A, B and C. Apply reads them from a value reader in that
 * order, Assign and Merge copy all three from another keyframe, and Duplicate builds a new
 * keyframe through the copy constructor, which uses Assign.
 */
using Geometry;

namespace Core {
    public class VectorKeyframe : IBlendable {
        private Vector2 pointA;
        private Vector2 pointB;
        private Vector2 pointC;
        public Vector2 PointA {
            get {return pointA;}
            set {pointA = value;}
        }
        public Vector2 PointB {
            get {return pointB;}
            set {pointB = value;}
        }
        public Vector2 PointC {
            get {return pointC;}
            set {pointC = value;}
        }
        
        
        public VectorKeyframe() {
            // A new keyframe starts with all three points at zero.
            PointA = Vector2.Zero;
            PointB = Vector2.Zero;
            PointC = Vector2.Zero;
        }
        
        public VectorKeyframe(VectorKeyframe coord) {
            Assign(coord);
        }
        
        public IBlendable Duplicate() {
            return new VectorKeyframe(this);
        }
        
        public void Assign(IBlendable coord) {
            // The cast throws InvalidCastException for any other IBlendable.
            VectorKeyframe value = (VectorKeyframe) coord;
            
            PointA = value.PointA;
            PointB = value.PointB;
            PointC = value.PointC;
        }
        
        public void Merge(IBlendable coord) {
            Assign(coord);
        }
        
        public void Blend(IBlendable arg1, IBlendable arg2, float arg3) {
            // Each point becomes (first - second) * arg3 + second, so arg3 = 0 gives the second
            // keyframe and 1 gives the first; with (8,0), (0,4) and 0.25 the result is (2,3).
            BinaryFunction<Vector2, Vector2, Vector2> def = delegate(Vector2 arg1val, Vector2 arg1val2) {
                arg1val.Subtract(arg1val2);
                arg1val.Scale(arg3);
                arg1val.Add(arg1val2);
                return arg1val;
            };
            
            VectorKeyframe val1 = (VectorKeyframe) arg1;
            VectorKeyframe val2 = (VectorKeyframe) arg2;
            
            PointA = def(val1.PointA, val2.PointA);
            PointB = def(val1.PointB, val2.PointB);
            PointC = def(val1.PointC, val2.PointC);
        }
        
        
        
        public void Apply(IValueReader br) {
            PointA = ReaderExtensions.ReadVector2(br);
            PointB = ReaderExtensions.ReadVector2(br);
            PointC = ReaderExtensions.ReadVector2(br);
        }
    }
}
