/*
 * Wraps a string as a blendable value. Merge overwrites it, and Blend changes nothing, so a string
 * keeps its last assigned value however far a blend has progressed.
 */
namespace Core
{
	public class StringValue : IBlendable
	{
		private string	value;
		public string Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public StringValue():this("")
		{
		}
		public StringValue(string value)
		{
			this.Value = value;
		}

		public IBlendable Duplicate()
		{
			return new StringValue(this.Value);
		}
		public void Assign(IBlendable b)
		{
			this.Value = ((StringValue)b).Value;
		}

		public void Merge(IBlendable value)
		{
			Assign(value);
		}

		public void Apply(IValueReader collectionPackage)
		{
			// Reads a length-prefixed string, and a zero or negative length gives an empty string.
			this.Value = collectionPackage.ReadString();
		}

		public void Blend(IBlendable source1, IBlendable source2, float progress)
		{
		}
	};
}
