/*
 * Defines elements that load their settings from a value reader, a keyed store of loaded
 * resources, and reader helpers. GridTile cuts its area into a 3×3 grid of cells using its clamped
 * start and end bounds. It rebuilds each cell's size and texture offset only after a setter,
 * Initialize or a target lookup sets its dirty flag. On render it shrinks the edge cells by the
 * render offset and stretches the middle band to fill the rest. GridTile2 writes a grid mesh whose
 * texture coordinates, bent by Curve, are rebuilt each time its target texture resolves.
 * ResourceCache creates one resource per id according to its kind and disposes entries as they are
 * removed.
 */
using System;
using System.Collections.Generic;
using Core;
using Geometry;

namespace Core
{
	//
	//==========================================================================
	//	オブジェクト(アニメ付き)
	//==========================================================================
	//

	public class GridTile : Element, IHasResource
	{
		/// <summary>
		/// Row-major, so the cell at row r and column c is r*3+c, the order both UpdateCells and
		/// QueueRender walk; null until Initialize.
		/// </summary>
		private Cell[] cells = new Cell[ 9 ];
		/// <summary>
		/// Set by the setters, Initialize and each target lookup; cleared only at the end of
		/// UpdateCells, so cells rebuild on the render after any change.
		/// </summary>
		private bool dirty;

		private Vector2 size = new Vector2( 10, 10 );
		private Vector2 origin = Vector2.Zero;
		/// <summary>
		/// Writing these public fields directly does not set dirty; the Start and End properties
		/// do.
		/// </summary>
		public Vector2 start = Vector2.Zero;
		public Vector2 end = Vector2.Zero;
		private int targetId = -1;
		private TextureBase target;
		private Color32 color = Color32.White;

		public Vector2 Size
		{
			get { return size; }
			set { size = value; dirty = true; }
		}
		public Vector2 Origin
		{
			get { return origin; }
			set { origin = value; dirty = true; }
		}
		public Vector2 Start
		{
			get { return start; }
			set { start = value; dirty = true; }
		}
		public Vector2 End
		{
			get { return end; }
			set { end = value; dirty = true; }
		}
		private void UpdateCells()
		{
			if( !dirty ) return;

			var textureSize = new Vector2( Target.Size ); // アニメの大きさ(分割済み)
			// Per axis, start is clamped to at least zero and end to at most Size, giving the
			// bands [0, low], [low, high] and [high, Size].
			var low = new Vector2( System.Math.Max( 0, start.X ), System.Math.Max( 0, start.Y ) );
			var high = new Vector2( System.Math.Min( Size.X, end.X ), System.Math.Min( Size.Y, end.Y ) );

			var offsets = new Vector2[] {
				origin,
				low,
				high };
			// The second and third offsets are the clamped bounds divided by the texture size and
			// shifted by origin; the first is origin itself.
			offsets[ 1 ].Divide( textureSize ); offsets[ 1 ].Add( origin );
			offsets[ 2 ].Divide( textureSize ); offsets[ 2 ].Add( origin );
			// Extents are the band widths low, high minus low, and Size minus high; with Size
			// (10,10), start (3,3) and end (7,7) they are 3, 4 and 3.
			var extents = new Vector2[] {
				low,
				high,
				Size }; extents[ 1 ].Subtract( low ); extents[ 2 ].Subtract( high );

			var cellIndex = 0;
			for( int row = 0; row < 3; row++ )
			{
				for( int column = 0; column < 3; column++ )
				{
					var cell = cells[ cellIndex ]; cellIndex++;
					// A cell is drawn only if its column's width times its row's height is
					// positive; with start (0,0) the first band is empty, so the five cells in row
					// 0 or column 0 are disabled.
					if( extents[ column ].X * extents[ row ].Y <= 0 )
					{
						cell.IsEnabled = false;
						continue;
					}

					// 描く必要あり
					cell.IsEnabled = true;
					cell.Batch.SetTexture( Target );
					cell.Batch.SetSize( new Vector2( extents[ column ].X, extents[ row ].Y ) );
					cell.Batch.SetOffset( new Vector2( offsets[ column ].X, offsets[ row ].Y ) );
				}
			}

			dirty = false;
		}
		public int TargetId
		{
			get { return targetId; }
			// Dropping the cached target forces a new lookup, which sets dirty itself; so dirty is
			// set here only when the id becomes -1.
			set { targetId = value; target = null; if( targetId == -1 ) dirty = true; }
		}
		public TextureBase Target
		{
			get
			{
				// A texture that is not ready is dropped, so the lookup repeats on later reads
				// until it is ready, marking the cells dirty each time.
				if( target == null && targetId != -1 )
				{
					target = Context.Effects.Get( targetId ) as TextureBase;
					if( target != null && target.IsReady == false ) target = null;
					dirty = true;
				}
				return target;
			}
		}
		public Color32 Color
		{
			get { return color; }
			set { color = value; }
		}

		internal override void Initialize( int index, Project project )
		{
			base.Initialize( index, project );

			// Old cells release their batches before being replaced, so Initialize can run again;
			// each new cell gets its own batch for this index.
			for( var i = 0; i < cells.Length; i++ )
			{
				if( cells[ i ] != null ) cells[ i ].Release();
				cells[ i ] = new Cell( index );
			}

			dirty = true;
		}

		public GridTile() { }

		public override BufferKind Kind { get { return BufferKind.GridTile; } }
		public override ElementInstance CreateInstance( SceneNode node )
		{
			return new GridTileView( node, this );
		}

		public void QueueRender( int index, ITransform transform, Color32 tint, Vector2 offset, Vector2 extent )
		{
			UpdateCells();
			tint.Modulate( Color );

			// Three transforms from the scoped drawable serve as the world matrix, the per-cell
			// scale and the uv transform, which is offset by extent.
			MatrixPool.Instance.Scoped( delegate( IDrawable drawable )
			{
				ITransform world = drawable.GetTransform();
				ITransform scaling = drawable.GetTransform();
				ITransform uv = drawable.GetTransform();
				uv.Offset( extent );
				var low = new Vector2( System.Math.Max( 0, start.X ), System.Math.Max( 0, start.Y ) );
				var high = new Vector2( System.Math.Min( Size.X, end.X ), System.Math.Min( Size.Y, end.Y ) );

				// Edge bands are divided by offset and the middle fills the rest. With Size 10,
				// bounds 3 and 7 and offset 2 on an axis: lowSize 1.5, highSize 1.5, highStart
				// 8.5, middle (10 − 3) / 4 = 1.75, so the middle band of width 4 spans 1.5 to 8.5.
				// With offset 1 every scale is 1 and positions are 0, 3 and 7.
				var lowSize = low;			lowSize.Divide( offset );
				var highSize = Size;		highSize.Subtract( high ); highSize.Divide( offset );
				var highStart = Size;		highStart.Subtract( highSize );

				var positions = new [] { Vector2.Zero, lowSize, highStart };

				var edges = lowSize;		edges.Add( highSize );
				var span = high;			span.Subtract( low );
				var middle = Size;			middle.Subtract( edges ); middle.Divide( span );
				var unit = Vector2.One;	unit.Divide( offset );

				var scales = new [] { unit, middle, unit };

				var cellIndex = 0;
				Vector2 scale = default( Vector2 ), position = default( Vector2 );
				int row, column;
				Cell cell;
				for( row = 0; row < 3; row++ )
				for( column = 0; column < 3; column++ )
				{
					cell = cells[ cellIndex ]; cellIndex++;
					if( cell.IsEnabled == false ) continue;

					// A cell takes X from its column's scale and position and Y from its row's.
					scale.X = scales[ column ].X;	scale.Y = scales[ row ].Y;	scaling.Scale( scale );
					position.X = positions[ column ].X;	position.Y = positions[ row ].Y;		world.Translate( position );
					world.PreMultiply( scaling );
					world.Multiply( transform );
					cell.Batch.Draw( index, world, tint, uv );
				}
			} );
		}

		internal override void Reset()
		{
			base.Reset();

			var cellList = cells;
			// Batches are disposed and nulled while the cells stay in the array until Initialize
			// replaces them.
			Array.ForEach( cellList, ( cell ) => cell.Release() );
		}

		// 読込
		internal override void Read( IValueReader reader, Project project )
		{
			// Stream order: size, origin, start and end as float pairs, a short target id, then
			// four color bytes; the vectors go straight to fields without setting dirty.
			base.Read( reader, project );

			size = ReaderExtensions.ReadVector2( reader );
			origin = ReaderExtensions.ReadVector2( reader );
			start = ReaderExtensions.ReadVector2( reader );
			end = ReaderExtensions.ReadVector2( reader );
			TargetId = reader.ReadShort();
			Color = ReaderExtensions.ReadColor( reader ); // アニメ色
		}

		/// <summary>
		/// Release disposes the batch once and nulls it, so calling it again does nothing.
		/// </summary>
		private class Cell
		{
			private bool isEnabled;
			private IBatch batch;

			public bool IsEnabled
			{
				get { return isEnabled; }
				set { isEnabled = value; }
			}
			internal IBatch Batch
			{
				get { return batch; }
				set { batch = value; }
			}

			internal Cell( int index )
			{
				IsEnabled = true;
				Batch = SessionController.Instance.Factory.CreateBatch( index );
			}

			internal void Release()
			{
				if( Batch != null )
				{
					Batch.Dispose();
					Batch = null;
				}
			}
		}
	}

	public class TreeNode : Element
	{
		int depth;
		public int Depth { get { return depth; } private set { depth = value; } }

		ObjectNode layer;
		public ObjectNode Layer { get { return layer; } set { layer = value; } }

		TreeNode parent;
		public TreeNode Parent { get { return parent; } private set { parent = value; } }

		List<TreeNode> children;
		public List<TreeNode> Children { get { return children; } private set { children = value; } }

		Vector2 position;
		public Vector2 Position { get { return position; } set { position = value; } }

		Vector2 extent; // サイズ
		public Vector2 Extent { get { return extent; } private set { extent = value; } }

		// --- ---

		public override BufferKind Kind { get { return BufferKind.Tree; } }

		public void AddChild( TreeNode child ) // 子追加
		{
			// The child takes this node's Layer as it is now; later changes to Layer do not reach
			// existing children.
			Children.Add( child ); child.Parent = this; child.Layer = Layer;
		}

		public TreeNode()
		{
			Children = new List<TreeNode>();
		}

		internal override void Initialize( int index, Project project )
		{
			base.Initialize( index, project );
		}

		public override ElementInstance CreateInstance( SceneNode node ) { return new LinkedControl( node, this ); }

		public void Render( int offset, ITransform transform, Color32 color )
		{
		}


		// 読込
		internal override void Read( IValueReader reader, Project project )
		{
			base.Read( reader, project );

			Depth = reader.ReadInt();
			Position = ReaderExtensions.ReadVector2( reader );
			Extent = ReaderExtensions.ReadVector2( reader );
		}
	}

	public class GridTile2 : Element, IHasResource
	{
		private short[] indices;
		private TextureBase target;
		/// <summary>
		/// Set by TargetId and CreateMesh; cleared only once the target resolves or the id is -1.
		/// </summary>
		private bool targetDirty;
		IBufferWriter mesh;
		private Vector2 scale;
		private IntPoint gridSize = new IntPoint( 10, 10 );
		private Color32 color = Color32.White;
		private Vector2 extent;
		private Vector2 curve = Vector2.Zero;

		int targetId = -1;
		internal IBufferWriter Mesh { get { return mesh; } private set { mesh = value; } }

		public override BufferKind Kind { get { return BufferKind.GridTile2; } }
		public Vector2 Scale { get { return scale; } set { scale = value; } }
		public IntPoint GridSize { get { return gridSize; } set { gridSize = value; } }
		public Color32 Color { get { return color; } set { color = value; } }
		public Vector2 Extent { get { return extent; } set { extent = value; } }
		public Vector2 Curve { get { return curve; } set { curve = value; } }
		public int TargetId { get { return targetId; } set { targetId = value; targetDirty = true; } }
		public TextureBase Target { get { RefreshTarget( -1 ); return target; } } // アニメ

		private bool RefreshTarget( int index )
		{
			// Returns false when nothing is pending or the texture is not ready; in the second
			// case targetDirty stays true so the next call retries. An id of -1 gives a null
			// texture and leaves vertices untouched.
			if( !targetDirty ) return false;

			if( targetId == -1 ) target = null;
			else
			{
				target = Context.Effects.Get( targetId ) as TextureBase;
				if( target != null && target.IsReady == false )
				{
					target = null;
					return false;
				}
			}
			// Vertices are rebuilt because they are divided by the texture size; with no texture
			// there is nothing to divide by.
			if( Mesh != null )
			{
				Mesh.SetTexture( target );
				if( target != null ) BuildVertices( index );
			}
			targetDirty = false;
			return true;
		}

		private void BuildIndices()
		{ // 面のインデックス
			// Each row holds X+1 vertices; the quad with top-left vertex a gives triangles (a,
			// a+1, a+stride) and (a+stride, a+1, a+stride+1), so with X = 2 the first quad is 0,
			// 1, 3, 3, 1, 4.
			int count = GridSize.X * GridSize.Y * 2 * 3;
			if( indices == null || indices.Length != count ) indices = new short[ count ];
			var list = indices;

			int stride = GridSize.X + 1;
			int position = 0;
			for( int row = 0; row < GridSize.Y; row++ )
			{
				int rowStart = row * stride;
				for( int column = 0; column < GridSize.X; column++ )
				{
					// Stored as short, so indices stay correct only while (X+1)*(Y+1) is at most
					// 32768.
					list[ position ] = (short)(rowStart + column);
					list[ position + 1 ] = (short)(list[ position ] + 1);
					list[ position + 2 ] = (short)(list[ position ] + stride);
					list[ position + 3 ] = list[ position + 2 ];
					list[ position + 4 ] = list[ position + 1 ];
					list[ position + 5 ] = (short)(list[ position + 2 ] + 1);
					position += 6;
				}
			}
		}

		private void BuildVertices( int index ) // ポリ
		{
			// Called only with a non-null target, whose size divides every coordinate.
			var writer = Mesh; writer.Lock( index );
			int columns = GridSize.X; int rows = GridSize.Y;
			IntPoint textureSize = target.Size;
			Vector2 size = new Vector2( textureSize.X, textureSize.Y );

			int vertex = 0;
			for( int row = 0; row <= rows; row++ ) // 縦
			{
				// v is remapped to (1 − b)v² + bv with b = Curve.Y + 1, keeping 0 and 1 fixed; at
				// v 0.5, Curve.Y 0 keeps 0.5, −1 gives 0.25 and 1 gives 0.75.
				float v = (float)row / (float)rows;
				float bendY = Curve.Y + 1f;
				v *= ( 1f - bendY ) * v + bendY;
				// Each row's left point runs from (0,0) to (0,Extent.Y) and its right point from
				// (Extent.X,0) to Extent, both with zero tangents; vertices lie between them at
				// the remapped u.
				var left = GeometryUtil.ScaledHermite( new Vector2( 0, 0 ), Vector2.Zero, new Vector2( 0, Extent.Y ), Vector2.Zero, v, 3f );
				var right = GeometryUtil.ScaledHermite( new Vector2( Extent.X, 0 ), Vector2.Zero, Extent, Vector2.Zero, v, 3f );
				for( int column = 0; column <= columns; column++ ) // 横
				{
					float u = (float)column / (float)columns;
					float bendX = Curve.X + 1f;
					u *= ( 1f - bendX ) * u + bendX;
					var point = GeometryUtil.ScaledHermite( left, Vector2.Zero, right, Vector2.Zero, u, 3f );
					// Divided by the texture size, then Scale is added; written in the row-major
					// order BuildIndices expects.
					point.Divide( size );
					point.Add( Scale );
					Mesh.SetTextureCoordinate( vertex, point );
					vertex++;
				}
			}

			writer.Unlock();
		}

		private void CreateMesh()
		{ // ポリ生成
			if( Mesh != null ) Mesh.Dispose();
			Mesh = SessionController.Instance.Factory.CreateWriter( Index, FlagKind.Default, ( GridSize.X + 1 ) * ( GridSize.Y + 1 ), GridSize.X * GridSize.Y * 2 * 3 );
			// Mesh is assigned before Target is read, and the target is refreshed again, so the
			// texture and vertices are written into this new mesh.
			targetDirty = true;
			// Reading Target runs RefreshTarget(-1), writing texture and vertices into the new
			// mesh; if the texture is not ready it stays pending for Draw.
			Mesh.SetTexture( Target );
			BuildIndices();
			Mesh.SetIndices( indices );
		}

		// 読込
		internal override void Read( IValueReader reader, Project project )
		{
			base.Read( reader, project );
			// A new GridSize takes effect only at the next CreateMesh, which Initialize calls.
			TargetId = reader.ReadShort();
			Scale = ReaderExtensions.ReadVector2( reader );
			int columns = reader.ReadInt();
			int rows = reader.ReadInt();
			GridSize = new IntPoint( columns, rows );
			Color = ReaderExtensions.ReadColor( reader ); // 色
			Extent = ReaderExtensions.ReadVector2( reader );
			Curve = ReaderExtensions.ReadVector2( reader );
		}

		internal override void Initialize( int index, Project project )
		{
			base.Initialize( index, project );

			CreateMesh();
		}

		public override ElementInstance CreateInstance( SceneNode node ) { return new BezierSurfaceRenderer( node, this ); }

		public void Draw( int index, ITransform transform, Color32 tint, ITransform uv )
		{
			// A pending target is retried on each draw, with vertices rebuilt for this index once
			// it resolves.
			RefreshTarget( index );
			tint.Modulate( Color );
			Mesh.Draw( index, transform, tint, uv );
		}
	}

	//==========================================================================
	//	資源ファイルホルダ
	//==========================================================================

	/// <summary>画像管理機</summary>
	public class ResourceCache : KeyedStore<StreamingResource>
	{
		/// <summary>
		/// Created on the first ReleaseAll and shared by all caches; it returns true for every
		/// entry.
		/// </summary>
		private static BinaryFunction<int, StreamingResource, bool> disposeEntry;

		/// <summary>画像探す</summary>
		/// <param name="name">探したい画像名</param>
		/// <returns>画像</returns>
		public StreamingResource FindByName( string name )
		{
			StreamingResource found = null;
			AllMatch( delegate( int id, StreamingResource resource )
			{
				// Returns false on the first name match; with no match found stays null.
				if( resource.Name == name ) { found = resource; return false; }
				else return true;
			} );
			return found;
		}

		/// <summary>画像作り</summary>
		/// <param name="project">立ち上げ状態</param>
		/// <param name="fileName">画像ファイル名</param>
		/// <param name="id">資源id</param>
		/// <param name="kind">どうやって探す</param>
		/// <param name="cellSize">探し方が矩形なら矩形</param>
		/// <returns>作った画像</returns>
		public StreamingResource GetOrCreate( Project project, string fileName, int id, Direction kind, IntPoint cellSize, bool keepAlive )
		{
			// An existing id returns its stored resource, ignoring the other arguments.
			StreamingResource resource = Get( id );
			if( resource != null ) return resource;
			IAudioEngine engine = SessionController.Instance.Factory;
			switch( kind )
			{
			case Direction.Divided: resource = engine.OpenTexture( project, fileName, cellSize ); break;
			case Direction.Bitmap: resource = engine.OpenSound( project, fileName ); resource.ApplyData( null ); break;
			case Direction.Xml: resource = new ComponentInstance( fileName ); break;
			}
			resource.KeepAlive = keepAlive;
			SetAt( id, resource );
			return resource;
		}

		internal void ReleaseAll()
		{
			if( disposeEntry == null ) disposeEntry = delegate( int id, StreamingResource resource ) { resource.Dispose(); return true; };
			AllMatch( disposeEntry );

			base.Clear();
		}

		/// <summary>画像解放</summary>
		public void Remove( int id )
		{
			StreamingResource resource = Get( id );
			if( resource == null ) return;
			resource.Dispose();
			base.RemoveAt( id );
		}

		internal void Deserialize( IValueReader reader, Project project )
		{
			// Layout: a short count, then per entry a short id, a keep-alive bool, the kind, two
			// shorts for cell size only when the kind is Divided, and the file name. A repeated id
			// is read but GetOrCreate keeps the first resource.
			int count = reader.ReadShort();
			FileFormat.Trace( "ResourceCount", count );
			for( int i = 0; i < count; i++ )
			{
				int id = reader.ReadShort();
				bool keepAlive = reader.ReadBool();
				Direction kind = reader.Read<Direction>();
				IntPoint cellSize = IntPoint.Zero;
				if( kind == Direction.Divided )
				{
					cellSize.X = reader.ReadShort();
					cellSize.Y = reader.ReadShort();
				}
				string fileName = reader.ReadString();
				GetOrCreate( project, fileName, id, kind, cellSize, keepAlive );
			}
		}
	}

	/// <summary>数値類天国</summary>
	public class ReaderExtensions
	{
		/// <summary>Enumの最大値取得</summary>
		/// <typeparam name="T">Enum型</typeparam>
		/// <returns>Enumの最大値</returns>
		internal static int MaxEnumValue<T>() where T:struct
		{
			// Starting at 0 means an enum with no fields or only negative values yields 0.
			int max = 0;
			T[] values = EnumValues<T>.GetValues();
			foreach( var value in values )
			{
				// Unboxing to int requires T to be an enum whose underlying type is int.
				int number = (int)System.Enum.Parse( value.GetType(), value.ToString() );
				max = System.Math.Max( max, number );
			}
			return max;
		}

		/// <summary>浮動小数点数2次元ベクトル読込</summary>
		/// <param name="reader">読込だい</param>
		/// <returns>Vector2</returns>
		public static Vector2 ReadVector2( IValueReader reader ) {
			float x = reader.ReadFloat(), y = reader.ReadFloat();
			return new Vector2( x, y );
		}
		/// <summary>色読込</summary>
		/// <param name="reader">読込だい</param>
		/// <returns>Color32</returns>
		public static Color32 ReadColor( IValueReader reader ) {
			byte first = reader.ReadByte(), second = reader.ReadByte(), third = reader.ReadByte(), fourth = reader.ReadByte();
			return new Color32( first, second, third, fourth );
		}
	}
} // namespace Core
