namespace Geometry
{
	/// <summary>
	/// 2次元ベクトル。
	/// </summary>
	public struct Vector2
	{
		/// <summary>X 成分。</summary>
		public float X;
		/// <summary>Y 成分。</summary>
		public float Y;
		/// <summary>指定した値を使って2次元ベクトルを生成する。</summary>
		public Vector2(float x,float y){X = x; Y = y;}
		#region コピー コンストラクタ
		/// <summary>指定した2次元整数ベクトルのコピーを生成する。</summary>
		public Vector2(IntPoint point){X = point.X; Y = point.Y;}
		#endregion
		#region Set
		/// <summary>値を設定する。</summary>
		public void Set(float x,float y){X = x; Y = y;}
		/// <summary>値を設定する。</summary>
		public void Set(Vector2 other){X = other.X; Y = other.Y;}
		#endregion
		#region Sub, -
		/// <summary>2 つの 2次元ベクトルの差を返す。</summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static Vector2 Difference(Vector2 left,Vector2 right){return new Vector2(left.X - right.X, left.Y - right.Y);}
		/// <summary>減算を行う。</summary>
		public void Subtract(Vector2 other){X -= other.X; Y -= other.Y;}
		#endregion
		#region Add, +
		/// <summary>2 つの 2次元ベクトルの和を返す。</summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static Vector2 Sum(Vector2 left,Vector2 right){return new Vector2(left.X + right.X, left.Y + right.Y);}
		/// <summary>加算を行う。</summary>
		public void Add(Vector2 other){X += other.X; Y += other.Y;}
		#endregion
		#region Mul
		/// <summary>乗算を行う。</summary>
		public void Multiply(Vector2 other){X *= other.X; Y *= other.Y;}
		/// <summary>指定したスカラー倍にする。</summary>
		public void Scale(float factor){X *= factor; Y *= factor;}
		#endregion
		#region Div
		/// <summary>除算を行う。</summary>
		public void Divide(Vector2 other){X /= other.X; Y /= other.Y;}
		#endregion
		#region Vector2d 基本定数
		/// <summary>(0, 0) を表す2次元ベクトル。</summary>
		public static readonly Vector2 Zero=new Vector2(0,0);
		/// <summary>(1, 1) を表す2次元ベクトル。</summary>
		public static readonly Vector2 One=new Vector2(1,1);
		#endregion
	}
}
