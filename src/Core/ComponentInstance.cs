/*
 * Loads a component Project from binary data and tracks whether the resources it depends on have
 * loaded. Parse decodes the data only once and keeps the Project in a field. On every call it
 * walks the Project's effects for dependencies, asks each one to load, and reports Success,
 * Pending or Failed. IsBound checks the texture dependencies. TakeModel hands the Project to its
 * caller, and Dispose resets any Project that is still held.
 */
using Geometry;

namespace Core
{
    public class ComponentInstance : StreamingResource
    {
        private Project model;

        public Project Model
        {
            get
            {
                return model;
            }
            private set
            {
                model = value;
            }
        }

        /// <summary>
        /// This constructor takes an already decoded Project and marks the instance Loaded. The
        /// name-only constructor leaves the model null, so Parse has to decode it.
        /// </summary>
        public ComponentInstance(string name, Project model) : base(name)
        {
            Model = model;
            State = StateKind.Loaded;
        }

        public ComponentInstance(string name) : base(name)
        {
        }

        public override Direction Kind
        {
            get
            {
                return Direction.Component;
            }
        }

        private void ForEachDependency(Consumer<StreamingResource> callback)
        {
            Model.Effects.AllMatch((index, resource) =>
            {
                // The && binds tighter than ||, so every TextureBase counts as a dependency, but a
                // ComponentInstance counts only when KeepAlive is set.
                if (resource is TextureBase || resource is ComponentInstance && resource.KeepAlive)
                {
                    callback(resource);
                }
                // The callback returns true for every effect, so the walk visits all of them and
                // doesn't stop at the first match.
                return true;
            });
        }

        public override ResultKind Parse(byte[] data)
        {
            // Parse can run many times while it reports Pending. The null check makes sure the
            // bytes are decoded and the dependencies are attached only on the first pass.
            if (model == null)
            {
                model = new Project(Name);
                BinaryDataReader reader = new BinaryDataReader();
                reader.Open(data);
                // The chunk data in front of the Project payload is skipped before Load reads from
                // the same reader.
                FileFormat.SkipChunkData(reader.Reader);
                model.Load(reader);
                reader.Close();
                ForEachDependency(AttachDependency);
            }

            bool isLoaded = true;
            bool failed = false;
            // Each dependency that isn't ready clears isLoaded. A dependency in the Failed state
            // also sets failed, and that takes precedence below.
            ForEachDependency(resource =>
            {
                resource.EnsureLoaded();
                if (!resource.IsReady)
                {
                    isLoaded = false;
                    if (resource.State == StateKind.Failed)
                    {
                        failed = true;
                    }
                }
            });

            // Controls are refreshed only once every dependency is ready.
            if (isLoaded)
            {
                model.Sequencer.AllMatch(RefreshControl);
            }
            // If one dependency failed and another is still pending, the result is Failed, not
            // Pending.
            if (failed)
            {
                return ResultKind.Failed;
            }
            if (!isLoaded)
            {
                return ResultKind.Pending;
            }
            return ResultKind.Success;
        }

        public bool IsBound
        {
            get
            {
                if (model == null)
                {
                    return false;
                }
                // Only TextureBase effects can make this false. Nested components are not checked
                // here, unlike in Parse.
                return model.Effects.AllMatch(IsTextureReady);
            }
        }

        internal Project TakeModel()
        {
            // Returns null while the instance isn't ready. Otherwise it clears the field, so a
            // later Dispose doesn't reset the Project the caller now owns.
            if (!IsReady)
            {
                return null;
            }
            Project taken = model;
            model = null;
            return taken;
        }

        /// <summary>
        /// Drops the reset model, so a later load decodes the data again.
        /// </summary>
        public override void Dispose()
        {
            if (model != null)
            {
                model.Reset();
                model = null;
            }
        }

        private void AttachDependency(StreamingResource resource)
        {
            resource.Attach(model);
        }

        private static bool RefreshControl(int index, Element element)
        {
            if (!(element is ControlObject))
            {
                return true;
            }
            ControlObject control = (ControlObject)element;
            // Assigning TargetIndex to its own value runs its setter again without changing the
            // index.
            control.TargetIndex = control.TargetIndex;
            return true;
        }

        private static bool IsTextureReady(int index, StreamingResource resource)
        {
            if (resource is TextureBase && !resource.IsReady)
            {
                return false;
            }
            return true;
        }
    }
}
