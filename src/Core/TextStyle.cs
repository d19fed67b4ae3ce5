/*
 * A font change in the command stream. Read takes the font name, size and load options. Execute
 * starts that font in driver.Stepper, then stores the returned index as driver.FrameIndex and the
 * size as driver.Time, so later TextCommand glyphs use this font and new lines get this height.
 */
namespace Core
{
    public class TextStyle : TrackModifier
    {
        private int fontIndex;
        private LoadOptions font;
        private float size;
        private string fontName;

        public LoadOptions Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }

        public float Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public string FontName
        {
            get
            {
                return fontName;
            }
            set
            {
                fontName = value;
            }
        }

        internal override void Execute(SequenceDriver driver)
        {
            // The field keeps only the index from the most recent Execute.
            fontIndex = driver.Stepper.Start(FontName, Size, Font);
            driver.FrameIndex = fontIndex;
            driver.Time = Size;
        }

        internal override void Read(IValueReader reader)
        {
            FontName = reader.ReadString();
            Size = reader.ReadFloat();
            // The options are stored as a single byte in the stream.
            Font = (LoadOptions)reader.ReadByte();
        }

        public TextStyle()
        {
        }
    }
}
