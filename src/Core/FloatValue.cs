/*
 * Wraps one float as a blendable value that is read from the stream, copied, overwritten by Merge,
 * or interpolated between two sources.
 */
namespace Core
{
	public class FloatValue : IBlendable
	{
		private float	value;
		public float Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public FloatValue():this(0f)
		{
		}
		public FloatValue(float value)
		{
			this.Value = value;
		}

		public IBlendable Duplicate()
		{
			return new FloatValue(this.Value);
		}
		public void Assign(IBlendable b)
		{
			// The cast throws InvalidCastException if given any other IBlendable type.
			this.Value = ((FloatValue)b).Value;
		}

		public void Merge(IBlendable value)
		{
			Assign(value);
		}

		public void Apply(IValueReader collectionPackage)
		{
			this.Value = collectionPackage.ReadFloat();
		}

		public void Blend(IBlendable source1, IBlendable source2, float progress)
		{
			// Progress 0 gives source2 and 1 gives source1: with source1 10, source2 2 and
			// progress 0.25, the result is (10-2)*0.25+2 = 4.
			float min = ((FloatValue)source2).Value;
			float blend
				= (((FloatValue)source1).Value - min) * progress + min;
			this.Value = blend;
		}
	};
}
