/*
 * Wraps an integer point as a blendable value. It reads X then Y as two 32-bit integers, copies or
 * overwrites on Merge, and interpolates each component.
 */
using Geometry;

namespace Core
{
	public class IntPointValue : IBlendable
	{
		private IntPoint value;
		public IntPoint Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public IntPointValue():this(IntPoint.Zero)
		{
		}
		public IntPointValue(IntPoint value)
		{
			this.Value = value;
		}

		public IBlendable Duplicate()
		{
			return new IntPointValue(this.Value);
		}
		public void Assign(IBlendable b)
		{
			IntPointValue source = (IntPointValue)b;
			this.Value = source.Value;
		}

		public void Merge(IBlendable value)
		{
			Assign(value);
		}

		public void Apply(IValueReader collectionPackage)
		{
			int width = collectionPackage.ReadInt();
			int height = collectionPackage.ReadInt();
			this.Value = new IntPoint(width, height);
		}

		public void Blend(IBlendable source1, IBlendable source2, float progress)
		{
			IntPoint a = ((IntPointValue)source2).Value;
			IntPoint current = ((IntPointValue)source1).Value;

			// With source1 (10,5), source2 (0,0) and progress 0.5, the result is (5,2), because
			// the int cast truncates 2.5 toward zero.
			current.Subtract(a);
			current.X = (int)(current.X * progress);
			current.Y = (int)(current.Y * progress);
			current.Add(a);
			this.Value = current;
		}
	};
}
