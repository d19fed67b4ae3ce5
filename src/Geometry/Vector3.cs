/*
 * Mutable three-component float vector whose methods change the vector in place, one component at
 * a time.
 */
namespace Geometry
{
    public struct Vector3
    {
        public float X;

        public float Y;

        public float Z;

        public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// Because this is a struct, these methods change only the copy they are called on; calling
        /// them on a value returned by a property, or on the readonly Zero, leaves the source
        /// unchanged. Divide follows IEEE float rules, so a zero component gives infinity or NaN.
        /// </summary>
        public void Subtract(Vector3 a)
        {
            X -= a.X;
            Y -= a.Y;
            Z -= a.Z;
        }

        public void Add(Vector3 a)
        {
            X += a.X;
            Y += a.Y;
            Z += a.Z;
        }

        public void Multiply(Vector3 a)
        {
            X *= a.X;
            Y *= a.Y;
            Z *= a.Z;
        }

        public void Divide(Vector3 a)
        {
            X /= a.X;
            Y /= a.Y;
            Z /= a.Z;
        }

        public void Scale(float d)
        {
            X *= d;
            Y *= d;
            Z *= d;
        }
    }
}
