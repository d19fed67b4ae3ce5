/*
 * Stores keyframes of a time-value curve, each with the interpolator for the span that ends at it.
 * Read fills a point and its interpolator from a reader. Evaluate finds the span for a time and
 * lets the span's end point interpolate.
 */
using System.Collections.Generic;

namespace Core
{
	public class CurvePoint
	{
		private float mTime;
		private float mValue;
		private IInterpolator mCurve;

		public float Time
		{
			get { return mTime; }
			set { mTime = value; }
		}

		public float Value
		{
			get { return mValue; }
			set { mValue = value; }
		}

		public IInterpolator Curve
		{
			get { return mCurve; }
			private set { mCurve = value; }
		}

		public void SetCurveType(SortKind kind)
		{
			switch (kind)
			{
			case SortKind.Linear:
				Curve = new LinearCurve();
				return;
			case SortKind.Ease:
				Curve = new LinearEasing();
				return;
			case SortKind.Step:
				Curve = new StepCurve();
				return;
			case SortKind.Wave:
				Curve = new WaveInterpolator();
				return;
			case SortKind.None:
			default:
				Curve = null;
				return;
			}
		}

		internal CurvePoint()
		{
		}

		public CurvePoint(float time, float value)
		{
			Time = time;
			Value = value;
		}

		public void Read(IValueReader reader)
		{
			Time = reader.ReadFloat();
			Value = reader.ReadFloat();
			SortKind kind = reader.Read<SortKind>();
			SetCurveType(kind);
			if (Curve != null)
			{
				Curve.Apply(reader);
			}
		}

		public float EvaluateBetween(float time, CurvePoint previous)
		{
			if (Curve != null)
			{
				return Curve.Interpolate(time, previous, this);
			}
			return previous.Value;
		}

		// Interpolates between the first point past the time and the point before it.
		public static float Evaluate(float time, List<CurvePoint> points)
		{
			// With points at times 0, 1 and 2, time 1.5 interpolates from 1 to 2, and a time
			// before 0 pairs the first point with itself. Time 2 or later returns the last value,
			// and an empty list throws here.
			CurvePoint previous = points[0];
			foreach (CurvePoint point in points)
			{
				if (point.Time > time)
				{
					return point.EvaluateBetween(time, previous);
				}
				previous = point;
			}
			return points[points.Count - 1].Value;
		}
	}
}
