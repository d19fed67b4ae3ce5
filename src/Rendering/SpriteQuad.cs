using System.Drawing;
using Core;
using Rendering;
using Geometry;
using Microsoft.DirectX;
using Vector2 = Geometry.Vector2;
using Microsoft.DirectX.Direct3D;
namespace Rendering
{
    /// <summary>
    /// 适于2D多边形绘制的图形器
    /// </summary>
    public class SpriteQuad : IBatch, System.IDisposable
    {
        // 顶点缓冲
        private VertexBuffer vertexBuffer;
        // 材质
        private Material material;
        //贴图
        private Texture texture;
        // 贴图左上角在纹理坐标中的位置
        private Vector2 textureOffset;
        // 绘制区域的大小
        private Vector2 drawSize;
        // 贴图完整长度
        private Vector2 textureSize;
        // 顶点缓冲是否已经过期
        private bool verticesDirty;
        /// <summary>
        /// 绘制区域的大小
        /// </summary>
        public Vector2 SourceSize { get { return drawSize; } }
        /// <summary>
        /// 构建
        /// </summary>
        public SpriteQuad()
        {
            // One Managed-pool buffer of four position+texcoord vertices is reused for every draw;
            // Managed lets Direct3D restore it after a device reset.
            vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, RenderingPlatform.Direct3DDevice, 0,
                VertexFormats.Position | VertexFormats.Texture1, Pool.Managed);
        }
        /// <summary>
        /// 设置贴图和完整长度
        /// </summary>
        /// <param name="image">贴图</param>
        /// <param name="fullSize">贴图完整长度</param>
        public void SetTexture(Texture image, Vector2 fullSize)
        {
            // UpdateVertices divides by textureSize, so the vertices are rebuilt on the next Draw.
            texture = image;
            textureSize = fullSize;
            verticesDirty = true;
        }
        /// <summary>
        /// 设置贴图
        /// </summary>
        /// <param name="source">带有完整长度的贴图</param>
        public void SetTexture(TextureBase source)
        {
            // Whether there is a texture decides the texture span, so the vertices are rebuilt.
            verticesDirty = true;
            // A null source clears the texture but keeps the previous textureSize.
            if (source == null)
            {
                texture = null;
                return;
            }
            // The cast throws if source is any other TextureBase type.
            texture = ((TextureAsset)source).Texture;
            textureSize.Set(source.Size.X, source.Size.Y);
        }
        /// <summary>
        /// 设置绘制区域的大小
        /// </summary>
        /// <param name="size">绘制区域的大小</param>
        public void SetSize(Vector2 size)
        {
            // Only flags the vertices; the buffer is rebuilt lazily on the next Draw.
            drawSize = size;
            verticesDirty = true;
        }
        /// <summary>
        /// 设置贴图左上角的纹理坐标
        /// </summary>
        /// <param name="offset">贴图左上角的坐标</param>
        public void SetOffset(Vector2 offset)
        {
            textureOffset = offset;
            verticesDirty = true;
        }
        /// <summary>
        /// 更新顶点缓冲
        /// </summary>
        private void UpdateVertices()
        {
            // With no texture the span stays zero, so all four texture coordinates collapse onto
            // textureOffset.
            Vector2 span = Vector2.Zero;
            if (texture != null)
            {
                // Span is the drawn area as a fraction of the full texture, e.g. a 64 wide area on
                // a 256 texture gives 0.25.
                span.X = drawSize.X / textureSize.X;
                span.Y = drawSize.Y / textureSize.Y;
            }
            Vector2 position = new Vector2();
            Vector2 coordinate = new Vector2();
            CustomVertex.PositionTextured[] vertices = new CustomVertex.PositionTextured[4];
            // Corners go (0,0),(1,0),(1,1),(0,1), so position runs 0..drawSize and coordinate runs
            // textureOffset..textureOffset+span.
            for (int index = 0; index < 4; index++)
            {
                position.Set(drawSize);
                position.Multiply(QuadCorners.Corners[index]);
                coordinate.Set(span);
                coordinate.Multiply(QuadCorners.Corners[index]);
                coordinate.Add(textureOffset);
                vertices[index] = new CustomVertex.PositionTextured(position.X, position.Y, 0, coordinate.X, coordinate.Y);
            }
            // Lock sizes of zero lock the whole buffer; all four vertices are rewritten each time.
            Microsoft.DirectX.GraphicsStream stream = vertexBuffer.Lock(0, 0, 0);
            stream.Write(vertices);
            vertexBuffer.Unlock();
        }
        /// <summary>
        /// 绘制图像
        /// </summary>
        /// <param name="layer">绘制深度</param>
        /// <param name="transform">绘制变换，绘制在此之前会被矩阵化</param>
        /// <param name="color">绘制颜色的设定</param>
        /// <param name="textureMatrix">额外的贴图变换，直接矩阵化</param>
        private void Draw(int layer, ITransform transform, Color32 color, Matrix textureMatrix)
        {
            // Rebuild before binding the stream so the draw never uses stale vertices.
            if (verticesDirty)
            {
                UpdateVertices();
                verticesDirty = false;
            }
            Device device = RenderingPlatform.Direct3DDevice;
            device.SetTexture(0, texture);
            // Throws if transform is not a TransformMatrix; layer is not used in this method.
            device.Transform.World = ((TransformMatrix)transform).Matrix;
            device.Transform.Texture0 = textureMatrix;
            // The tint is applied through the material's diffuse and ambient colour.
            material.Diffuse = material.Ambient = Color.FromArgb(color.ArgbValue);
            device.Material = material;
            device.SetStreamSource(0, vertexBuffer, 0);
            device.VertexFormat = VertexFormats.Position | VertexFormats.Texture1;
            // Two triangles fanned from vertex 0 cover the quad, which relies on the corner order
            // in QuadCorners.
            device.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
        }
        /// <summary>
        /// 绘图
        /// </summary>
        /// <param name="layer">绘制深度</param>
        /// <param name="transform">绘制变换，会预先矩阵化</param>
        /// <param name="color">绘制颜色的设定</param>
        public void Draw(int layer, ITransform transform, Color32 color)
        {
            Draw(layer, transform, color, Matrix.Identity);
        }
        /// <summary>
        /// 绘图
        /// </summary>
        /// <param name="layer">绘制深度</param>
        /// <param name="transform">绘制变换 会预先矩阵化</param>
        /// <param name="color">绘制颜色的设定</param>
        /// <param name="textureTransform">额外的贴图变换 会预先矩阵化</param>
        public void Draw(int layer, ITransform transform, Color32 color, ITransform textureTransform)
        {
            Draw(layer, transform, color, ((TransformMatrix)textureTransform).Matrix);
        }
        /// <summary>
        /// 释放顶点缓冲
        /// </summary>
        public void Dispose()
        {
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }
        }
    }
}
