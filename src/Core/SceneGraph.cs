/*
 * Holds the context a command script runs against: a scene node, the owning Project, a call list,
 * the script and its variables. IDeviceContext reaches these through explicit members. Deserialize
 * reads variables, calls and script in that order. CreateChild copies the script and variables for
 * another scene and project, shares the call list, and rebinds the copied commands to the child's
 * variables. SetRoot changes the project and runs the script again.
 */
namespace Core
{
    using Geometry;
    using System;

    public class SceneGraph : IDeviceContext
    {
        private SceneNode scene;
        private CallList calls;
        private Project root;
        private CommandBlock script;
        private VariableList variables;
        /// <summary>
        /// The explicit interface members forward to the public properties, with Owner mapping to
        /// Root.
        /// </summary>
        SceneNode IDeviceContext.Primary { get { return Scene; } }
        VariableList IDeviceContext.Variables { get { return Variables; } }
        CallList IDeviceContext.Calls { get { return Calls; } }
        Project IDeviceContext.Owner { get { return Root; } }

        public SceneNode Scene
        {
            get { return this.scene; }
            set { this.scene = value; }
        }

        public CallList Calls
        {
            get { return this.calls; }
            private set { this.calls = value; }
        }

        public Project Root
        {
            get { return this.root; }
            private set { this.root = value; }
        }

        public CommandBlock Script
        {
            get { return this.script; }
            private set { this.script = value; }
        }

        public VariableList Variables
        {
            get { return this.variables; }
            private set { this.variables = value; }
        }

        public SceneGraph(SceneNode scene, Project root)
        {
            this.Scene = scene;
            this.Root = root;
            this.Calls = new CallList();
            this.Script = new CommandBlock();
            this.Variables = new VariableList();
        }

        private SceneGraph(SceneNode scene, Project root, CommandBlock script, VariableList variables, CallList calls)
        {
            this.Scene = scene;
            this.Root = root;
            this.Script = script;
            this.Variables = variables;
            this.Calls = calls;
        }

        public void SetRoot(Project root)
        {
            this.Root = root;
            // The script runs every time the root is set, with this graph as its context.
            this.Script.Execute(this);
        }

        public SceneGraph CreateChild(SceneNode scene, Project root)
        {
            // The script and variables are cloned, but the same call list is passed, so parent and
            // child share calls.
            SceneGraph child = new SceneGraph(scene, root, (CommandBlock) this.Script.Clone(), this.Variables.Clone(), this.Calls);
            // Maps a parent variable to the child's variable at the same index. Example: the
            // parent variable at index 3 becomes child.Variables.Get(3). Variables not in the
            // parent list are kept, and null stays null.
            Projection<VariableBase, VariableBase> remap = delegate (VariableBase variable) {
                if (variable == null)
                {
                    return null;
                }
                int index = this.Variables.IndexOf(variable);
                if (index != -1)
                {
                    return child.Variables.Get(index);
                }
                return variable;
            };
            // Only CommandGroup commands are inspected. Items of the Flag, Integer and Numeric
            // kinds get their variable rebound, and every callback returns true so the walk
            // continues.
            child.Script.AllCommands(delegate (Command command) {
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
            // Variables are read before the calls and the script, which both receive this graph as
            // their context.
            this.Variables.ReadVariables(reader);
            this.Calls.ReadCalls(reader, this);
            this.Script.Read(reader, this);
        }
    }
}
