/*
 * One drawable glyph: a pose target, the brush color it is tinted with, and optional visitors that
 * are applied to a Target. LineBox calls Draw for each glyph during layout. Apply runs the
 * visitors in the order they were added.
 */
using System.Collections.Generic;
using Geometry;

namespace Core
{
    internal class GlyphRun
    {
        private List<IVisitor> children;
        private IPoseTarget glyph;
        private Color32 brush;

        internal IPoseTarget Glyph
        {
            get
            {
                return glyph;
            }
            private set
            {
                glyph = value;
            }
        }

        internal Color32 Brush
        {
            get
            {
                return brush;
            }
            private set
            {
                brush = value;
            }
        }

        internal void AddChild(IVisitor child)
        {
            // The list is created only when the first child is added, so Apply on a run with no
            // children returns at once.
            if (children == null)
            {
                children = new List<IVisitor>();
            }
            children.Add(child);
        }

        internal void Draw(int index, ITransform transform, Color32 color)
        {
            // The color passed in is modulated by Brush before the glyph draws with it.
            color.Modulate(Brush);
            Glyph.Draw(index, transform, color);
        }

        internal void Apply(Target state)
        {
            if (children == null)
            {
                return;
            }
            children.ForEach(child => child.Visit(state));
        }

        internal GlyphRun(IPoseTarget glyph, Color32 brush)
        {
            Glyph = glyph;
            Brush = brush;
        }
    }
}
