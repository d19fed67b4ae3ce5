namespace Core
{
    using Geometry;
    using System;

    public class SceneGraph : IDeviceContext
    {
        private SceneNode scene;
        private CallList objectIndex;
        private Project root;
        private CommandBlock propertyIndex;
        private VariableList linkIndex;
        SceneNode IDeviceContext.Primary { get { return Scene; } }
        VariableList IDeviceContext.Listener { get { return LinkIndex; } }
        CallList IDeviceContext.Spatial { get { return ObjectIndex; } }
        Project IDeviceContext.Owner { get { return Root; } }

        public SceneNode Scene
        {
            get { return this.scene; }
            set { this.scene = value; }
        }

        public CallList ObjectIndex
        {
            get { return this.objectIndex; }
            private set { this.objectIndex = value; }
        }

        public Project Root
        {
            get { return this.root; }
            private set { this.root = value; }
        }

        public CommandBlock PropertyIndex
        {
            get { return this.propertyIndex; }
            private set { this.propertyIndex = value; }
        }

        public VariableList LinkIndex
        {
            get { return this.linkIndex; }
            private set { this.linkIndex = value; }
        }

        public SceneGraph(SceneNode scene, Project root)
        {
            this.Scene = scene;
            this.Root = root;
            this.ObjectIndex = new CallList();
            this.PropertyIndex = new CommandBlock();
            this.LinkIndex = new VariableList();
        }

        private SceneGraph(SceneNode scene, Project root, CommandBlock propertyIndex, VariableList linkIndex, CallList objectIndex)
        {
            this.Scene = scene;
            this.Root = root;
            this.PropertyIndex = propertyIndex;
            this.LinkIndex = linkIndex;
            this.ObjectIndex = objectIndex;
        }

        public void SetRoot(Project root)
        {
            this.Root = root;
            this.PropertyIndex.Execute(this);
        }

        public SceneGraph CreateChild(SceneNode scene, Project root)
        {
            SceneGraph child = new SceneGraph(scene, root, (CommandBlock) this.PropertyIndex.Clone(), this.LinkIndex.Clone(), this.ObjectIndex);
            Projection<VariableBase, VariableBase> remap = delegate (VariableBase variable) {
                if (variable == null)
                {
                    return null;
                }
                int index = this.LinkIndex.IndexOf(variable);
                if (index != -1)
                {
                    return child.LinkIndex.Get(index);
                }
                return variable;
            };
            child.PropertyIndex.AllCommands(delegate (Command command) {
                CommandGroup group = command as CommandGroup;
                if (group == null)
                {
                    return true;
                }
                group.AllCommands(delegate (CommandItem item) {
                    switch (item.Kind)
                    {
                        case ProfileLevel.Flag:
                            FlagItem flagItem = (FlagItem) item;
                            flagItem.Flags = (FlagVariable) remap(flagItem.Flags);
                            break;

                        case ProfileLevel.Integer:
                            IntItem intItem = (IntItem) item;
                            intItem.Variable = (FlagVariable) remap(intItem.Variable);
                            break;

                        case ProfileLevel.Numeric:
                            NumericItem numericItem = (NumericItem) item;
                            numericItem.Variable = (NumericVariable) remap(numericItem.Variable);
                            break;
                    }
                    return true;
                });
                return true;
            });
            return child;
        }

        public void Deserialize(IValueReader reader)
        {
            this.LinkIndex.ReadVariables(reader);
            this.ObjectIndex.ReadCalls(reader, this);
            this.PropertyIndex.Read(reader, this);
        }
    }
}
