using Geometry;
using Microsoft.DirectX;
using Vector2 = Geometry.Vector2;
namespace Rendering
{
    /// <summary>
    /// Direct3D的变换矩阵
    /// </summary>
    internal class TransformMatrix : ITransform
    {
        // 变换矩阵
        private Matrix matrix;
        /// <summary>
        /// 变换矩阵
        /// </summary>
        internal Matrix Matrix { get { return matrix; } set { matrix = value; } }
        /// <summary>
        /// 初始化的变换
        /// </summary>
        public TransformMatrix() { }
        /// <summary>
        /// 缩放
        /// </summary>
        /// <param name="x">横向缩放比率</param>
        /// <param name="y">纵向缩放比率</param>
        public void Scale(float x, float y)
        {
            // Scale on a Matrix replaces the whole matrix with a scaling matrix rather than
            // combining with it.
            matrix.Scale(x, y, 1);
        }
        /// <summary>
        /// 缩放
        /// </summary>
        /// <param name="value">各个方向的缩放比率</param>
        public void Scale(Vector2 value)
        {
            matrix.Scale(value.X, value.Y, 1);
        }
        /// <summary>
        /// 平行移动
        /// </summary>
        /// <param name="x">横轴方向的移动值</param>
        /// <param name="y">纵轴方向的移动值</param>
        public void Translate(float x, float y)
        {
            // Also replaces the whole matrix.
            matrix.Translate(x, y, 0);
        }
        /// <summary>
        /// 平行移动
        /// </summary>
        /// <param name="value">各个方向的移动值</param>
        public void Translate(Vector2 value)
        {
            matrix.Translate(value.X, value.Y, 0);
        }
        /// <summary>
        /// 绕Z轴旋转
        /// </summary>
        /// <param name="angle">旋转角弧度</param>
        public void Rotate(float angle)
        {
            // Replaces the matrix with a pure Z rotation.
            matrix.RotateZ(angle);
        }
        /// <summary>
        /// 使坐标偏移到指定的位置
        /// </summary>
        /// <param name="x">期盼偏移到的横轴坐标位置</param>
        /// <param name="y">期盼偏移到的纵轴坐标位置</param>
        public void Offset(float x, float y)
        {
            // The matrix is reset to identity first, so earlier scaling or rotation is lost.
            LoadIdentity();
            // M31 and M32 are the third row; with Direct3D row vectors they act as a translation
            // only for two-component texture coordinates, as used with Texture0.
            matrix.M31 = x;
            matrix.M32 = y;
        }
        /// <summary>
        /// 使坐标偏移到指定的位置
        /// </summary>
        /// <param name="value">期盼偏移到的坐标位置</param>
        public void Offset(Vector2 value)
        {
            LoadIdentity();
            matrix.M31 = value.X;
            matrix.M32 = value.Y;
        }
        /// <summary>
        /// 取变换矩阵反转
        /// </summary>
        public void Invert()
        {
            // A singular matrix cannot be inverted.
            matrix = Matrix.Invert(matrix);
        }
        /// <summary>
        /// 单位化
        /// </summary>
        public void LoadIdentity()
        {
            matrix = Matrix.Identity;
        }
        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="other">复制来源</param>
        public void CopyFrom(ITransform other)
        {
            TransformMatrix source = (TransformMatrix)other;
            matrix = source.Matrix;
        }
        /// <summary>
        /// 前乘
        /// </summary>
        /// <param name="other">与之相乘的变换</param>
        public void PreMultiply(ITransform other)
        {
            TransformMatrix source = (TransformMatrix)other;
            // With Direct3D row vectors, source is applied before this matrix.
            matrix = source.Matrix * matrix;
        }
        /// <summary>
        /// 后乘
        /// </summary>
        /// <param name="other">与之相乘的变换</param>
        public void Multiply(ITransform other)
        {
            TransformMatrix source = (TransformMatrix)other;
            // Appends: this matrix is applied first, then source.
            matrix *= source.Matrix;
        }
        /// <summary>
        /// 对坐标进行变换转换
        /// </summary>
        /// <param name="point">待变换的坐标</param>
        /// <returns>变换后的坐标</returns>
        public Vector2 Transform(Vector2 point)
        {
            // TransformCoordinate divides by w, so projective matrices are handled.
            Microsoft.DirectX.Vector2 result = Microsoft.DirectX.Vector2.TransformCoordinate(new Microsoft.DirectX.Vector2(point.X, point.Y), matrix);
            return new Vector2(result.X, result.Y);
        }
    }
}
