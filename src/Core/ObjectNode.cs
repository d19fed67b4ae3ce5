/*
 * A mesh element: it reads a bone tree, weight buffers, vertices and indices from a stream and
 * feeds them to a buffer writer that draws the mesh with its texture. ObjectList calls Read and
 * Initialize during loading and BuildTree after all elements exist; BuildTree turns the parsed
 * tree records into linked TreeNode elements. The texture is resolved lazily from ObjectId through
 * the project's effect cache. Instances are BoneWeightController objects, and Visit hands each one
 * the writer and its bone scene nodes ordered by depth.
 */
namespace Core
{
    using Geometry;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class ObjectNode : Element, IHasResource
    {
        private IBufferWriter writer;
        private IBatch batch;
        /// <summary>
        /// Set by the ObjectId setter and cleared only by a resolution that succeeds, so a texture
        /// that is not yet ready is retried on a later access.
        /// </summary>
        private bool targetDirty;
        private TextureBase target;
        /// <summary>
        /// Filled by Read and consumed and cleared by BuildTree.
        /// </summary>
        private TreeRecord treeRoot;
        private TreeNode rootBone;
        private VertexWeight[] vertices;
        private short[] indices;
        private List<byte[]> buffers;
        private Color32 color;
        /// <summary>
        /// A static cache of the FindBone delegate, shared by all meshes.
        /// </summary>
        private static Projection<SceneNode, TreeNode> boneLookup;
        private int objectId = -1;

        public TreeNode RootBone
        {
            get { return this.rootBone; }
            set { this.rootBone = value; }
        }

        public VertexWeight[] Vertices
        {
            get { return this.vertices; }
            private set { this.vertices = value; }
        }

        public short[] Indices
        {
            get { return this.indices; }
            private set { this.indices = value; }
        }

        public List<byte[]> Buffers
        {
            get { return this.buffers; }
            private set { this.buffers = value; }
        }

        public Vector2 TextureSize
        {
            // Reading the size resolves the target first; with no usable texture the size is zero.
            get
            {
                if (this.Target != null)
                {
                    return new Vector2(this.Target.Size);
                }
                return Vector2.Zero;
            }
            set
            {
            }
        }

        public Color32 Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        public int ObjectId
        {
            get { return this.objectId; }
            // Changing the id marks the target stale; the next Target access or Draw resolves it
            // again.
            set
            {
                this.objectId = value;
                this.targetDirty = true;
            }
        }

        public TextureBase Target
        {
            get
            {
                this.ResolveTarget();
                return this.target;
            }
        }

        public ObjectNode()
        {
            this.RootBone = new TreeNode();
            this.RootBone.Layer = this;
            this.Color = Color32.White;
            // With objectId -1 and nothing marked stale, Target stays null until ObjectId is
            // assigned.
            this.targetDirty = false;
        }

        /// <summary>
        /// Returns true only when it changed the target and pushed it to the writer. It returns
        /// false when nothing was stale, or when a texture was found but is not ready, in which
        /// case the target is nulled and stays stale. Example: id 7 is not yet ready, so the call
        /// returns false; a later call after loading sets the texture and returns true. A resource
        /// that is not a TextureBase gives a null target, and the target is then no longer stale.
        /// </summary>
        private bool ResolveTarget()
        {
            if (!this.targetDirty)
            {
                return false;
            }
            if (this.objectId == -1)
            {
                this.target = null;
            }
            else
            {
                this.target = this.Context.Effects.Get(this.objectId) as TextureBase;
                if (this.target != null && !this.target.IsReady)
                {
                    this.target = null;
                    return false;
                }
            }
            if (this.writer != null)
            {
                this.writer.SetTexture(this.target);
            }
            this.targetDirty = false;
            return true;
        }

        internal override void Initialize(int index, Project project)
        {
            base.Initialize(index, project);
            // The previous writer is disposed first, so re-initializing an element (for example
            // through ObjectList.SetAt) releases it before a new one is made.
            if (this.writer != null)
            {
                this.writer.Dispose();
            }
            IAudioEngine engine = SessionController.Instance.Factory;
            // A writer exists only when both vertices and indices were read; the batch is always
            // created.
            if (this.Vertices != null && this.Indices != null)
            {
                this.writer = engine.CreateWriter(this.Index, default(FlagKind), this.Vertices.Length, this.Indices.Length);
                this.writer.SetTexture(this.Target);
                this.writer.SetIndices(this.Indices);
            }
            this.batch = engine.CreateBatch(this.Index);
        }

        public override BufferKind Kind
        {
            get { return BufferKind.Object; }
        }

        public override ElementInstance CreateInstance(SceneNode node)
        {
            IBufferWriter current = this.writer;
            // A mesh without vertices or indices has no writer (see Initialize).
            if (current != null)
            {
                // Locks the writer for this scene node's element id and writes every vertex's
                // texture coordinate. The controller receives the same writer, which may be null.
                current.Lock(node.ElementId);
                for (int i = 0; i < this.Vertices.Length; i++)
                {
                    current.SetTextureCoordinate(i, this.Vertices[i].TextureCoordinate);
                }
                current.Unlock();
            }
            return new BoneWeightController(node, this, this.writer);
        }

        public void Draw(int index, ITransform transform, Color32 color)
        {
            this.ResolveTarget();
            // The target is still resolved when there is no writer, but nothing is drawn.
            if (this.writer == null) return;
            color.Modulate(this.Color);
            this.writer.Draw(index, transform, color, MatrixPool.Instance.Current);
        }

        internal override void Read(IValueReader reader, Project project)
        {
            base.Read(reader, project);
            // The read order after the base data is ObjectId, color, bone tree, weight buffers,
            // vertices, then indices.
            this.ObjectId = reader.ReadShort();
            this.Color = ReaderExtensions.ReadColor(reader);
            // The tree is stored depth-first: each record is an int element index and a short
            // child count, and its children follow. "pending" holds the children still to read at
            // each level and "parents" holds the records they attach to. It starts with one
            // pending record under a null parent, which becomes treeRoot. Example: root R with two
            // leaves A and B reads R(2), A(0), B(0), and the stacks unwind to empty after B.
            Stack<TreeRecord> parents = new Stack<TreeRecord>();
            Stack<int> pending = new Stack<int>();
            parents.Push(null);
            pending.Push(1);
            while (pending.Count > 0)
            {
                if (pending.Peek() <= 0)
                {
                    pending.Pop();
                    parents.Pop();
                    continue;
                }
                pending.Push(pending.Pop() - 1);
                TreeRecord parent = parents.Peek();
                TreeRecord record = new TreeRecord();
                record.ElementIndex = reader.ReadInt();
                short childCount = reader.ReadShort();
                if (parent != null)
                {
                    parent.Children.Add(record);
                }
                else
                {
                    this.treeRoot = record;
                }
                parents.Push(record);
                pending.Push(childCount);
            }
            // An existing list is cleared and reused.
            if (this.Buffers == null)
            {
                this.Buffers = new List<byte[]>();
            }
            else
            {
                this.Buffers.Clear();
            }
            // All buffers have one shared size, which is read only when at least one buffer
            // exists.
            int bufferCount = reader.ReadShort();
            if (bufferCount > 0)
            {
                int bufferSize = reader.ReadShort();
                for (int i = 0; i < bufferCount; i++)
                {
                    byte[] buffer = new byte[bufferSize];
                    for (int j = 0; j < bufferSize; j++)
                    {
                        buffer[j] = reader.ReadByte();
                    }
                    this.Buffers.Add(buffer);
                }
            }
            this.Vertices = null;
            int vertexCount = reader.ReadShort();
            if (vertexCount > 0)
            {
                reader.ReadShort();
                reader.ReadShort();
                short width = reader.ReadShort();
                short height = reader.ReadShort();
                // Positions are divided by width−1 and height−1, so the last pixel maps to 1.
                // Example: width 64 and x 63 give a texture coordinate of 63/63 = 1.
                Vector2 extent = new Vector2(width, height);
                extent.Subtract(Vector2.One);
                // The byte widths of each vertex's x, y and buffer index, as decoded by ReadSized.
                byte xSize = reader.ReadByte();
                byte ySize = reader.ReadByte();
                byte bufferIndexSize = reader.ReadByte();
                List<VertexWeight> vertices = new List<VertexWeight>();
                for (int i = 0; i < vertexCount; i++)
                {
                    int x = this.ReadSized(reader, xSize);
                    int y = this.ReadSized(reader, ySize);
                    int bufferIndex = this.ReadSized(reader, bufferIndexSize);
                    // Each vertex must name one of the buffers read above; otherwise loading fails
                    // with InvalidDataException.
                    if (bufferIndex < 0 || bufferIndex >= this.Buffers.Count)
                    {
                        throw new InvalidDataException("Mesh vertex refers to a buffer that does not exist.");
                    }
                    Vector2 position = new Vector2(x, y);
                    Vector2 texCoord = position;
                    texCoord.Divide(extent);
                    VertexWeight vertex = new VertexWeight(position, texCoord, this.Buffers[bufferIndex]);
                    vertices.Add(vertex);
                }
                this.Vertices = vertices.ToArray();
            }
            this.Indices = null;
            int indexCount = reader.ReadShort();
            if (indexCount > 0)
            {
                byte indexSize = reader.ReadByte();
                FlagKind indexKind = reader.Read<FlagKind>();
                short[] values = new short[indexCount];
                if (indexKind == default(FlagKind))
                {
                    for (int i = 0; i < indexCount; i++)
                    {
                        values[i] = (short) this.ReadSized(reader, indexSize);
                    }
                }
                this.Indices = values;
            }
        }

        /// <summary>
        /// Reads 1 or 2 bytes depending on size. Any other size reads nothing and yields 0, so a
        /// width of 0 stores zeros without consuming data.
        /// </summary>
        private int ReadSized(IValueReader reader, byte size)
        {
            switch (size)
            {
                case 1:
                    return reader.ReadByte();

                case 2:
                    return reader.ReadShort();

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Walks the parsed records depth-first. Children are pushed in reverse so that they are
        /// popped in stream order. Each record's ElementIndex must refer to a TreeNode in objects.
        /// The first node replaces the constructor's default RootBone, every node gets this mesh as
        /// its Layer, and treeRoot is cleared afterwards so a second call does nothing.
        /// </summary>
        internal void BuildTree(ObjectList objects)
        {
            Stack<KeyValuePair<TreeNode, TreeRecord>> work = new Stack<KeyValuePair<TreeNode, TreeRecord>>();
            if (this.treeRoot != null)
            {
                work.Push(new KeyValuePair<TreeNode, TreeRecord>(null, this.treeRoot));
            }
            while (work.Count > 0)
            {
                KeyValuePair<TreeNode, TreeRecord> entry = work.Pop();
                TreeNode parent = entry.Key;
                TreeRecord record = entry.Value;
                TreeNode node = (TreeNode) objects.Get(record.ElementIndex);
                node.Layer = this;
                if (parent != null)
                {
                    parent.AddChild(node);
                }
                else
                {
                    this.RootBone = node;
                }
                for (int i = record.Children.Count - 1; i >= 0; i--)
                {
                    work.Push(new KeyValuePair<TreeNode, TreeRecord>(node, record.Children[i]));
                }
            }
            this.treeRoot = null;
        }

        /// <summary>
        /// Always replaces the writer and needs both Vertices and Indices to be non-null. It writes
        /// every vertex's position and texture coordinate while the writer is locked with -1.
        /// </summary>
        internal void Rebuild()
        {
            if (this.writer != null)
            {
                this.writer.Dispose();
            }
            this.writer = SessionController.Instance.Factory.CreateWriter(this.Index, default(FlagKind), this.Vertices.Length, this.Indices.Length);
            this.writer.SetTexture(this.Target);
            this.writer.SetIndices(this.Indices);
            IBufferWriter current = this.writer;
            current.Lock(-1);
            for (int i = 0; i < this.Vertices.Length; i++)
            {
                VertexWeight vertex = this.Vertices[i];
                current.SetPosition(i, vertex.Pos);
                current.SetTextureCoordinate(i, vertex.TextureCoordinate);
            }
            current.Unlock();
        }

        /// <summary>
        /// Only nodes played by a BoneWeightController are handled. Descendants are collected while
        /// their element is a TreeNode of this mesh, and recursion stops at any other node. Each
        /// bone is then placed at the index of its tree depth. Example: depths 0, 2 and 2 give an
        /// array of length 3 with a null at 1, and the later bone at depth 2 wins.
        /// </summary>
        public void Visit(SceneNode node)
        {
            BoneWeightController controller = node.Instance as BoneWeightController;
            if (controller == null)
            {
                return;
            }
            controller.MeshWriter = this.writer;
            if (boneLookup == null)
            {
                boneLookup = FindBone;
            }
            Projection<SceneNode, TreeNode> lookup = boneLookup;
            List<SceneNode> bones = new List<SceneNode>();
            int maxDepth = 0;
            Consumer<SceneNode> collect = null;
            collect = delegate (SceneNode candidate) {
                TreeNode bone = lookup(candidate);
                if (bone == null)
                {
                    return;
                }
                if (bone.Layer != this)
                {
                    return;
                }
                bones.Add(candidate);
                maxDepth = Math.Max(maxDepth, bone.Depth);
                foreach (SceneNode child in candidate.Children)
                {
                    collect(child);
                }
            };
            foreach (SceneNode child in node.Children)
            {
                collect(child);
            }
            SceneNode[] ordered = new SceneNode[maxDepth + 1];
            foreach (SceneNode bone in bones)
            {
                TreeNode treeNode = lookup(bone);
                ordered[treeNode.Depth] = bone;
            }
            controller.Bones = ordered;
        }

        public void VisitAll()
        {
            this.VisitWhere(this.VisitNode);
        }

        /// <summary>
        /// Walks the timeline from its root and calls predicate only for nodes controlled by this
        /// mesh; the callback returns true for every other node.
        /// </summary>
        public void VisitWhere(Projection<SceneNode, bool> predicate)
        {
            this.Context.Timeline.VisitRoot(delegate (SceneNode node) {
                BoneWeightController controller = node.Instance as BoneWeightController;
                if (controller == null)
                {
                    return true;
                }
                if (controller.Element != this)
                {
                    return true;
                }
                return predicate(node);
            });
        }

        /// <summary>
        /// Returns null for nodes with no instance or with an element that is not of Tree kind.
        /// </summary>
        private static TreeNode FindBone(SceneNode node)
        {
            ElementInstance instance = node.Instance;
            if (instance == null)
            {
                return null;
            }
            if (instance.Element.Kind != BufferKind.Tree)
            {
                return null;
            }
            return (TreeNode) instance.Element;
        }

        private bool VisitNode(SceneNode node)
        {
            this.Visit(node);
            return true;
        }

        /// <summary>
        /// A parsed bone record that exists only between Read and BuildTree: an element index and
        /// its child records in stream order.
        /// </summary>
        internal class TreeRecord
        {
            private int elementIndex;
            private List<TreeRecord> children;

            public int ElementIndex
            {
                get { return this.elementIndex; }
                set { this.elementIndex = value; }
            }

            public List<TreeRecord> Children
            {
                get { return this.children; }
                set { this.children = value; }
            }

            public TreeRecord()
            {
                this.Children = new List<TreeRecord>();
            }
        }
    }
}
