/*
 * A visitor that looks up the instrument with the given name in the target's project and selects
 * the timeline clip at that index.
 */
namespace Core
{
    internal class SelectByName : IVisitor
    {
        private string name;

        public SelectByName(string name)
        {
            this.name = name;
        }

        public void Visit(Target target)
        {
            Project project = target.Project;
            int index = project.Instruments.IndexOfName(name);
            project.Timeline.SelectClip(index);
        }
    }
}
