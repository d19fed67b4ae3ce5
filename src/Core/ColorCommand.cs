/*
 * Holds a color read from the stream. When executed, the color becomes the driver's Anchor, which
 * TextCommand passes to Emit for every glyph it creates afterwards.
 */
using Geometry;

namespace Core
{
    public class ColorCommand : TrackModifier
    {
        private Color32 color;

        public Color32 Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        internal override void Execute(SequenceDriver driver)
        {
            driver.Anchor = Color;
        }

        internal override void Read(IValueReader reader)
        {
            Color = ReaderExtensions.ReadColor(reader);
        }

        public ColorCommand()
        {
        }
    }
}
