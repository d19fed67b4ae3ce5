/*
 * A command whose Kind selects the action and whose Value holds one float or string argument.
 * NewSegment starts a segment, and HeaderText writes a header entry as text. The two tempo kinds
 * and SelectInstrument queue a visitor on the driver with the argument, so the change goes through
 * driver.QueueCallback rather than being applied here.
 */
namespace Core
{
    public class ValueCommand : TrackModifier
    {
        private object value;
        private ErrorLevel kind;

        public object Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public ErrorLevel Kind
        {
            get
            {
                return kind;
            }
            set
            {
                kind = value;
            }
        }

        internal override void Execute(SequenceDriver driver)
        {
            switch (Kind)
            {
                case ErrorLevel.NewSegment:
                    driver.AddSegment();
                    break;
                case ErrorLevel.HeaderText:
                    // A temporary TextCommand is used, so header text gets the same line breaks,
                    // segment setup and glyph emission as inline text.
                    TextCommand command = new TextCommand();
                    command.Text = driver.Owner.Context.Header[(string)Value];
                    command.Execute(driver);
                    break;
                case ErrorLevel.DivideTempo:
                    // Unboxing with (float) needs Value to hold a float, which Read stores for the
                    // Number type.
                    driver.QueueCallback(new DivideByFactor((float)Value));
                    break;
                case ErrorLevel.MultiplyTempo:
                    driver.QueueCallback(new MultiplyByFactor((float)Value));
                    break;
                case ErrorLevel.SelectInstrument:
                    driver.QueueCallback(new SelectByName((string)Value));
                    break;
            }
        }

        internal override void Read(IValueReader reader)
        {
            // The stream holds a kind byte, then a value-type byte, then the value itself.
            Kind = (ErrorLevel)reader.ReadByte();
            SpeakerSide valueType = (SpeakerSide)reader.ReadByte();
            // For a value type other than Number or Text, nothing more is read and Value stays
            // unchanged.
            switch (valueType)
            {
                case SpeakerSide.Number:
                    Value = reader.ReadFloat();
                    break;
                case SpeakerSide.Text:
                    Value = reader.ReadString();
                    break;
            }
        }

        public ValueCommand()
        {
        }
    }
}
