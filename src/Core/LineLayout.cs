/*
 * Stacks LineBox lines vertically into a block of text. Measure sizes each line first, then takes
 * the widest width and the sum of the heights. Layout draws the lines top to bottom with one draw
 * limit shared across them. GlyphAt treats the glyphs of all lines as one sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Geometry;

namespace Core
{
    public class LineLayout
    {
        private Vector2 size;
        private List<LineBox> boxes = new List<LineBox>();

        internal ReadOnlyCollection<LineBox> Boxes
        {
            get
            {
                return boxes.AsReadOnly();
            }
        }

        public Vector2 Size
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

        public LineLayout()
        {
        }

        internal LineBox LastBox()
        {
            // There must be at least one box; on an empty list the indexer throws.
            return boxes[boxes.Count - 1];
        }

        internal void AddBox(LineBox box)
        {
            boxes.Add(box);
        }

        /// <summary>
        /// The index is counted across lines. With lines holding 3 and 2 glyphs, index 4 skips the
        /// first line, becomes 1 and returns the second glyph of the second line. Past the end it
        /// returns null.
        /// </summary>
        internal GlyphRun GlyphAt(int index)
        {
            foreach (LineBox box in boxes)
            {
                ReadOnlyCollection<GlyphRun> glyphs = box.Glyphs;
                if (index >= glyphs.Count)
                {
                    index -= glyphs.Count;
                }
                else
                {
                    return glyphs[index];
                }
            }
            return null;
        }

        public void Clear()
        {
            boxes.Clear();
        }

        public void Measure()
        {
            Size = Vector2.Zero;
            boxes.ForEach(Accumulate);
        }

        /// <summary>
        /// Line heights come from the last Measure, so Measure must run after lines change and
        /// before Layout to place them correctly.
        /// </summary>
        internal void Layout(int index, ITransform transform, Color32 color, int limit)
        {
            float top = 0f;
            int drawn = 0;
            foreach (LineBox box in boxes)
            {
                // A line returns false once the shared limit is hit, and no later lines are drawn.
                if (!box.LayoutFrom(index, top, transform, color, limit, ref drawn))
                {
                    return;
                }
                top += (float)box.Size.Y;
            }
        }

        private void Accumulate(LineBox box)
        {
            box.Measure();
            Vector2 boxSize = box.Size;
            Size = new Vector2(Math.Max(Size.X, boxSize.X), Size.Y + boxSize.Y);
        }
    }
}
