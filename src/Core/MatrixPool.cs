using System;
using Rendering;
using Geometry;
namespace Core
{
    /// <summary>
    /// 暂存Direct3D变换矩阵的池
    /// </summary>
    internal class MatrixPool : IDrawable
    {
        // 暂存变换矩阵的上限
        private const int Capacity = 16;
        // 暂存的变换矩阵
        private ITransform[] transforms;
        // 使用中的变换矩阵数
        private int depth;
        // 当前的绘制变换
        private ITransform current;
        // 唯一的实例
        private static MatrixPool instance = new MatrixPool();
        /// <summary>
        /// 唯一的实例
        /// </summary>
        public static MatrixPool Instance { get { return instance; } }
        /// <summary>
        /// 当前的绘制变换
        /// </summary>
        public ITransform Current { get { return current; } private set { current = value; } }
        /// <summary>
        /// 构建
        /// </summary>
        private MatrixPool()
        {
            // Runs once, when the static instance is first touched.
            IAudioEngine factory = SessionController.Instance.Factory;
            //生成暂存的变换矩阵
            transforms = new ITransform[Capacity];
            for (int index = 0; index < transforms.Length; index++)
            {
                // Sixteen slots; GetTransform throws once more than sixteen are in use without
                // Scoped releasing them.
                transforms[index] = factory.GetTransform();
            }
            // 当前的绘制变换
            Current = factory.GetTransform();
            Current.LoadIdentity();
        }
        /// <summary>
        /// 取使用中的变换矩阵数
        /// </summary>
        /// <returns>使用中的变换矩阵数</returns>
        public int GetDepth()
        {
            return depth;
        }
        /// <summary>
        /// 设置使用中的变换矩阵数
        /// </summary>
        /// <param name="value">设置值</param>
        /// <returns>设置值</returns>
        public int SetDepth(int value)
        {
            return depth = value;
        }
        /// <summary>
        /// 取暂存的变换矩阵
        /// </summary>
        /// <returns>暂存的变换矩阵</returns>
        public ITransform GetTransform()
        {
            // Returned transforms keep whatever matrix they last held, so callers must set them
            // fully.
            depth++;
            return transforms[depth - 1];
        }
        /// <summary>
        /// 执行处理，结束后恢复使用中的变换矩阵数
        /// </summary>
        /// <param name="action">处理</param>
        public void Scoped(Action<IDrawable> action)
        {
            int saved = GetDepth();
            // If the action throws, the depth is not restored.
            action((IDrawable)this);
            SetDepth(saved);
        }
    }
}
