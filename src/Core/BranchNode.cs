/*
 * Decides between two follow-up indices and queues the chosen one on the owning Project, based on
 * whether resources in the owner's effect cache are ready. Owner must be set before Evaluate,
 * because Evaluate reads Owner.Effects and calls Owner.Queue. Apply fills the node from a reader,
 * while Assign, Merge and Duplicate copy it from another BranchNode.
 */
namespace Core
{
    using System;
    using System.Collections.Generic;

    public class BranchNode : IBlendable
    {
        /// <summary>
        /// AddChild keeps this list free of duplicates, but Apply and Assign add entries without
        /// that check, so duplicates can come from a reader or from a copied node.
        /// </summary>
        public List<int> ChildIndices = new List<int>();
        private Project owner;
        private int successIndex;
        private int failureIndex;
        private bool inverted;

        internal Project Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        public int SuccessIndex
        {
            get { return this.successIndex; }
            set { this.successIndex = value; }
        }

        public int FailureIndex
        {
            get { return this.failureIndex; }
            set { this.failureIndex = value; }
        }

        public bool Inverted
        {
            get { return this.inverted; }
            set { this.inverted = value; }
        }

        public BranchNode()
        {
            // -1 means "no target": Evaluate then queues nothing for that outcome.
            this.SuccessIndex = -1;
            this.FailureIndex = -1;
            this.Inverted = false;
        }

        public bool HasChild(int id) =>
            this.ChildIndices.Contains(id);

        public void AddChild(int id)
        {
            if (!this.ChildIndices.Contains(id))
            {
                this.ChildIndices.Add(id);
            }
        }

        public void RemoveChild(int id)
        {
            this.ChildIndices.Remove(id);
        }

        public void ClearChildren()
        {
            this.ChildIndices.Clear();
        }

        public void Evaluate()
        {
            ResourceCache cache = this.Owner.Effects;
            bool result = true;
            // The inverted mode ignores ChildIndices and checks every resource in the cache.
            // Resources that are not a ComponentInstance pass. The first ComponentInstance that is
            // not ready sets the result to failure, and the callback returns false for it.
            if (this.Inverted)
            {
                cache.AllMatch(delegate (int id, StreamingResource resource) {
                    ComponentInstance instance = resource as ComponentInstance;
                    if (instance == null)
                    {
                        return true;
                    }
                    if (!instance.IsReady)
                    {
                        result = false;
                        return false;
                    }
                    return true;
                });
            }
            else
            {
                // Each child is loaded before its readiness is checked, and the first child that
                // is not ready ends the loop with failure. With an empty list the result stays
                // true, so SuccessIndex is queued.
                foreach (int id in this.ChildIndices)
                {
                    StreamingResource resource = cache.Get(id);
                    resource.EnsureLoaded();
                    if (!resource.IsReady)
                    {
                        result = false;
                        break;
                    }
                }
            }
            // Example: every child is ready, SuccessIndex is 4 and FailureIndex is -1, so Queue(4)
            // runs. If one child is not ready, the -1 causes nothing to be queued.
            int num = result ? this.SuccessIndex : this.FailureIndex;
            if (num != -1)
            {
                this.Owner.Queue(num);
            }
        }

        public void Assign(IBlendable other)
        {
            BranchNode node = (BranchNode) other;
            this.SuccessIndex = node.SuccessIndex;
            this.FailureIndex = node.FailureIndex;
            this.Inverted = node.Inverted;
            // The list is cleared and refilled rather than replaced, so this node keeps its own
            // list object and does not share the other node's list.
            this.ChildIndices.Clear();
            this.ChildIndices.AddRange(node.ChildIndices);
        }

        /// <summary>
        /// Merge behaves exactly like Assign: every field and the child list are replaced, not
        /// combined.
        /// </summary>
        public void Merge(IBlendable other)
        {
            Assign(other);
        }

        /// <summary>
        /// The stream layout is success index, failure index, inverted flag, a short child count,
        /// and then that many shorts. Children are cleared first, so the read list replaces the old
        /// one.
        /// </summary>
        public void Apply(IValueReader reader)
        {
            this.ChildIndices.Clear();
            this.SuccessIndex = reader.ReadShort();
            this.FailureIndex = reader.ReadShort();
            this.Inverted = reader.ReadBool();
            int num = reader.ReadShort();
            for (int i = 0; i < num; i++)
            {
                this.ChildIndices.Add(reader.ReadShort());
            }
        }

        public IBlendable Duplicate()
        {
            BranchNode node = new BranchNode();
            node.Assign(this);
            return node;
        }

        public void Blend(IBlendable from, IBlendable to, float amount)
        {
        }
    }
}
