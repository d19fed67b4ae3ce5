/*
 * Holds a mesh vertex's rest position, texture coordinate and per-bone weight bytes, which
 * BoneWeightController blends.
 */
using Geometry;

namespace Core
{
	public class VertexWeight
	{
		/// <summary>
		/// One byte per bone index, each a share out of 255. Blending ignores index 0.
		/// </summary>
		private byte[] weights;
		private Vector2 pos;
		private Vector2 textureCoordinate;
		public byte[] Weights
		{
			get { return this.weights; }
			internal set { this.weights = value; }
		}
		public Vector2 Pos
		{
			get { return this.pos; }
			set { this.pos = value; }
		}
		public Vector2 TextureCoordinate
		{
			get { return this.textureCoordinate; }
			set { this.textureCoordinate = value; }
		}

		public VertexWeight(Vector2 pos, Vector2 textureCoordinate, byte[] weights)
		{
			this.Pos = pos;
			this.TextureCoordinate = textureCoordinate;
			this.Weights = weights;
		}

		public VertexWeight Duplicate()
		{
			// The copy shares the same weights array, so changing a byte in one is seen by both.
			return new VertexWeight(this.Pos, this.TextureCoordinate, this.Weights);
		}
	}
}
