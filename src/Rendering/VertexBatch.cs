/*
 * Holds one textured mesh in Direct3D vertex and index buffers and draws it on the shared device.
 * The caller fills vertices between Lock and Unlock, sets indices with SetIndices, and picks a
 * texture through the interface. Draw then pushes the texture, matrices, material and buffers to
 * the device and draws an indexed triangle list.
 */
using Microsoft.DirectX.Direct3D;
using Core;
using Geometry;

namespace Rendering
{
	// オブジェクト本体
	public class VertexBatch : IBufferWriter
	{
		private Texture texture;
		private Material material;
		private CustomVertex.PositionTextured[] vertices;

		private FlagKind usage;
		public FlagKind Usage { get { return usage; } private set { usage = value; } }
		private IndexBuffer indexBuffer;
		public IndexBuffer IndexBuffer { get { return indexBuffer; } private set { indexBuffer = value; } }
		private int indexCount;
		public int IndexCount { get { return indexCount; } private set { indexCount = value; } }
		private VertexBuffer vertexBuffer;
		public VertexBuffer VertexBuffer { get { return vertexBuffer; } private set { vertexBuffer = value; } }
		private int vertexCount; // 点数
		public int VertexCount { get { return vertexCount; } private set { vertexCount = value; } }

		public VertexBatch( FlagKind kind, int vertices, int indices )
		{
			Usage = kind;
			// The size is in bytes: 16-bit indices take 2 bytes each, so 6 indices need 12.
			IndexBuffer = new IndexBuffer( RenderingPlatform.Direct3DDevice, indices * 2, Microsoft.DirectX.Direct3D.Usage.None, Pool.Managed, true );
			VertexCount = vertices;
			VertexBuffer = new VertexBuffer( typeof(CustomVertex.PositionTextured), vertices, RenderingPlatform.Direct3DDevice, Microsoft.DirectX.Direct3D.Usage.None, CustomVertex.PositionTextured.Format, Pool.Managed );
		}

		/// <summary>
		/// SetPosition and SetTextureCoordinate write into the array returned by Lock, so call them only between Lock and
		/// Unlock.
		/// </summary>
		public void SetPosition( int index, Vector2 position ) {
			// Z is fixed at 0, so all vertices lie in one plane.
			vertices[ index ].X = position.X;
			vertices[ index ].Y = position.Y;
			vertices[ index ].Z = 0;
		}
		public void SetTextureCoordinate( int index, Vector2 uv ) {
			vertices[ index ].Tu = uv.X;
			vertices[ index ].Tv = uv.Y;
		}

		public void Lock( int index ) {
			// Locks from offset 0 and keeps the returned array in vertices for the setters.
			vertices = (CustomVertex.PositionTextured[])VertexBuffer.Lock( 0, LockFlags.None );
		}
		public void Unlock( )
		{
			VertexBuffer.Unlock();
		}

		public void SetIndices( short[] list )
		{
			// Without Default usage no indices are written and IndexCount stays 0, so Draw draws
			// no triangles.
			if( Usage != FlagKind.Default ) return; // 書き込み不可
			IndexBuffer.SetData( list, 0, LockFlags.None );
			// This is the triangle count of a triangle list: 6 indices give 2 triangles.
			IndexCount = list.Length / 3;
		}

		// 画像設定 nullで画無し
		void IBufferWriter.SetTexture( TextureBase image ) {
			// A non-null image must be a TextureAsset, or the cast throws InvalidCastException.
			texture = image == null ? null : ( (TextureAsset)image ).Texture;
		}
		public void Draw( int index, ITransform transform, Color32 color, ITransform uv )
		{
			var device = RenderingPlatform.Direct3DDevice;
			device.SetTexture( 0, texture );
			// Both matrices are cast to TransformMatrix, so any other ITransform type throws here.
			device.Transform.Texture0 = ((TransformMatrix)uv).Matrix;
			device.Transform.World = ((TransformMatrix)transform).Matrix;
			// The one colour sets both diffuse and ambient, and the struct is then copied to the
			// device.
			material.Diffuse = material.Ambient = System.Drawing.Color.FromArgb( color.ArgbValue );
			device.Material = material;
			device.SetStreamSource( 0, VertexBuffer, 0 ); // 頂点
			device.VertexFormat = CustomVertex.PositionTextured.Format;
			device.Indices = IndexBuffer;
			// Draws IndexCount triangles over vertices 0 to VertexCount minus 1, starting at index
			// 0.
			device.DrawIndexedPrimitives( PrimitiveType.TriangleList, 0, 0, VertexCount, 0, IndexCount );
		}

		public void Dispose()
		{
			IndexBuffer.Dispose();
			VertexBuffer.Dispose();
		}
	}
} // namespace Rendering
