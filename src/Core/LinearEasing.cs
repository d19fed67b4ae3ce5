/*
 * Interpolate returns from's value until time reaches to's time, then to's value, so values step
 * rather than blend.
 */
namespace Core
{
	/// <summary>
	/// 区画アニメ
	/// </summary>
	public class LinearEasing : IInterpolator
	{
		public float Interpolate( float time, CurvePoint from, CurvePoint to ) {
			var start = from.Time; // 前の枠
			var position = ( time - start ) / ( to.Time - start ); // 線形位置
			return position >= 1 ? to.Value : from.Value;
		}

		public void Apply( IValueReader reader ) {
		}
	}
}
