/*
 * A visitor that sets the target's FrameDuration to the song's FrameDuration times factor, so
 * repeated visits don't compound.
 */
namespace Core
{
    internal class MultiplyByFactor : IVisitor
    {
        private float factor;

        public MultiplyByFactor(float factor)
        {
            this.factor = factor;
        }

        public void Visit(Target target)
        {
            target.FrameDuration = target.Project.Song.FrameDuration * factor;
        }
    }
}
