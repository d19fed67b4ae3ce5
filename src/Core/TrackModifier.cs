/*
 * Base for modifiers that read their data and then act on a SequenceDriver.
 */
namespace Core {
    public abstract class TrackModifier {
        internal abstract void Execute(SequenceDriver cr);

        internal abstract void Read(IValueReader br);
    }
}
