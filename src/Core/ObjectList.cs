/*
 * Stores up to 6000 elements of one project by index. Every element that is added or set is
 * initialized with its index and that project. LoadObjects rebuilds the whole store from a stream,
 * and only after all elements are in place does it link each mesh to its bone tree.
 */
namespace Core
{
    using Geometry;
    using System;

    public class ObjectList : KeyedStore<Element>
    {
        private const int Capacity = 6000;
        private Project project;

        internal ObjectList(Project project) : base(Capacity)
        {
            this.project = project;
        }

        public override int Add(Element element)
        {
            int index = base.Add(element);
            element.Initialize(index, this.project);
            return index;
        }

        /// <summary>
        /// When a slot is replaced, the timeline swaps the old element for the new one and the old
        /// element is reset before the new one is initialized.
        /// </summary>
        public override void SetAt(int index, Element element)
        {
            Element previous = Get(index);
            base.SetAt(index, element);
            if (previous != null)
            {
                this.project.Timeline.ReplaceItem(element, previous);
                previous.Reset();
            }
            element.Initialize(index, this.project);
        }

        internal void LoadObjects(IValueReader reader)
        {
            Clear();
            int count = reader.ReadShort();
            FileFormat.Trace("ObjectCount", count);
            for (int i = 0; i < count; i++)
            {
                BufferKind kind = reader.Read<BufferKind>();
                Element element = Element.Create(kind);
                element.Read(reader, this.project);
                // Each element goes to the index it read from the stream, not to the loop position
                // i.
                SetAt(element.Index, element);
            }
            // Trees are linked only after every element is loaded, because a mesh's bone records
            // can refer to elements that appear later in the stream. BindMesh returns true, so
            // every element is visited.
            AllMatch(this.BindMesh);
        }

        private bool BindMesh(int index, Element element)
        {
            if (element.Kind == BufferKind.Object)
            {
                ObjectNode mesh = (ObjectNode) element;
                mesh.BuildTree(this);
            }
            return true;
        }
    }
}
