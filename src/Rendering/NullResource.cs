/*
 * A read-only resource whose parse always succeeds and which holds nothing to dispose.
 */
using Core;

namespace Rendering
{
	public class NullResource : ReadOnlyResource
	{
		public NullResource(string name)
			: base(name)
		{
		}

		public override ResultKind Parse(byte[] data)
		{
			return ResultKind.Success;
		}

		public override void Dispose()
		{
		}
	}
}
