/*
 * Holds one line of glyph runs and its size. The constructor sets the line height. Measure
 * recomputes the width and grows the height to fit. LayoutFrom draws the glyphs left to right
 * along a shared baseline, counting against a draw limit that spans all lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Geometry;

namespace Core
{
    internal class LineBox
    {
        private Vector2 size;
        private List<GlyphRun> glyphs = new List<GlyphRun>();

        public ReadOnlyCollection<GlyphRun> Glyphs
        {
            get
            {
                return glyphs.AsReadOnly();
            }
        }

        internal Vector2 Size
        {
            get
            {
                return size;
            }
            private set
            {
                size = value;
            }
        }

        internal LineBox(float height)
        {
            // The width starts at zero until Measure runs. The height is the minimum line height
            // and never shrinks.
            Size = new Vector2(0f, height);
        }

        internal GlyphRun LastGlyph()
        {
            if (glyphs.Count <= 0)
            {
                return null;
            }
            return glyphs[glyphs.Count - 1];
        }

        internal void Measure()
        {
            // The width is summed again from zero; the height only ever takes the maximum.
            Size = new Vector2(0f, Size.Y);
            glyphs.ForEach(Extend);
        }

        internal void AddGlyph(GlyphRun glyph)
        {
            glyphs.Add(glyph);
        }

        internal bool LayoutFrom(int index, float top, ITransform colorRef, Color32 color, int limit, ref int drawn)
        {
            // The baseline is the line's top plus its measured height. Each glyph is shifted up by
            // its own height so their bottoms line up.
            float startX = top + (float)Size.Y;
            bool keepGoing = true;
            int count = drawn;

            MatrixPool.Instance.Scoped(drawable =>
            {
                ITransform transform = drawable.GetTransform();
                float x = 0f;
                foreach (GlyphRun glyph in glyphs)
                {
                    Vector2 glyphSize = glyph.Glyph.Size;
                    transform.Translate(x, startX - (float)glyphSize.Y);
                    transform.Multiply(colorRef);
                    glyph.Draw(index, transform, color);
                    x += (float)glyphSize.X;
                    count++;
                    // A limit of -1 means no limit. Otherwise the glyph that reaches the limit is
                    // still drawn and then layout stops. For example, with limit 3 and 2 glyphs
                    // already drawn in earlier lines, this line draws one glyph and returns false.
                    if (limit != -1 && count >= limit)
                    {
                        keepGoing = false;
                        // This return leaves only the lambda. The count is still written back
                        // through drawn below.
                        return;
                    }
                }
            });

            drawn = count;
            return keepGoing;
        }

        private void Extend(GlyphRun glyph)
        {
            // For example, with line height 20 and glyphs of 8×16 then 10×24, the size goes (8,20)
            // and then (18,24).
            Vector2 glyphSize = glyph.Glyph.Size;
            glyphSize.X = glyphSize.X + Size.X;
            glyphSize.Y = Math.Max(Size.Y, glyphSize.Y);
            Size = glyphSize;
        }
    }
}
