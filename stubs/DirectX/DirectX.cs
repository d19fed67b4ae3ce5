// Stand-in for Managed DirectX 1.1, namespace Microsoft.DirectX: the exception, vectors, matrix
// math (done for real through System.Numerics) and the vertex stream PraToAvi uses.
using System;
using System.IO;
using System.Numerics;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException() { }
        public DirectXException(string message) : base(message) { }
    }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }

        /// <summary>Transforms (x, y, 0, 1) by the matrix and divides by w.</summary>
        public static Vector2 TransformCoordinate(Vector2 source, Matrix m)
        {
            float x = source.X * m.M11 + source.Y * m.M21 + m.M41;
            float y = source.X * m.M12 + source.Y * m.M22 + m.M42;
            float w = source.X * m.M14 + source.Y * m.M24 + m.M44;
            return new Vector2(x / w, y / w);
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        internal System.Numerics.Vector3 ToNumerics() { return new System.Numerics.Vector3(X, Y, Z); }
    }

    /// <summary>Row-vector 4x4 matrix, laid out as Direct3D's.</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity { get { return From(Matrix4x4.Identity); } }

        public void Scale(float x, float y, float z) { this = From(Matrix4x4.CreateScale(x, y, z)); }
        public void Translate(float x, float y, float z) { this = From(Matrix4x4.CreateTranslation(x, y, z)); }
        public void RotateZ(float angle) { this = From(Matrix4x4.CreateRotationZ(angle)); }

        public static Matrix Invert(Matrix source)
        {
            Matrix4x4 result;
            if (!Matrix4x4.Invert(source.ToNumerics(), out result))
                throw new DirectXException("The matrix cannot be inverted.");
            return From(result);
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return From(left.ToNumerics() * right.ToNumerics());
        }

        public static Matrix OrthoOffCenterLH(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix m = Identity;
            m.M11 = 2 / (right - left);
            m.M22 = 2 / (top - bottom);
            m.M33 = 1 / (zFar - zNear);
            m.M41 = (left + right) / (left - right);
            m.M42 = (top + bottom) / (bottom - top);
            m.M43 = zNear / (zNear - zFar);
            return m;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            System.Numerics.Vector3 e = eye.ToNumerics();
            System.Numerics.Vector3 z = System.Numerics.Vector3.Normalize(at.ToNumerics() - e);
            System.Numerics.Vector3 x = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(up.ToNumerics(), z));
            System.Numerics.Vector3 y = System.Numerics.Vector3.Cross(z, x);
            return From(new Matrix4x4(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -System.Numerics.Vector3.Dot(x, e), -System.Numerics.Vector3.Dot(y, e), -System.Numerics.Vector3.Dot(z, e), 1));
        }

        private Matrix4x4 ToNumerics()
        {
            return new Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        private static Matrix From(Matrix4x4 m)
        {
            return new Matrix {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14, M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34, M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44 };
        }
    }

    /// <summary>The stream a locked vertex buffer hands out; what is written goes nowhere.</summary>
    public class GraphicsStream : MemoryStream
    {
        /// <summary>
        /// Managed DirectX's GraphicsStream.Write(Array) copies the array into the locked buffer's
        /// memory, but this stub discards it and leaves the stream's length and position unchanged,
        /// so nothing written through it can be read back.
        /// </summary>
        public void Write(Array data) { }
    }
}
