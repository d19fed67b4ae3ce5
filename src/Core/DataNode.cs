/*
 * Holds a pair of mode settings, Position and Rotation, that can be copied, merged or read from a
 * stream. Assign copies both values unconditionally. Merge copies only values that differ from the
 * type's default, and Duplicate makes a new node through Assign.
 */
namespace Core
{
    public class DataNode : IBlendable
    {
        private InterpolationMode position;
        private SamplingMode rotation;

        public InterpolationMode Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        public SamplingMode Rotation
        {
            get { return this.rotation; }
            set { this.rotation = value; }
        }

        public DataNode()
        {
            this.Position = default(InterpolationMode);
            this.Rotation = default(SamplingMode);
        }

        public void Assign(IBlendable other)
        {
            DataNode node = (DataNode) other;
            this.Position = node.Position;
            this.Rotation = node.Rotation;
        }

        public void Merge(IBlendable other)
        {
            DataNode node = (DataNode) other;
            // In a merge, a default value in the other node counts as unset, so it can never reset
            // this node back to the default. Example: the other node has Position at its default
            // and Rotation set, so only Rotation changes.
            if (node.Position != default(InterpolationMode))
            {
                this.Position = node.Position;
            }
            if (node.Rotation != default(SamplingMode))
            {
                this.Rotation = node.Rotation;
            }
        }

        public void Blend(IBlendable from, IBlendable to, float amount)
        {
        }

        public void Apply(IValueReader reader)
        {
            // The stream order is Position first, then Rotation.
            this.Position = reader.Read<InterpolationMode>();
            this.Rotation = reader.Read<SamplingMode>();
        }

        public IBlendable Duplicate()
        {
            DataNode node = new DataNode();
            node.Assign(this);
            return node;
        }
    }
}
