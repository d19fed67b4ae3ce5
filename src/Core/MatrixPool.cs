using System;
using Rendering;
using Geometry;
namespace Core
{
    /// <summary>
    /// A pool of scratch Direct3D transforms
    /// </summary>
    internal class MatrixPool : IDrawable
    {
        // Most scratch transforms in use at once
        private const int Capacity = 16;
        // The scratch transforms
        private ITransform[] transforms;
        // Number of scratch transforms in use
        private int depth;
        // The current draw transform
        private ITransform current;
        // The only instance
        private static MatrixPool instance = new MatrixPool();
        /// <summary>
        /// The only instance
        /// </summary>
        public static MatrixPool Instance { get { return instance; } }
        /// <summary>
        /// The current draw transform
        /// </summary>
        public ITransform Current { get { return current; } private set { current = value; } }
        /// <summary>
        /// Builds the pool
        /// </summary>
        private MatrixPool()
        {
            // Runs once, when the static instance is first touched.
            IAudioEngine factory = SessionController.Instance.Factory;
            // Creates the scratch transforms
            transforms = new ITransform[Capacity];
            for (int index = 0; index < transforms.Length; index++)
            {
                // Sixteen slots; GetTransform throws once more than sixteen are in use without
                // Scoped releasing them.
                transforms[index] = factory.GetTransform();
            }
            // The current draw transform
            Current = factory.GetTransform();
            Current.LoadIdentity();
        }
        /// <summary>
        /// Gets the number of scratch transforms in use
        /// </summary>
        /// <returns>The number of scratch transforms in use</returns>
        public int GetDepth()
        {
            return depth;
        }
        /// <summary>
        /// Sets the number of scratch transforms in use
        /// </summary>
        /// <param name="value">The new number</param>
        /// <returns>The new number</returns>
        public int SetDepth(int value)
        {
            return depth = value;
        }
        /// <summary>
        /// Takes the next scratch transform
        /// </summary>
        /// <returns>A scratch transform</returns>
        public ITransform GetTransform()
        {
            // Returned transforms keep whatever matrix they last held, so callers must set them
            // fully.
            depth++;
            return transforms[depth - 1];
        }
        /// <summary>
        /// Runs the action, then restores the number of scratch transforms in use
        /// </summary>
        /// <param name="action">The action</param>
        public void Scoped(Action<IDrawable> action)
        {
            int saved = GetDepth();
            // If the action throws, the depth is not restored.
            action(this);
            SetDepth(saved);
        }
    }
}
