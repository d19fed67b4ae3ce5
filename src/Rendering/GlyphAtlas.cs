using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Core;
using Geometry;
using Microsoft.DirectX.Direct3D;
namespace Rendering
{
    /// <summary>
    /// 用于生成文字的贴图
    /// 内部维护有已生成的贴图
    /// 请在生成结束后及时调用Dispose()
    /// </summary>
    internal class GlyphAtlas : IDisposable
    {
        /// <summary>
        /// 预设1边长度
        /// </summary>
        internal const int AtlasSize = 256;
        // 贴图生成调度站
        private FontRenderer renderer;
        // 下次绘制开始的坐标原点
        private Vector2 cursor;
        // 已绘制文字的最下端的高度
        private float rowBottom;
        // 渲染用位图
        private Bitmap bitmap;
        // 渲染用绘图面
        private System.Drawing.Graphics graphics;
        //已经生成的贴图
        private List<Texture> textures = new List<Texture>();
        // 字符设定
        //Key:字体的特征标号 Value:(Key:绘制文字 Value:贴图)
        private Dictionary<int, Dictionary<char, Glyph>> glyphs = new Dictionary<int, Dictionary<char, Glyph>>();
        // 已登录的字体
        private FontCatalog fonts = new FontCatalog();
        /// <summary>
        /// 返回贴图组
        /// </summary>
        internal Texture[] Textures { get { return textures.ToArray(); } }
        /// <summary>
        /// 生成字符
        /// </summary>
        /// <param name="fontIndex">字体的特征标</param>
        /// <param name="character">生成字符</param>
        /// <returns>生成字符对象</returns>
        public IPoseTarget GetGlyph(int fontIndex, char character)
        {
            //如果存在已生成字符
            if (glyphs.ContainsKey(fontIndex))
            {
                // Cache hit: each font and character is rasterised once per atlas lifetime.
                if (glyphs[fontIndex].ContainsKey(character))
                {
                    return glyphs[fontIndex][character];
                }
            }
            else
                glyphs[fontIndex] = new Dictionary<char, Glyph>();
            // Glyphs are cached before their texture exists; SaveTexture fills it in on the next
            // Flush.
            Glyph glyph = RenderGlyph(fontIndex, character);
            glyphs[fontIndex][character] = glyph;
            return glyph;
        }
        /// <summary>
        /// 添加字体
        /// </summary>
        /// <param name="name">字体名</param>
        /// <param name="size">字符大小</param>
        /// <param name="style">字体样式</param>
        /// <returns>字体的特征标号</returns>
        public int GetFontIndex(string name, float size, LoadOptions style)
        {
            return fonts.GetOrAdd(name, size, style);
        }
        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="owner">生成调度站</param>
        public GlyphAtlas(FontRenderer owner)
        {
            renderer = owner;
            bitmap = new Bitmap(AtlasSize, AtlasSize);
            graphics = System.Drawing.Graphics.FromImage(bitmap);
            ClearCanvas();
            cursor.Set(0, 0);
        }
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Reset drops texture references without disposing them; FontRenderer reads Textures
            // before calling Dispose.
            Reset();
            if (graphics != null)
            {
                graphics.Dispose();
                graphics = null;
            }
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
        }
        /// <summary>
        /// 初始化生成状态
        /// </summary>
        internal void Reset()
        {
            textures.Clear();
            fonts.Clear();
            glyphs.Clear();
            // rowBottom is not cleared here, only in Flush.
            ClearCanvas();
            cursor = Vector2.Zero;
        }
        /// <summary>
        /// 将绘制中的位图保存为贴图
        /// </summary>
        private void SaveTexture()
        {
            if (bitmap == null) { return; }
            // 生成贴图
            Texture texture = new Texture(RenderingPlatform.Direct3DDevice, bitmap, Usage.None, Pool.Managed);
            textures.Add(texture);
            // 此贴图的完整长度
            Vector2 fullSize = new Vector2(AtlasSize, AtlasSize);
            // 请将此贴图设置在尚未设置贴图的生成文字上
            foreach (Dictionary<char, Glyph> table in glyphs.Values)
            {
                foreach (Glyph glyph in table.Values)
                {
                    if (glyph.Texture == null)
                    {
                        glyph.Texture = texture;
                        glyph.AtlasSize = fullSize;
                    }
                }
            }
        }
        /// <summary>
        /// 初始化动态贴图区域
        /// </summary>
        private void ClearCanvas()
        {
            // Transparent black, so only the white glyph pixels carry alpha.
            graphics.Clear(Color.FromArgb(0));
        }
        /// <summary>
        /// 结束当前的动态贴图
        /// </summary>
        internal void Flush()
        {
            // 保存动态贴图
            SaveTexture();
            //初始化动态贴图
            ClearCanvas();
            //原点复原
            cursor.Set(0, 0);
            rowBottom = 0;
        }
        /// <summary>
        /// 生成动态贴图
        /// </summary>
        /// <param name="fontIndex">字体</param>
        /// <param name="character">生成字符</param>
        /// <returns>生成的字符</returns>
        internal Glyph RenderGlyph(int fontIndex, char character)
        {
            TextFormatFlags flags = TextFormatFlags.NoPadding;
            //转换引数的字体为Font
            FontEntry entry = fonts.GetEntry(fontIndex);
            // NoPadding keeps the measured box tight so neighbouring glyphs pack closely.
            Size size = TextRenderer.MeasureText(graphics, character.ToString(), entry.Font, bitmap.Size, flags);
            // 超出横幅时换行
            if (cursor.X + size.Width > bitmap.Width)
            {
                // New row starts below the tallest glyph in the previous rows.
                cursor.Set(0.0f, rowBottom);
            }
            // 超出纵幅时换到新的贴图
            if (cursor.Y + size.Height > bitmap.Height)
            {
                // When full, the current page is saved and drawing restarts at the origin of a
                // cleared bitmap. A glyph larger than AtlasSize is still drawn and clipped.
                Flush();
            }
            // 绘制文字
            TextRenderer.DrawText(graphics, character.ToString(), entry.Font, new Point((int)cursor.X, (int)cursor.Y), Color.White, flags);
            // 字符在贴图中的位置和大小
            Vector2 position = cursor;
            // The position is normalised to texture coordinates, e.g. x=128 becomes 0.5.
            position.Scale(1.0f / AtlasSize);
            Vector2 glyphSize = new Vector2(size.Width, size.Height);
            Glyph glyph = new Glyph(renderer, null, position, glyphSize);
            // 下笔
            cursor.X += size.Width + 1;
            // 记录已绘制文字的最下端
            rowBottom = Math.Max(rowBottom, cursor.Y + size.Height);
            return glyph;
        }
    }
}
