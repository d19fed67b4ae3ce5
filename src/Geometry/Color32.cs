// 描画属性を扱う
namespace Geometry
{
	/// <summary>
	/// 描画属性構造体
	/// αを付けるのに便利かなと
	/// </summary>
	public struct Color32
	{
		public byte Red;
		public byte Green;
		public byte Blue;
		public byte Alpha;
		public int ArgbValue {
			// Packs as 0xAARRGGBB; with Alpha at 128 or more the result is negative, which
			// Color.FromArgb expects.
			get { return (Alpha << 24) | (Red << 16) | (Green << 8) | Blue; }
		}
		public int RgbaValue {
			get { return (Red << 24) | (Green << 16) | (Blue << 8) | Alpha; }
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="red">r</param>
		/// <param name="green">g</param>
		/// <param name="blue">b</param>
		/// <param name="alpha">a</param>
		public Color32(byte red,byte green,byte blue,byte alpha) {
			Red = red; Green = green; Blue = blue; Alpha = alpha;
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="color">色</param>
		public Color32(Color32 color) {
			Red = color.Red; Green = color.Green; Blue = color.Blue; Alpha = color.Alpha;
		}
		/// <summary>
		/// Takes the RGBA order of RgbaValue, not ArgbValue.
		/// </summary>
		public Color32(int rgba) {
			Red = (byte)((rgba >> 24) & 0x000000ff);
			Green = (byte)((rgba >> 16) & 0x000000ff);
			Blue = (byte)((rgba >> 8) & 0x000000ff);
			Alpha = (byte)( rgba & 0x000000ff);
		}
		/// <summary>
		/// オブジェクトに値を代入
		/// </summary>
		/// <param name="red">r</param>
		/// <param name="green">g</param>
		/// <param name="blue">b</param>
		/// <param name="alpha">a</param>
		public void Set(byte red, byte green, byte blue, byte alpha) {
			Red = red; Green = green; Blue = blue; Alpha = alpha;
		}
		/// <summary>
		/// オブジェクトに値を代入
		/// </summary>
		/// <param name="color">新しい描画属性</param>
		public void Set(Color32 color) {
			Red = color.Red; Green = color.Green; Blue = color.Blue; Alpha = color.Alpha;
		}
		/// <summary>
		/// 色同士の乗算
		/// </summary>
		/// <param name="color">掛け合わせる色</param>
		public void Modulate(Color32 color) {
			// Multiplies as fractions of 255, e.g. 200 by 128 gives 100; the integer product never
			// overflows int.
			Red = (byte)(Red * color.Red / 255);
			Green = (byte)(Green * color.Green / 255);
			Blue = (byte)(Blue * color.Blue / 255);
			Alpha = (byte)(Alpha * color.Alpha / 255);
		}
		public static readonly Color32 White = new Color32(255, 255, 255, 255);
	}
}
