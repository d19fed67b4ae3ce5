//	ベクトルやサイズなど
namespace Geometry
{
	/// <summary>
	/// 位置を格納する構造体
	/// </summary>
	public struct IntPoint
	{
		/// <summary>
		/// 横方向の値
		/// </summary>
		public int X;

		/// <summary>
		/// 縦方向の値
		/// </summary>
		public int Y;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="x">横方向の値</param>
		/// <param name="y">縦方向の値</param>
		public IntPoint(int x, int y)
		{
			// Plain value struct; copies are independent, so Set, Add and Subtract on a copy leave
			// the original unchanged.
			X = x;
			Y = y;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="x">横方向の値</param>
		/// <param name="y">縦方向の値</param>
		public void Set(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="rhs">初期化する値</param>
		public void Set(IntPoint rhs)
		{
			X = rhs.X;
			Y = rhs.Y;
		}

		/// <summary>
		/// 引き算
		/// </summary>
		/// <param name="rhs">差分の値</param>
		public void Subtract(IntPoint rhs)
		{
			// No overflow check: int wraps silently under unchecked arithmetic.
			X -= rhs.X;
			Y -= rhs.Y;
		}

		/// <summary>
		/// 足し算
		/// </summary>
		/// <param name="rhs">足される値</param>
		public void Add(IntPoint rhs)
		{
			X += rhs.X;
			Y += rhs.Y;
		}

		/// <summary>
		/// 原点を表す
		/// </summary>
		public static readonly IntPoint Zero = new IntPoint(0, 0);

		/// <summary>
		/// 最小サイズを表す
		/// </summary>
		public static readonly IntPoint One = new IntPoint(1, 1);
	}
}
