using Rendering;

namespace Core
{
    /// <summary>
    /// 描画要素の基本クラス。
    /// </summary>
    public abstract class TextureBase : StreamingResource
    {
        /// <summary>
        /// テクスチャの画素が当たりかどうかを調べる
        /// </summary>
        /// <param name="pixel">調べる画素</param>
        /// <returns>調べた結果</returns>
        public abstract bool HitTest(Geometry.IntPoint pixel);

        /// <summary>
        /// 要素の標準サイズを取得する
        /// </summary>
        public abstract Geometry.IntPoint Size { get; }

        /// <summary>
        /// Every subclass reports itself as a texture kind; subclasses do not override this.
        /// </summary>
        public override Direction Kind
        {
            get { return Direction.Texture; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="name">要素名</param>
        protected TextureBase(string name)
            : base(name)
        {
        }

    }
}
