/*
 * A visitor that sets the target's FrameDuration to the song's FrameDuration divided by factor, so
 * repeated visits don't compound.
 */
namespace Core
{
    internal class DivideByFactor : IVisitor
    {
        private float factor;

        public DivideByFactor(float factor)
        {
            this.factor = factor;
        }

        public void Visit(Target target)
        {
            target.FrameDuration = target.Project.Song.FrameDuration / factor;
        }
    }
}
