using Microsoft.DirectX.Direct3D;
using System;
using Core;
using Geometry;
using Rendering;
namespace Rendering
{
    /// <summary>
    /// 能够制作具有日文、汉字、英文的2D文字
    /// </summary>
    public class FontRenderer : IEffectHost
    {
        // 文字贴图的生成器
        private GlyphAtlas atlas;
        //已生成的贴图
        private Texture[] textures;
        // 绘制字符用的矩形
        internal IBatch Sprite { get; private set; }
        /// <summary>
        /// 构建
        /// </summary>
        public FontRenderer()
        {
            // One shared quad of unit size draws every glyph; Glyph casts it to SpriteQuad.
            Sprite = SessionController.Instance.Factory.CreateBatch(0);
            Sprite.SetSize(Vector2.One);
            Sprite.SetOffset(Vector2.One);
        }
        /// <summary>
        /// 为要制作字符添加字体
        /// </summary>
        /// <param name="name">字体名</param>
        /// <param name="size">字符大小</param>
        /// <param name="style">字体样式</param>
        /// <returns>字体的特征标号</returns>
        public int Start(string name, float size, LoadOptions style)
        {
            // Stop must have been called first, since it creates the atlas.
            return atlas.GetFontIndex(name, size, style);
        }
        /// <summary>
        /// 初始化要制作的文字
        /// </summary>
        public void Stop()
        {
            atlas = new GlyphAtlas(this);
        }
        /// <summary>
        /// 制作字符
        /// </summary>
        /// <param name="fontIndex">字体的特征标</param>
        /// <param name="character">制作字符</param>
        /// <returns>制作字符对象</returns>
        public IPoseTarget CreateGlyph(int fontIndex, char character)
        {
            return atlas.GetGlyph(fontIndex, character);
        }
        /// <summary>
        /// 字符制作结束
        /// </summary>
        public void Reset()
        {
            // Flush saves the last partial page so its glyphs get a texture before the atlas is
            // disposed.
            atlas.Flush();
            // Textures are taken before Dispose, which clears the atlas list; this object then
            // owns them.
            textures = atlas.Textures;
            atlas.Dispose();
            atlas = null;
        }
        /// <summary>
        /// 释放已制作的字符
        /// </summary>
        public void Update()
        {
            // Glyphs handed out earlier still refer to these textures after they are disposed.
            if (textures != null)
            {
                Array.ForEach(textures, DisposeTexture);
                textures = null;
            }
        }
        /// <summary>
        /// 释放
        /// </summary>
        public void Release()
        {
            Update();
            Sprite.Dispose();
        }

        private static void DisposeTexture(Texture texture)
        {
            texture.Dispose();
        }
    }
}
