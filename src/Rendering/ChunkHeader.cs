using System.IO;
using System.Windows.Forms;
using Rendering;
using App.Capture;

namespace Rendering
{
	/// <summary>
	/// リソースをチャンクを使って読み込む際に使う構造体
	/// </summary>
	class ChunkHeader
	{
		/// <summary>
		/// Chunk ids are compared as raw little-endian ints read from the stream.
		/// </summary>
		internal const int HeaderChunkId = 544501094;
		internal const int DataChunkId = 1635017060;
		/// <summary>
		/// チャンクの識別子
		/// </summary>
		public int ChunkId;

		/// <summary>
		/// そのリソースの長さ
		/// </summary>
		public int ChunkSize;

		/// <summary>
		/// リソースの先頭ポジション
		/// </summary>
		public long DataOffset;

		/// <summary>
		/// このチャンクを読み込む
		/// </summary>
		/// <param name="reader">読み込み元</param>
		public void ReadHeader(BinaryReader reader)
		{
			ChunkId = reader.ReadInt32();
			ChunkSize = reader.ReadInt32();
			// Offset is taken after the 8-byte header, so it points at the chunk body.
			DataOffset = reader.BaseStream.Position;
		}

		/// <summary>
		/// このチャンクの末尾へ移動する
		/// </summary>
		/// <param name="reader">読み込み元</param>
		public void SkipChunk(BinaryReader reader)
		{
			// Jumps by the declared size and, after an odd size, the pad byte that keeps chunks on
			// even offsets.
			reader.BaseStream.Position = DataOffset + ChunkSize + (ChunkSize & 1);
		}
	};

}
