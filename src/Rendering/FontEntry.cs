using System;
using System.Drawing;
namespace Rendering
{
    internal class FontEntry
    {
        // 字体样式
        private FontStyle style;
        // 字符大小
        private float size;
        // 字体名
        private string name;
        // 字体
        private Font font;
        /// <summary>
        /// 字体样式
        /// </summary>
        public FontStyle Style { get { return style; } private set { style = value; } }
        /// <summary>
        /// 字符大小
        /// </summary>
        public float Size { get { return size; } private set { size = value; } }
        /// <summary>
        /// 字体名
        /// </summary>
        public string Name { get { return name; } private set { name = value; } }
        /// <summary>
        /// 字体
        /// </summary>
        internal Font Font { get { return font; } private set { font = value; } }
        /// <summary>
        /// 是否与字体相等
        /// </summary>
        /// <param name="other">比较字体</param>
        /// <returns>比较结果</returns>
        public bool Matches(FontEntry other)
        {
            // Size is compared exactly as a float; the name comparison is case-sensitive.
            if (Style != other.Style) { return false; }
            if (Size != other.Size) { return false; }
            if (!Name.Equals(other.Name)) { return false; }
            return true;
        }

        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="fontName">字体名</param>
        /// <param name="fontSize">字符大小</param>
        /// <param name="fontStyle">字体样式</param>
        public FontEntry(string fontName, float fontSize, FontStyle fontStyle)
        {
            Name = fontName;
            Size = fontSize;
            Style = fontStyle;
            // GDI+ may substitute a different family when the name is not installed.
            Font = new Font(fontName, fontSize, fontStyle);
        }
        /// <summary>
        /// 释放
        /// </summary>
        internal void DisposeFont()
        {
            if (Font != null)
            {
                Font.Dispose();
                Font = null;
            }
        }
    }
}
