/*
 * Adds text to the driver's current segment. It creates the first segment if none exists and makes
 * sure the segment has a line to write into. Each newline starts a new LineBox whose height is
 * driver.Time, which TextStyle sets to the font size. Every other character becomes a glyph from
 * driver.Stepper for the current FrameIndex, emitted with the current Anchor color.
 */
namespace Core
{
    public class TextCommand : TrackModifier
    {
        private string text;

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        internal override void Execute(SequenceDriver driver)
        {
            LineLayout layout = driver.Segments.Count == 0 ? driver.AddSegment() : driver.CurrentSegment();
            // A new segment has no lines yet, so one is added here before any glyph is emitted.
            // Empty text therefore still leaves one empty line.
            if (layout.Boxes.Count == 0)
            {
                layout.AddBox(new LineBox(driver.Time));
            }

            string value = Text;
            for (int i = 0; i < value.Length; i++)
            {
                char character = value[i];
                // Only '\n' breaks a line. A '\r' is turned into a glyph like any other character.
                if (character == '\n')
                {
                    layout.AddBox(new LineBox(driver.Time));
                }
                else
                {
                    IPoseTarget glyph = driver.Stepper.CreateGlyph(driver.FrameIndex, character);
                    driver.Emit(glyph, driver.Anchor);
                }
            }
        }

        internal override void Read(IValueReader reader)
        {
            Text = reader.ReadString();
        }

        public TextCommand()
        {
        }
    }
}
