using System.IO;

namespace Core
{
	internal class FileFormat
	{
		/// <summary>
		/// The reader compares these values against the first two ints of a project file.
		/// </summary>
		internal const int HeaderMagic = 6386288;
		internal const int VersionStamp = 20090130;
		internal const EffectType DefaultChunkKind = EffectType.Stream;

		/// <summary>
		/// These helpers have empty bodies.
		/// </summary>
		internal static void SkipChunkData(BinaryReader reader)
		{
		}

		/// <summary>
		/// Called with each count or id as it is read; it records nothing.
		/// </summary>
		internal static void Trace(string name, int value)
		{
		}
	}
}
