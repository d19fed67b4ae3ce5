using System.Collections.Generic;
using Core;
using Geometry;
namespace Rendering
{
    internal class FontCatalog
    {
        // 已登录字体
        private List<FontEntry> fonts = new List<FontEntry>();

        /// <summary>
        /// 从特征标号取字体
        /// </summary>
        /// <param name="index">字体的特征标号</param>
        /// <returns>字体</returns>
        internal FontEntry GetEntry(int index)
        {
            // Indexes are positions in the list, as returned by GetOrAdd; out of range gives null.
            int position = 0;
            foreach (FontEntry entry in fonts)
            {
                if (position == index) { return entry; }
                position++;
            }
            return null;
        }
        /// <summary>
        /// 添加字体
        /// </summary>
        /// <param name="name">字体名</param>
        /// <param name="size">字符大小</param>
        /// <param name="style">字体样式</param>
        /// <returns>字体的特征标</returns>
        public int GetOrAdd(string name, float size, LoadOptions style)
        {
            // A Font is created even when a match already exists; that candidate is then disposed.
            FontEntry candidate = new FontEntry(name, size, (System.Drawing.FontStyle)style);
            int index = 0;
            foreach (FontEntry entry in fonts)
            {
                // Duplicates by name, size and style return the existing index.
                if (entry.Matches(candidate)) { candidate.DisposeFont(); return index; }
                index++;
            }
            fonts.Add(candidate);
            return index;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        internal void Clear()
        {
            // Fonts are disposed, so indexes from before the clear become invalid.
            fonts.ForEach(DisposeEntry);
            fonts.Clear();
        }

        private static void DisposeEntry(FontEntry entry)
        {
            entry.DisposeFont();
        }
    }
}
