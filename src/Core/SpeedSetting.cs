namespace Core
{
	/// <summary>
	/// The node's rotation slot: an angle in radians, a count kept with it, and the mode that
	/// decides whether the angle follows the node's motion (LoopMode.Auto).
	/// </summary>
	public class SpeedSetting : IBlendable
	{
		private float value;
		private int count;
		private LoopMode mode;

		public float Value { get { return value; } }
		public LoopMode Mode { get { return mode; } }

		public SpeedSetting( float value, int count, LoopMode mode )
		{
			this.value = value;
			this.count = count;
			this.mode = mode;
		}

		public IBlendable Duplicate() { return new SpeedSetting( value, count, mode ); }
		public void Assign( IBlendable other ) { var source = (SpeedSetting)other; value = source.value; count = source.count; mode = source.mode; }
		public void Merge( IBlendable other ) { Assign( other ); }
		public void Apply( IValueReader reader )
		{
			value = reader.ReadFloat();
			count = reader.ReadInt();
			mode = reader.Read<LoopMode>();
		}

		/// <summary>
		/// Amount 0 gives second, 1 gives first; the count and mode come from first.
		/// </summary>
		public void Blend( IBlendable first, IBlendable second, float amount )
		{
			var to = (SpeedSetting)first;
			float from = ((SpeedSetting)second).value;
			value = ( to.value - from ) * amount + from;
			count = to.count;
			mode = to.mode;
		}
	}
}
