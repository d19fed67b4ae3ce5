using Microsoft.DirectX.Direct3D;
using System.Drawing;
using Core;
using Geometry;
using Rendering;
namespace Rendering
{
    /// <summary>
    /// 动态生成的字符
    /// </summary>
    public class Glyph : IPoseTarget
    {
        // 字符的生成器
        private FontRenderer renderer;
        // 在贴图中的位置
        private Vector2 sourceOffset;
        // 完整长度
        private Vector2 atlasSize;
        // 已生成的贴图
        private Texture texture;
        /// <summary>
        /// 完整长度
        /// </summary>
        internal Vector2 AtlasSize { get { return atlasSize; } set { atlasSize = value; } }
        /// <summary>
        /// 已生成的贴图
        /// </summary>
        internal Texture Texture { get { return texture; } set { texture = value; } }
        // 字符的大小
        private Vector2 size;
        // 字符的大小
        public Vector2 Size { get { return size; } private set { size = value; } }
        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="owner">字符的生成器</param>
        /// <param name="image">已生成贴图</param>
        /// <param name="offset">在贴图中的位置</param>
        /// <param name="glyphSize">字符的大小</param>
        internal Glyph(FontRenderer owner, Texture image, Vector2 offset, Vector2 glyphSize) { renderer = owner; Texture = image; sourceOffset = offset; Size = glyphSize; }
        /// <summary>
        /// 绘图
        /// </summary>
        /// <param name="layer">绘制深度</param>
        /// <param name="transform">绘制变换，会预先变化</param>
        /// <param name="style">绘制颜色的设定</param>
        public void Draw(int layer, ITransform transform, Color32 style)
        {
            // Sets the shared quad's state on every call, so draws must not interleave.
            SpriteQuad sprite = (SpriteQuad)renderer.Sprite;
            sprite.SetTexture(Texture, AtlasSize);
            // The three pooled transforms are returned when the scope ends.
            MatrixPool.Instance.Scoped(pool =>
            {
                //生成变换矩阵
                ITransform quad = pool.GetTransform();
                ITransform source = pool.GetTransform();
                ITransform scale = pool.GetTransform();
                // Glyph quad is scaled to pixel size, then placed by the caller's transform.
                quad.Scale(Size);
                // Offset resets to identity, so source holds only the atlas position.
                source.Offset(sourceOffset);
                scale.Scale(Size);
                quad.Multiply(transform);
                // The unit texture coordinates are scaled to pixel size, then offset; the sprite's
                // span is zero only without a texture.
                source.PreMultiply(scale);
                // 绘制
                sprite.Draw(layer, quad, style, source);
            });
        }
    }
}
