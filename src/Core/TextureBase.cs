using Rendering;

namespace Core
{
    /// <summary>
    /// 描画要素の基本クラス。
    /// </summary>
    public abstract class TextureBase : StreamingResource
    {
        /// <summary>
        /// リソースがすでにロードされているかを調べる
        /// </summary>
        /// <param name="theOwner">しようするオブジェクト</param>
        /// <returns>調べた結果</returns>
        public abstract bool IsLoaded(Geometry.IntPoint theOwner);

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
