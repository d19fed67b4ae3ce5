/*
 * Element instance that ties a SceneNode to a TreeNode. Element exposes the tree node, GetSize
 * answers with that node's Position, and Refresh, Update and Animate do nothing.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    internal class LinkedControl : ElementInstance
    {
        private SceneNode scene;
        private TreeNode node;

        public SceneNode Scene
        {
            get
            {
                return scene;
            }
            private set
            {
                scene = value;
            }
        }

        private TreeNode Node
        {
            get
            {
                return node;
            }
            set
            {
                this.node = value;
            }
        }

        public override Element Element
        {
            get
            {
                return this.Node;
            }
        }

        public override Vector2 GetSize()
        {
            return this.Node.Position;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal LinkedControl(SceneNode scene, TreeNode node)
        {
            this.Scene = scene;
            this.Node = node;
            // Constructing one changes the scene: its extra slots are cleared. scene must not be
            // null here.
            this.Scene.Slots.ClearExtraSlots();
        }

        internal override void Refresh()
        {
        }

        internal override void Update()
        {
        }

        internal override void Animate(float delta)
        {
        }
    }
}
