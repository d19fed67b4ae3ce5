/*
 * Interpolates linearly between two curve points and reads no data of its own.
 */
namespace Core
{
	public class LinearCurve : IInterpolator
	{
		public float Interpolate(float val, CurvePoint b1, CurvePoint b2)
		{
			float min1 = b1.Time;
			// With times 0 to 2 and values 10 to 20, a val of 1 gives blend 0.5 and a result of
			// 15.
			float blend = (val - min1)
			              / (b2.Time - min1);
			float min2 = b1.Value;
			return (b2.Value - min2) * blend + min2;
		}

		// dummy
		public void Apply(IValueReader collectionPackage)
		{
		}
	}
}
